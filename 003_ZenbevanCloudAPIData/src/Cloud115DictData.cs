/*
 * Shapes for two 115 replies: a category or folder summary, and the error a rapid upload returns.
 * Cloud115CategoryResult carries its folder chain as an array of Cloud115PathItem.
 * Cloud115RapidUploadError wraps a Cloud115RapidUploadErrorData.
 */
using Newtonsoft.Json.Converters;
using System.Data.SqlTypes;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// One step of a folder path, holding a numeric id and a name. It is the element type of
    /// Cloud115CategoryResult.paths.
    /// </summary>
    public class Cloud115PathItem
    {
        public long file_id { get; set; }
        public string file_name { get; set; } = "";

    }
    public class Cloud115CategoryResult
    {
        /// <summary>
        /// count and folder_count are longs, while size arrives as a string and must be parsed
        /// before doing arithmetic on it.
        /// </summary>
        public long count { get; set; }
        /// <summary>
        /// "222657"
        /// </summary>
        public string size { get; set; } = "";
        public long folder_count { get; set; }
        public string is_share { get; set; } = "";
        /// <summary>
        /// "0"
        /// </summary>
        public string is_mark { get; set; } = "";
        /// <summary>
        /// "彼声在海上.2016.HD1080P.国语中字/一级目录"
        /// </summary>
        public string file_name { get; set; } = "";
        /// <summary>
        /// "yiygy4vkoph"
        /// </summary>
        public string file_category { get; set; } = "";
        public string pick_code { get; set; } = "";
        /// <summary>
        /// Starts as an empty array and not null, so looping over paths is safe when the reply has
        /// no paths key. Newtonsoft leaves the initializer in place when a key is missing.
        /// </summary>
        public Cloud115PathItem[] paths { get; set; } = new Cloud115PathItem[0];
    }

    /// <summary>
    /// {"statuscode":1,"data":{"is_appeal":2,"sha1":"...","file_name":"...","doubt_file_name":"...","file_type":0,"failure_type":0},"statusmsg":"此文件被重复分享","status":false,"statuscode_ex":0}
    /// is_appeal":1 会有链接提供
    /// </summary>
    public class Cloud115RapidUploadErrorData
    {
        /// <summary>
        /// Defaults to 1 rather than 0, so a reply without is_appeal reads as 1.
        /// </summary>
        public int is_appeal { get; set; } = 1;
        public string sha1 { get; set; } = "";
        public string file_name { get; set; } = "";
        public string doubt_file_name { get; set; } = "";
        public int file_type { get; set; } = 0;
        public int failure_type { get; set; } = 0;
    }

    public class Cloud115RapidUploadError
    {
        public bool status { get; set; }
        public int statuscode { get; set; }
        public string statusmsg { get; set; } = "";
        /// <summary>
        /// Null when the error reply has no data object.
        /// </summary>
        public Cloud115RapidUploadErrorData data { get; set; } = null;
    }
}
