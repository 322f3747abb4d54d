/*
 * Data shapes for a cloud drive's web API: login and token refresh, user and quota info, paged
 * file listings, chunked uploads, download links, renames and batched file operations. Most
 * classes are plain property bags that keep their lowercase or underscored names as they stand.
 * The IDE1006, CS0649 and CS8618 warnings are turned off so these classes build without naming or
 * initialization warnings. Uploads reuse CloudAliyunDriveFilePartInfo across the create request,
 * the upload token and the part-URL request, and the later upload steps name the upload by
 * drive_id, file_id and upload_id. The one piece of logic, ConvertToSharedDirectoryInfo, turns a
 * shared directory tree into SharedDirectoryInfo with rolled-up totals.
 */
#nullable disable
using System;
using System.Collections.Generic;

#pragma warning disable IDE1006
#pragma warning disable CS0649
#pragma warning disable CS8618
namespace Zenbevan.CloudAPI.Data
{
    //登录截图
    public class CloudAliyunDriveCodeRequest
    {
        public string code { get; set; }
    }

    //刷新token
    public class CloudAliyunDriveRefreshTokenRequest
    {
        public string? refresh_token { get; set; }
        public string? client_id { get; set; }
    }

    //登录
    public class CloudAliyunDriveResultContent<T>
    {
        /// <summary>
        /// data takes the caller's T, so one wrapper carries login data or any other payload
        /// without a class per response.
        /// </summary>
        public T data { get; set; }
    }

    /// <summary>
    /// A payload sits two levels down at content.data, while HasError sits beside content rather
    /// than inside it.
    /// </summary>
    public class CloudAliyunDriveResult<T>
    {
        public CloudAliyunDriveResultContent<T> content { get; set; }
        public bool HasError { get; set; }
    }

    public class CloudAliyunDriveLoginData
    {
        public string Access_token { get; set; }
        public string Refresh_token { get; set; }
        public string Token_type { get; set; }
        /// <summary>
        /// Expires_in is a plain int count, while Expire_time is kept as text and is not parsed
        /// here.
        /// </summary>
        public int Expires_in { get; set; }
        public string User_id { get; set; }
        public string User_name { get; set; }
        public string Avatar { get; set; }
        public string Nick_name { get; set; }
        public string Default_drive_id { get; set; }
        public string Default_sbox_drive_id { get; set; }
        public string Role { get; set; }
        public string Status { get; set; }
        public string Expire_time { get; set; }
    }

    //获取用户信息
    public class CloudAliyunDriveUserRightsInfo
    {
        public CloudAliyunDriveSpaceInfo Personal_space_info { get; set; }
    }

    public class CloudAliyunDriveSpaceInfo
    {
        /// <summary>
        /// Int64 is the same type as long, so sizes past 2 GiB fit.
        /// </summary>
        public Int64 Used_size { get; set; }
        public Int64 Total_size { get; set; }
    }

    //获取用户信息
    public class CloudAliyunDriveUserInfo
    {
        public string domain_id { get; set; }
        public string user_id { get; set; }
        public string avatar { get; set; }
        public string email { get; set; }
        public string nick_name { get; set; }
        public string? phone { get; set; }
        public string role { get; set; }
        public string status { get; set; }
        public string user_name { get; set; }
        public string description { get; set; }
        public string default_drive_id { get; set; }
    }

    /// <summary>
    /// size is a long, but the timestamps stay as strings. parent_file_id is the link from an item
    /// to the folder that holds it.
    /// </summary>
    public class CloudAliyunDriveFileItem
    {
        public string drive_id { get; set; }
        public string domain_id { get; set; }
        public string file_id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string file_extension { get; set; }
        public long size { get; set; }
        public string download_url { get; set; }
        public string url { get; set; }
        public string thumbnail { get; set; }
        public bool starred { get; set; }
        public bool hidden { get; set; }
        public bool shared { get; set; }
        public string status { get; set; }
        public string content_hash { get; set; }
        public string content_hash_name { get; set; }
        public string parent_file_id { get; set; }
        public string category { get; set; }
        public string encrypt_mode { get; set; }
    }
    //获取文件列表
    public class CloudAliyunDriveListFileResult
    {
        public List<CloudAliyunDriveFileItem> items { get; set; }
        /// <summary>
        /// next_marker is a string cursor kept beside items, so a listing can come back in more
        /// than one page.
        /// </summary>
        public string next_marker { get; set; }
    }

    //上传文件
    public class CloudAliyunDriveFileUploadToken
    {
        /// <summary>
        /// Unlike the request classes, these names are PascalCase. PartInfoList uses the same part
        /// type as the create and part-URL requests.
        /// </summary>
        public string UploadId { get; set; }
        public string FileId { get; set; }
        public string FileHash { get; set; }
        public List<CloudAliyunDriveFilePartInfo> PartInfoList { get; set; }
    }

    //下载文件
    public class CloudAliyunDriveFileDownloadURLRequest
    {
        public string drive_id { get; set; }
        public string file_id { get; set; }
        /// <summary>
        /// URL 过期秒数，默认为 900 秒
        /// </summary>
        public long expire_sec { get; set; }
    }
    public class CloudAliyunDriveFileDownloadURLResult
    {
        //url 请求类型，当前总是 GET
        public string method { get; set; }
        /// <summary>
        /// The download address comes in three variants, url, internal_url and cdn_url, and
        /// expiration is kept as text.
        /// </summary>
        public string url { get; set; }
        public string internal_url { get; set; }
        public string cdn_url { get; set; }
        public string expiration { get; set; }
        public long size { get; set; }
    }

    //创建文件
    public class CloudAliyunDriveCreateRequest
    {
        public string check_name_mode { get; set; }
        public string content_hash { get; set; }
        public string content_hash_name { get; set; }
        public string drive_id { get; set; }
        public string name { get; set; }
        public string parent_file_id { get; set; }
        public List<CloudAliyunDriveFilePartInfo> part_info_list { get; set; }
        public string proof_code { get; set; }
        public string proof_version { get; set; }
        /// <summary>
        /// size is a nullable long, so a create request can leave it unset; for example, a folder
        /// has no content size.
        /// </summary>
        public long? size { get; set; }
        public string type { get; set; }
    }

    //文件块信息
    public class CloudAliyunDriveFilePartInfo
    {
        /// <summary>
        /// part_number is an int, so a single upload can hold at most int.MaxValue parts.
        /// </summary>
        public int part_number { get; set; }
        public string upload_url { get; set; }
        public string internal_upload_url { get; set; }
        public string content_type { get; set; }
    }

    //更新分块地址
    public class CloudAliyunDriveFilePartUrlRequest
    {
        /// <summary>
        /// This names the upload by the same three identifiers that the list-parts and complete
        /// requests use, and adds the parts that need addresses.
        /// </summary>
        public string drive_id { get; set; }
        public string upload_id { get; set; }
        public string file_id { get; set; }
        public List<CloudAliyunDriveFilePartInfo> part_info_list { get; set; }
    }

    //获取已上传分块列表
    public class CloudAliyunDriveListUploadedPartsRequest
    {
        public string drive_id { get; set; }
        public string upload_id { get; set; }
        public string file_id { get; set; }
        /// <summary>
        /// part_number_marker is an int, but the result's next_part_number_marker is a string, so
        /// paging through parts needs a conversion between them.
        /// </summary>
        public int part_number_marker { get; set; }
    }
    public class CloudAliyunDriveUploadedPart
    {
        public int part_number { get; set; }
        public long part_size { get; set; }
        public string upload_url { get; set; }
        public string internal_upload_url { get; set; }
        public string etag { get; set; }
        public string content_type { get; set; }
    }
    public class CloudAliyunDriveListUploadedPartsResult
    {
        public string file_id { get; set; }
        public string upload_id { get; set; }
        public string next_part_number_marker { get; set; }
        public bool parallel_upload { get; set; }
        /// <summary>
        /// Each entry carries its own size and etag, so a resumed upload can tell which parts
        /// already arrived.
        /// </summary>
        public List<CloudAliyunDriveUploadedPart> uploaded_parts { get; set; }
    }

    //文件上传完成
    public class CloudAliyunDriveFileUploadCompleteRequest
    {
        /// <summary>
        /// Closing an upload needs upload_id together with drive_id and file_id, which are the same
        /// values used to request part addresses.
        /// </summary>
        public string drive_id { get; set; }
        public string file_id { get; set; }
        public string parent_file_id { get; set; }
        public string type { get; set; }
        public string upload_id { get; set; }
        public string name { get; set; }
        public string content_type { get; set; }
    }

    //批量操作文件请求
    public class CloudAliyunFileRequestBody
    {
        public string? drive_id { get; set; }
        /// <summary>
        /// drive_id and the two to_ fields carry the nullable mark, but file_id does not. A move
        /// fills to_drive_id and to_parent_file_id.
        /// </summary>
        public string file_id { get; set; }

        //移动相关属性
        public string? to_drive_id { get; set; }
        public string? to_parent_file_id { get; set; }
    }
    public class CloudAliyunFileRequestHeaders
    {
        /// <summary>
        /// JsonProperty maps ContentType to "Content-Type", because a C# identifier cannot hold a
        /// hyphen.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Content-Type")]
        public string ContentType { get; set; }
    }
    /// <summary>
    /// One entry of a batch pairs its own id, method and url with a body and headers, so each
    /// operation in a batch is addressed separately.
    /// </summary>
    public class CloudAliyunFileRequest
    {
        public CloudAliyunFileRequestBody body { get; set; }
        public CloudAliyunFileRequestHeaders headers { get; set; }
        public string id { get; set; }
        public string method { get; set; }
        public string url { get; set; }
    }
    public class CloudAliyunDriveBatchRequest
    {
        /// <summary>
        /// requests is an array, not a List, so a fixed set of operations goes out together under
        /// one resource value.
        /// </summary>
        public CloudAliyunFileRequest[] requests { get; set; }
        public string resource { get; set; }
    }

    //重命名文件或文件夹
    public class CloudAliyunDriveRenameRequest
    {
        public string drive_id { get; set; }
        public string file_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// check_name_mode appears here and in the create request, so both carry the same
        /// name-clash setting.
        /// </summary>
        public string check_name_mode { get; set; }
    }

    //获取文件夹列表
    public class CloudAliyunDriveGetFileRequest
    {
        public string drive_id { get; set; }
        public string file_id { get; set; }
    }

    public class CloudAliyunDriveFileDeleteResult
    {
        public string id { get; set; }
        /// <summary>
        /// status is an int per batch entry, matched to its request through id.
        /// </summary>
        public int status { get; set; }
    }

    public class CloudAliyunDriveFileBatchDeleteResult
    {
        /// <summary>
        /// responses is a public field, not a property. The CS0649 suppression at the top applies
        /// to fields like this one.
        /// </summary>
        public List<CloudAliyunDriveFileDeleteResult> responses;
    }

    /// <summary>
    /// This class has no members, so its instance carries no detail beyond whether Error is set at
    /// all.
    /// </summary>
    public class CloudAliyunDrivePartialUploadError
    {
    }

    public class CloudAliyunDrivePartialUploadResult
    {
        public CloudAliyunDrivePartialUploadError Error { get; set; }
    }

    public class CloudAliyunDriveGetPathRequest
    {
        public string drive_id { get; set; }
        public string file_id { get; set; }
    }

    public class CloudAliyunDrivePathInfo
    {
        public string name { get; set; }
    }

    public class CloudAliyunDriveGetPathResult
    {
        public List<CloudAliyunDrivePathInfo> items { get; set; }
    }

    /// <summary>
    /// Having no members, this class can serve as the T of CloudAliyunDriveResult when a response
    /// has no payload.
    /// </summary>
    public class CloudAliyunDriveEmpty
    {
    }

    public class CloudAliyunDriveSharedDir
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string? Message { get; set; }
        public List<CloudAliyunDriveSharedDir> DirList { get; set; }
        /// <summary>
        /// Each FileList entry is one string in the form name|size|hash, which
        /// ConvertToSharedDirectoryInfo splits apart.
        /// </summary>
        public List<string> FileList { get; set; }
        /// <summary>
        /// Builds the result depth-first. It parses this level's file strings, then converts each
        /// child directory and adds that child's counts and size into this level's totals.
        /// </summary>
        public SharedDirectoryInfo ConvertToSharedDirectoryInfo()
        {
            SharedDirectoryInfo info = new SharedDirectoryInfo();
            info.Name = Name;
            if (FileList != null)
            {
                info.Files = new List<SharedFileInfo>();
                foreach (string file in FileList)
                {
                    // Empty pieces are dropped, so doubled bars still parse: "x||10|h" gives
                    // ["x","10","h"].
                    string[] d = file.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // An entry with fewer than three pieces is skipped without error. Pieces past
                    // the third are ignored.
                    if (d.Length >= 3)
                    {
                        long size = 0;
                        // If the size does not parse as a long, the entry is skipped. For example,
                        // a name containing a bar, "a|b.txt|10|h", puts "b.txt" in the size slot,
                        // so that file is dropped.
                        if (long.TryParse(d[1], out size))
                        {
                            // The hash type is always set to SHA1, whatever the third piece holds.
                            SharedFileInfo f = new SharedFileInfo() { Name = d[0], Size = size, HashType = HashType.SHA1, HashString = d[2] };
                            info.Files.Add(f);
                            info.TotalFiles++;
                            info.TotalSize += f.Size;
                        }
                    }
                }
            }
            if (DirList != null)
            {
                // Folders is created only when DirList is non-null. Files likewise is set only
                // when FileList is non-null.
                info.Folders = new List<SharedDirectoryInfo>();
                foreach (var dir in DirList)
                {
                    // Recursion goes as deep as the tree, and each child's totals already include
                    // its own descendants.
                    SharedDirectoryInfo d = dir.ConvertToSharedDirectoryInfo();
                    info.TotalFiles += d.TotalFiles;
                    info.TotalFolders += d.TotalFolders;
                    info.TotalSize += d.TotalSize;
                    info.Folders.Add(d);
                }
                // Direct children are added last. For example, two children, one of which holds
                // three folders, give 3 + 0 + 2 = 5.
                info.TotalFolders += DirList.Count;
            }
            return info;
        }
    }
}
