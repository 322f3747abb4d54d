using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// Snake_case property names match the JSON keys as they stand, so no attributes are needed.
    /// </summary>
    public class GoogleDriveAccessTokenResponse
    {
        public string token_type { get; set; }   //Type of the token returned. Currently, this value is always set to Bearer.
        public int expires_in { get; set; }  //The remaining lifetime of the access token in seconds.
        public string access_token { get; set; }  //The token that your application sends to authorize a Google API request.
        public string id_token { get; set; }  //An ID token that identifies the user. This field is only present in the response if the scope values passed in the request included openid. The value is a JSON Web Token (JWT) that contains digitally signed identity information about the user.
    }


    /// <summary>
    /// Google Drive user.
    /// </summary>
    public class GoogleDriveUser
    {
        public string kind { get; set; }
        public string displayName { get; set; }  //用户名
        public string photoLink { get; set; }
        public bool me { get; set; }//这是否是经过身份验证的用户
        public string permissionId { get; set; }
        public string emailAddress { get; set; }

    }
    public class GoogleDriveStorageQuota
    {
        public long limit { get; set; }    //最大存储空间
        public long usage { get; set; }  //　已用空间
        public long usageInDrive { get; set; } //驱动器中的使用情况，包括 Google 云端硬盘和 Google 照片。
        public long usageInDriveTrash { get; set; }  //驱动器回收站中的使用情况

    }
    public class GoogleDriveAbout
    {
        /// <summary>
        /// These attributes are System.Text.Json. The other properties rely on their names already
        /// matching the JSON.
        /// </summary>
        [JsonPropertyName("storageQuota")]
        public GoogleDriveStorageQuota storageQuota { get; set; }
        [JsonPropertyName("user")]
        public GoogleDriveUser user { get; set; }
    }









    //文件列表下取得的信息
    public class GoogleDriveFile
    {
        public string id { get; set; }
        public string name { get; set; }
        public string mimeType { get; set; }  //The MIME type of the file.
        public DateTime createdTime { get; set; }  //   The time at which the file was created (RFC3339 date-time).
        /// <summary>
        /// long, because file sizes can exceed Int32. It reads 0 when the service leaves the field
        /// out.
        /// </summary>
        public long size { get; set; }   //The size of the file's content in bytes. This field is only populated for files with content stored in Google Drive; it is not populated for Google Docs or shortcut files

    }

    //文件列表
    public class GoogleDriveGetFileResponse
    {
        public string kind { get; set; }
        /// <summary>
        /// Passed back to request the next page of the listing.
        /// </summary>
        public string nextPageToken { get; set; }
        [JsonPropertyName("files")]
        public List<GoogleDriveFile> files { get; set; }
    }

    //外部驱动接口与resume接口上传的文件名
    public class GoogleDriveUploadFileInitRequest
    {
        /// <summary>
        /// Only the name is sent when starting an upload.
        /// </summary>
        public string name { get; set; }
    }

    //files.create 方法创建文件后服务器返回的响应
    public class GoogleDriveUploadFileInitResponse
    {
        public string id { get; set; }
        public string kind { get; set; }
        public string mimeType { get; set; }

        public string name { get; set; }
    }

}
