/*
 * Request and response shapes for the Wocloud JSON API, read and written with Newtonsoft.Json and
 * holding no logic. Requests wrap their fields in a single data object, and responses carry their
 * payload under data. The V4 results keep response_time inside that inner object, while the last
 * group puts responsetime beside data. Property names follow the JSON keys as sent, with mixed
 * casing and spelling, and the same field can change type between shapes. WocloudErrorMessage is
 * unwrapped and has error and error_description at the top level.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace Zenbevan.CloudAPI.Data {
    /// <summary>
    /// The login fields travel under a single data key.
    /// </summary>
    public class WocloudLoginRequestV4 {
        public WocloudLoginDataV4 data { get; set; }
    }

    public class WocloudUserRolesV4 {
        public string description { get; set; }
        public string name { get; set; }
        public string userRole { get; set; }

        
    }

    /// <summary>
    /// userid is a string here, while the file, folder and media shapes carry it as long, so a
    /// value carried across must be converted. The access and refresh tokens arrive in this result.
    /// </summary>
    public class WocloudLoginResultV4 {
        public int vip { get; set; }
        public long response_time { get; set; }
        public string user_type { get; set; }

        public List<WocloudUserRolesV4> roles { get; set; }

        public string userid { get; set; }
        public long file_uploa_size { get; set; }
        public string appid { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string tenantid { get; set; }
        public string deviceid { get; set; }
        
    }

    public class WocloudLoginResponseV4 {
        public WocloudLoginResultV4 data { get; set; }
    }

    public class WocloudPaidStorageInfo {
        public long quota { get; set; }
        public long expired_data { get; set; }
    }


    /// <summary>
    /// used_storage, free_storage and quota are raw numbers. Nothing here relates them or fixes
    /// their unit, and pay_storage carries a separate paid quota.
    /// </summary>
    public class WocloudStorageInfo {
        public long tenantid { get; set; }
        public string tenant_name { get; set; }
        public long appid { get; set; }
        public string app_name { get; set; }
        public long used_storage { get; set;}
        public long free_storage { get; set; }
        public long quota { get; set; }
        public WocloudPaidStorageInfo pay_storage { get; set; }
    }

    public class WocloudStorageData {
        public long response_time { get; set; }
        public List<WocloudStorageInfo> storage { get; set; }
    }

    public class WocloudStorageResponse {
        public WocloudStorageData data { get; set; }
    }



    /// <summary>
    /// id is a string, while pid and the folder ids are long. object_size and storage_size are two
    /// separate size fields, and ctime, mtime and lastmod stay raw long values.
    /// </summary>
    public class WocloudFileV4 {
        public long appid { get; set; }
        public long ctime { get; set; }
        public string cttype { get; set; }
        public string deviceid { get; set; }
        public string encrypt_status { get; set; }
        public string id { get; set; }
        public int img_height { get; set; }
        public int img_width { get; set; }
        public string inner_shared_status { get; set; }
        public long lastmod { get; set; }
        public string mark_status { get; set; }
        public long mtime { get; set; }
        public long object_size { get; set; }
        public string outer_shared_status { get; set; }
        public long pid { get; set; }
        public string status { get; set; }
        public long storage_size { get; set; }
        public long tenantid { get; set; }
        public string true_name { get; set; }
        public int type { get; set; }
        public string upload_status { get; set; }
        public long userid { get; set; }
    }

    public class WocloudFolder {
        public long appid { get; set; }
        public string ftype { get; set; }
        public long id { get; set; }
        public string inner_shared_status { get; set; }
        public long leaf { get; set; }
        public string name { get; set; }
        public long parentid { get; set; }
        public long tenantid { get; set; }
        public long userid { get; set; }
    }

    /// <summary>
    /// Folders and files come back as separate lists with different element types, so a complete
    /// listing needs both.
    /// </summary>
    public class WocloudFilesAndFoldersResult {
        public List<WocloudFolder> folders { get; set; }
        public List<WocloudFileV4> files { get; set; }
        public long response_time { get; set; }
    }

    public class WocloudFilesAndFoldersResponse {
        public WocloudFilesAndFoldersResult data { get; set; }
    }


    /// <summary>
    /// Media entries use a long id and a string type, unlike WocloudFileV4, where id is a string
    /// and type is an int.
    /// </summary>
    public class WocloudMediaFile {
        public long id { get; set; }
        public string source_uri { get; set; }
        public string name { get; set; }
        public long parentid { get; set; }
        public string mark_status { get; set; }
        public string ftype { get; set; }
        public long size { get; set; }
        public long date { get; set; }
        public string type { get; set; }
        public string upload_status { get; set; }
        public string encrypt_status { get; set; }
        public string deviceid { get; set; }
        public long ctime { get; set; }
        public long mtime { get; set; }
        public long userid { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// total_count is reported separately from medias, so it need not equal medias.Count.
    /// </summary>
    public class WocloudMediasListResult {
        public long response_time { get; set; }
        public int total_count { get; set; }
        public List<WocloudMediaFile> medias { get; set; }
    }

    public class WocloudMediasListResponse {
        public WocloudMediasListResult data { get; set; }
    }

    public class WocloudErrorMessage {
        public string error { get; set; }
        public string error_description { get; set; }
    }

    #region PickCloud

    /// <summary>
    /// ftype is a string here, while WocloudCreateFileResult carries ftype as an int.
    /// </summary>
    public class WocloudCreateFolderData {
        public string name { get; set; }
        public long parentid { get; set; }
        public string ftype { get; set; }
    }


    public class WocloudCreateFolderRequest {
        public WocloudCreateFolderData data { get; set; }
    }

    public class WocloudCreateFolderResultV4 {

        public long response_time { get; set; }
        public long id { get; set; }
        public long tenantid { get; set; }
        public long appid { get; set; }
        public long userid { get; set; }
        public long parentid { get; set; }
        public string name { get; set; }
        public string ftype { get; set; }
        public long lastmod { get; set; }
    }

    public class WocloudCreateFolderResponseV4 {
        public WocloudCreateFolderResultV4 data { get; set; }
    }



    /// <summary>
    /// Both id lists travel in one body. An unset list is written as null by Newtonsoft.Json's
    /// default settings.
    /// </summary>
    public class WocloudFileAndFolderIDList {
        public List<long> fileids { get; set; }
        public List<long> folderids { get; set; }
    }

    public class WocloudFileAndFolderIDListData {
        public WocloudFileAndFolderIDList data { get; set; }
    }

    /// <summary>
    /// Carries the same id lists as WocloudFileAndFolderIDList, plus dest_folderid for the
    /// destination.
    /// </summary>
    public class WocloudFileFolderRemoveCopyInfo {

        public long dest_folderid { get; set; }
        public List<long> fileids { get; set; }
        public List<long> folderids { get; set; }
    }

    public class WocloudFileFolderRemoveCopyRequest {
        public WocloudFileFolderRemoveCopyInfo data { get; set; }
    }


    /// <summary>
    /// The body carries only the new name and holds no folder id.
    /// </summary>
    public class WocloudFolderRenameInfo {
        public string name { get; set; }
    }

    public class WocloudFolderRenameRequest {
        public  WocloudFolderRenameInfo data { get; set; }
    }

    public class WocloudCreateFileInfo {
        public string name { get; set; }
        public string filemd5 { get; set; }
        public string content_type { get; set; }
        public long size { get; set; }
        public long folderid { get; set; }
        public string encrypt { get; set; }
    }

    public class WocloudCreateFileRequest {
        public WocloudCreateFileInfo data { get; set; }
    }


    /// <summary>
    /// id comes back as a string, but WocloudValidateFileInfo.fileid is long, so passing it on
    /// means parsing it. length is an int here but a long in the validate request.
    /// </summary>
    public class WocloudCreateFileResult {
        public long response_time { get; set; }
        public string id { get; set; }
        public long pos { get; set; }
        public int length { get; set; }
        public int ftype { get; set; }
    }

    public class WocloudCreateFileResponse {
        public WocloudCreateFileResult data { get; set; }
    }


    /// <summary>
    /// Pairs the whole-file filemd5 and file_size with a pos and length span and a separate rmd5.
    /// </summary>
    public class WocloudValidateFileInfo {

        public long fileid { get; set; }
        public string filemd5 { get; set; }
        public long file_size { get; set; }
        public long pos { get; set; }
        public long length { get; set; }
        public string rmd5 { get; set; }
    }

    public class WocloudValidateFileRequest {
        public WocloudValidateFileInfo data { get; set; }
    }

    public class WocloudValidateFileResult {

        public long response_time { get; set; }
        public string ftype { get; set; }
    }

    public class WocloudValidateFileResponse {
        public WocloudValidateFileResult data { get; set; }
    }

    #endregion

    #region TerraMaster

    /// <summary>
    /// parentId is camelCase, unlike parentid in the other folder shapes. Newtonsoft.Json matches
    /// names case-insensitively on read but writes the exact casing.
    /// </summary>
    public class WocloudBFolder {

        public string deviceid { get; set; }
        public string ftype { get; set; }
        public long id { get; set; }
        public long last_update { get; set; }
        public string name { get; set; }
        public long parentId { get; set; }
    }

    public class WocloudBFolderList {
        public long last_update { get; set; }
        public List<WocloudBFolder> bfolders { get; set; }
    }

    /// <summary>
    /// responsetime has no underscore and sits beside data at the outer level.
    /// </summary>
    public class WocloudBFolderListResult {
        public long responsetime { get; set; }
        public WocloudBFolderList data { get; set; }
    }

    /// <summary>
    /// Mixes camelCase names (folderId, encryptStatus) with lowercase ones (creationdate,
    /// img_height), each matching its own JSON key.
    /// </summary>
    public class WocloudPageItemFile {
        public long creationdate { get; set;}
        public long date { get; set; }
        public long ctime { get; set; }
        public long mtime { get; set; }
        public long devicecode { get; set; }
        public string deviceid { get; set; }
        public string encryptStatus { get; set; }
        public long folderId { get; set; }
        public string ftype { get; set; }
        public long id { get; set; }
        public int img_height { get; set; }
        public int img_width { get; set; }
        public string markStatus { get; set; }
        public string name { get; set; }
        public long parentId { get; set; }
        public string shareStatus { get; set; }
        public long size { get; set; }
        public string sourceUri { get; set; }
        public string type { get; set; }
        public string uploadStatus { get; set; }
        public string url { get; set; }
        public long userid { get; set;}
    }

    /// <summary>
    /// mediaserverurl and portalurl arrive once, beside the backupfiles list, rather than on each
    /// file.
    /// </summary>
    public class WocloudPageItemList {
        public string mediaserverurl {  get; set; }
        public string portalurl {  get; set; }
        public List<WocloudPageItemFile> backupfiles { get; set; }
    }

    /// <summary>
    /// totalcount is a long here but an int in WocloudMediasListResult.
    /// </summary>
    public class WocloudPageItemListResult {
        public long totalcount { get; set; }
        public long responsetime { get; set; }
        public WocloudPageItemList data { get; set; }
    }

    #endregion
}
