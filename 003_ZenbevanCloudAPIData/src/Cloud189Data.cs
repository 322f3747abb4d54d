/*
 * Plain data classes for a cloud storage API, covering account info, folder and file listings,
 * download links, sign-in results, and upload requests and their results. Each type holds only
 * public get/set properties with no logic, so any reference left unset stays null and any number
 * stays zero.
 */
using System.Collections.Generic;

namespace Zenbevan.CloudAPI.Data
{
    public class Cloud115MyInfo
    {
        public bool state { get; set; }
        public Cloud115InfoData data { get; set; }    
    }
    
    public class Error
    {
        public string code { get; set; }
        public string message { get; set; }
    }
    
    public class UserInfo
    {
        public string loginName { get; set; }
        public long capacity { get; set; }
        public long available { get; set; }
        public long maxFilesize { get; set; }
        public long orderAmount { get; set; }
    }
    
    public class Icon
    {
        public string smallUrl { get; set; }
        public string mediumUrl { get; set; }
        public string largeUrl { get; set; }
        public string max600 { get; set; }
    }
    
    public class Folder
    {
        public long id { get; set; }
        public long parentId { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Dates that are never assigned stay DateTime.MinValue, because nothing here sets a
        /// default.
        /// </summary>
        public System.DateTime createDate { get; set; }
        public System.DateTime lastOpTime { get; set; }
        public long rev { get; set; }
    }
    
    /// <summary>
    /// Has exactly the same shape as SearchFileList but is a separate type, so a change to one is
    /// not carried over to the other. Either list may be null when not set.
    /// </summary>
    public class FileList
    {
        public int count { get; set; }
        public List<Folder> folders { get; set; }
        /// <summary>
        /// The @ escapes file, a contextual keyword in newer C#, so a type named file can be used
        /// as the element type.
        /// </summary>
        public List<@file> files { get; set; }
    }
    
    public class ListFiles
    {
        public long lastRev { get; set; }
        public FileList fileList { get; set; }
    }
    
    public class SearchFileList
    {
        public int count { get; set; }
        public List<Folder> folders { get; set; }
        public List<@file> files { get; set; }
    }
    
    public class FileDownloadUrl
    {
        public string Value { get; set; }
    }
    
    public class DownloadUrl
    {
        public long fileId { get; set; }
        public string url { get; set; }
    }
    
    public class UserSignCheckResult
    {
        public int result { get; set; }
    }
    
    public class UserSignResult
    {
        public int result { get; set; }
        public string resultTip { get; set; }
    }

    public class CreateUploadFileRequest
    {
        /// <summary>
        /// Folder.id is a long, so a folder id must be turned into a string before it is stored
        /// here.
        /// </summary>
        public string parentFolderId { get; set; }//必须string
        public string baseFileId { get; set; }

        public string fileName { get; set; }
        public long size { get; set; }

        public string md5 { get; set; }

        public string lastWrite { get; set; }

        public string localPath { get; set; }
    }

    public class CreateUploadFileResult
    {
        public long uploadFileId { get; set; }
        public string fileUploadUrl { get; set; }
        public string fileCommitUrl { get; set; }
        /// <summary>
        /// Held as an int rather than a bool, so callers must compare it against a number instead
        /// of testing it directly.
        /// </summary>
        public int fileDataExists { get; set; }
    }

    /// <summary>
    /// Carries the same upload fields as CreateUploadFileResult plus size, with no shared base
    /// type, so a new common field must be added to both classes.
    /// </summary>
    public class GetUploadFileStatusResult
    {
        public long uploadFileId { get; set; }
        public long size { get; set; }
        public string fileUploadUrl { get; set; }
        public string fileCommitUrl { get; set; }
        public int fileDataExists { get; set; }
    }    
}
