/*
 * Data types that mirror OneDrive JSON from Microsoft Graph: token responses, drive and quota
 * details, item listings, and resumable upload sessions. Property names follow the lowercase JSON
 * field names. JsonPropertyName attributes from System.Text.Json fix the names of nested objects
 * and map the @microsoft.graph.downloadUrl annotation onto DownloadURL. The types hold no logic;
 * callers deserialize responses into them and read the fields.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Zenbevan.CloudAPI.Data
{
    public class OneDriveAccessTokenResponse
    {
        //- token_type: 授权token的类型，一般为"Bearer"
        //- expires_in: token的有效时间，单位为秒 3599秒
        //- scope: token的访问范围，如"http://storage.live.com/GetBasicProfile,http://storage.live.com/Web.ReadOnly,http://storage.live.com/Web.ReadWrite,http://storage.live.com/Storage.ReadWrite,http://storage.live.com/Web.PersonalAccount,http://storage.live.com/Sharing.ReadWrite,http://storage.live.com/SkyDrive.ReadWrite,http://storage.live.com/GetBasicProfile,http://storage.live.com/GetCleanDriveInformationProfile,http://storage.live.com/GetQuotaInformationProfile"
        //- access_token: 访问token，有时效性，资源请求时需作为请求参数
        //- refresh_token: 刷新token，在刷新访问令牌时提供给相同的授权类型。如第二步中在获取实现获取refresh_token。


        public string token_type { get; set; }
        /// <summary>
        /// Lifetime in seconds from issue; a caller must track the issue time to know when the
        /// access token expires.
        /// </summary>
        public int expires_in { get; set; }
        public string scope { get; set; }
        public string access_token { get; set; }
        /// <summary>
        /// Kept so a new access token can be requested without asking the user again.
        /// </summary>
        public string refresh_token { get; set; }



    }




    public class OneDriveUser
    {
        /// <summary>
        /// UserId
        /// </summary>
        public string id { get; set; }

        public string displayName { get; set; }
    }

    /// <summary>
    /// 拥有者信息
    /// </summary>
    public class OneDriveOwner
    {
        [JsonPropertyName("user")]
        public OneDriveUser user { get; set; }
    }

    /// <summary>
    /// 空间信息
    /// </summary>
    public class OneDriveQuota
    {
        /// <summary>
        /// 总容量
        /// </summary>
        public long total { get; set; }

        /// <summary>
        /// 已用容量
        /// </summary>
        public long used { get; set; }

        /// <summary>
        /// 剩余容量
        /// </summary>
        public long remaining { get; set; }

        /// <summary>
        /// Bytes counted as deleted; like the other sizes it is a long, since drive capacities
        /// exceed int range.
        /// </summary>
        public long deleted { get; set; }

        public string state { get; set; }



    }

    /// <summary>
    /// 空间信息
    /// </summary>
    public class OneDriveDriveInfo
    {
        public string id { get; set; }

        /// <summary>
        /// business  personal
        /// </summary>
        public string driveType { get; set; }

        /// <summary>
        /// Owner is nested as owner.user in the JSON, hence the two wrapper types.
        /// </summary>
        [JsonPropertyName("owner")]
        public OneDriveOwner owner { get; set; }

        [JsonPropertyName("quota")]
        public OneDriveQuota quota { get; set; }


    }

    /// <summary>
    /// 文件夹信息
    /// </summary>
    public class OneDriveFolderFacet
    {
        /// <summary>
        /// 子数
        /// </summary>
        public long childCount { get; set; }


    }

    /// <summary>
    /// 文件的哈希
    /// </summary>
    public class OneDriveHashes
    {
        public string crc32Hash { get; set; }

        public string sha1Hash { get; set; }

        public string quickXorHash { get; set; }



    }

    /// <summary>
    /// 文件信息
    /// </summary>
    public class OneDriveFileFacet
    {
        /// <summary>
        /// Only present on items that are files; a missing facet leaves this object null.
        /// </summary>
        public string mimeType { get; set; }

        /// <summary>
        /// 文件的哈希
        /// </summary>
        [JsonPropertyName("hashes")]
        public OneDriveHashes hashes { get; set; }


    }

    /// <summary>
    /// 文件列表下取得的信息
    /// </summary>
    public class OneDriveItem
    {
        /// <summary>
        /// In a listing, folder is filled for folders and file for files; the other stays null
        /// after deserialization, so null checks tell the two apart.
        /// </summary>
        public string id { get; set; }
        public DateTime createdDateTime { get; set; }
        public DateTime lastModifiedDateTime { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        /// <summary>
        /// 文件夹信息
        /// </summary>
        [JsonPropertyName("folder")]
        public OneDriveFolderFacet folder { get; set; }

        /// <summary>
        /// 文件信息
        /// </summary>
        [JsonPropertyName("file")]
        public OneDriveFileFacet file { get; set; }

        /// <summary>
        /// 文件下载地址
        /// </summary>
        [JsonPropertyName("@microsoft.graph.downloadUrl")]
        public string DownloadURL { get; set; }




    }

    /// <summary>
    /// 文件列表
    /// </summary>
    public class OneDriveFileList
    {
        /// <summary>
        /// Graph returns collections wrapped in a value array, so listings deserialize into this
        /// wrapper rather than a bare list.
        /// </summary>
        public List<OneDriveItem> value { get; set; }
    }

    public class OneDriveUploadSession
    {
        /// <summary>
        /// Chunks of the upload are sent to this URL; nextExpectedRanges lists byte ranges still
        /// missing, e.g. "327680-" after the first 327680 bytes were accepted.
        /// </summary>
        public string uploadUrl { get; set; }

        /// <summary>
        /// After this time the session can no longer be used and an upload must start over.
        /// </summary>
        public DateTime expirationDateTime { get; set; }

        public List<string> nextExpectedRanges { get; set; }


    }
    /// <summary>
    /// 分块上传期间的进度
    /// </summary>
    public class OneDriveUploadProgress
    {

        /// <summary>
        /// Returned after each accepted chunk; its ranges say where the next chunk must begin.
        /// </summary>
        public DateTime expirationDateTime { get; set; }
        public List<string> nextExpectedRanges { get; set; }


    }
}
