using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Zenbevan.CloudAPI.Data
{
    public class Cloud115CommonResponse
    {
        /// <summary>
        /// Defaults to true, so a body without state reads as success.
        /// </summary>
        public Boolean state { get; set; } = true;
        public string error { get; set; } = string.Empty;
        public string errno { get; set; } = string.Empty;
    }

    public class Cloud115FileInfo
    {
        /// <summary>
        /// Defaults to false, so a body without state reads as failure.
        /// </summary>
        public Boolean state { get; set; } = false;
        public string msg { get; set; } = string.Empty;
        public int msg_code { get; set; } = 0;
        public int is_115chrome { get; set; } = 0;
        public int is_snap { get; set; } = 0;
        public int is_vip { get; set; } = 0;
        public string file_name { get; set; } = string.Empty;
        public long file_size { get; set; } = 0;
        public string pickcode { get; set; } = string.Empty;
        public string file_id { get; set; } = string.Empty;
        public string user_id { get; set; } = string.Empty;
        /// <summary>
        /// 返回该文件直接下载地址
        /// </summary>
        public string file_url { get; set; } = string.Empty;

    }

    public class Cloud115FileInfoProUrl
    {
        /// <summary>
        /// 返回该文件直接下载地址
        /// </summary>
        public string url { get; set; } = string.Empty;

        public int client { get; set; } = 0;

        public string desc { get; set; } = string.Empty;

        public string isp { get; set; } = string.Empty;

    }
    public class Cloud115FileInfoProData
    {
        public string file_name { get; set; } = string.Empty;
        public long file_size { get; set; } = 0;
        public string pick_code { get; set; } = string.Empty;
        public Cloud115FileInfoProUrl url { get; set; } = null;
    }

    public class Cloud115FileInfoPro
    {
        public Boolean state { get; set; } = false;
        /// <summary>
        /// "文件不存在"/""
        /// </summary>
        public string msg { get; set; } = string.Empty;
        public int errno { get; set; } = 0;
        
        /// <summary>
        /// Keyed by a string from the response; null when data is absent, so check before
        /// enumerating.
        /// </summary>
        public Dictionary<string,Cloud115FileInfoProData> data { get; set; } = null;
    }

    public class Cloud115FileList
    {
        public List<Cloud115FileListInfo> data { get; set; } = new List<Cloud115FileListInfo>();
        public int count { get; set; } = 0;
        /// <summary>
        /// The 1150 default only holds until the response supplies its own page size.
        /// </summary>
        public int page_size { get; set; } = 1150;
        public int offset { get; set; } = 0;
        public bool state { get; set; } = false;
        public string error { get; set; } = string.Empty;
    }

    public class Cloud115FileSearchResultList
    {
        /// <summary>
        /// Search results come as a dictionary keyed by string, unlike the list used for a folder
        /// listing.
        /// </summary>
        public Dictionary<string,Cloud115FileListInfo> data { get; set; } = new Dictionary<string, Cloud115FileListInfo>();
        public int count { get; set; } = 0;
        public int page_size { get; set; } = 1150;
        public int offset { get; set; } = 0;
        public bool state { get; set; } = false;
        public string error { get; set; } = string.Empty;
    }

    public class Cloud115OfflineTask
    {
        public string info_hash { get; set; } = "";
        public long add_time { get; set; }
        /// <summary>
        /// float gives about seven significant digits, which is enough for a progress fraction.
        /// </summary>
        public float percentDone { get; set; }
        public long size { get; set; }
        public int peers { get; set; }
        public int rateDownload { get; set; }
        public string name { get; set; } = "";
        public long last_update { get; set; }
        public long left_time { get; set; }
        public string file_id { get; set; } = "";
        public int move { get; set; }
        public int status { get; set; }
        public string url { get; set; } = "";
        public string del_path { get; set; } = "";

    }

    public class Cloud115OfflineInfo
    {
        public int page { get; set; } = 0;
        public int page_count { get; set; } = 0;
        public int page_row { get; set; } = 0;
        public int count { get; set; } = 0;
        public int quota { get; set; } = 0;
        public int total { get; set; } = 0;
        public List<Cloud115OfflineTask> tasks { get; set; } = new List<Cloud115OfflineTask>();
        /// <summary>
        /// Defaults to true; read errtype when it is false.
        /// </summary>
        public bool state { get; set; } = true;
        public string errtype { get; set; } = "";
    }

    /// <summary>
    /// A file or folder in a listing or a search result; ids are the server's, the root folder is "0".
    /// </summary>
    public class Cloud115FileListInfo
    {
        public string file_id { get; set; } = "";
        public string file_name { get; set; } = "";
        public long file_size { get; set; }
        public bool is_dir { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.UnixDateTimeConverter))]
        public DateTime create_time { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.UnixDateTimeConverter))]
        public DateTime update_time { get; set; }
        /// <summary>
        /// The path of the item's folder from the root ("/a/b").
        /// </summary>
        public string folder_path { get; set; } = "/";
    }

    /// <summary>
    /// An offline task the add call made: its id (as info_hash in the task list), the file name it
    /// will have and its URL.
    /// </summary>
    public class Cloud115AddOfflineResponseTask
    {
        public string info_hash { get; set; } = "";
        public string name { get; set; } = "";
        public string url { get; set; } = "";
    }

    public class Cloud115AddOfflineResponse
    {
        public bool state { get; set; }
        public string error_msg { get; set; } = "";
        public int errno { get; set; }
        /// <summary>
        /// Null when the response omits result.
        /// </summary>
        public List<Cloud115AddOfflineResponseTask> result { get; set; } = null;
        public long errcode { get; set; } = 0L;
    }

    public class Cloud115PhotoRangeHead
    {
        //cid	中	params	指定目录cid
        //start	中	params	描述：查看其开始的第一个图片的index值，不传或者为空自动跳转到最近拍摄日期的第一个图片
        //offset	中	params	默认为0
        //limit	中	params	不超过1150，如果大于1150，将按 1150 计算
        //asc	中	params	可选值 0 和 1。0 将按时间从新到旧排序，1 将按时间从旧到新排序。 默认为 1。
        //o	中	params	可选值：user_ptime、user_utime、file_name、file_size、user_otime。分别代表 拍摄时间、修改时间、文件名、文件大小、上传时间。 默认值为 user_ptime。

        //返回参数
        //key   描述
        //tr    表示一段时间限制类型，比如拍摄于xx年xx月，或者修改于xx年xx月。 当o=file_name是，表示a-c（或0-9，汉字其他等），
        //count 表示该段文件数量
        //设置结构体
        //变量名称    必选  类型  说明
        //cid 是   string    文件（夹）ID
        //user_id 是   string    用户ID
        //sha1 是   string    文件的SHA1值
        //file_name 是   string    文件名
        //file_size 是   int 文件大小
        //user_ptime 是   date type 拍摄日期 eg:'2017-08-28 17:14:27'
        //user_otime 是   date type 上传日期
        //file_category 是   string    文件类型
        //state 是   string    是否星标
        //title 是   string    备注
        //pick_code 是   int 文件提取码
        //local_time 是   string    文件本地创建或者修改时间
        //m 是   string    标记
        //ico 否   string    文件后缀名
        //desc 否   string    备注
        //img_url 否   string    图片处理过的url
        //img_url_480 否   string    记住了对应以前控件的变量要调整的

        /// <summary>
        /// user_ptime	date_2020	拍摄于2020-xx-xx
        /// </summary>
        public string tr { get; set; } = "";
        /// <summary>
        /// Number of photos in the time segment named by tr.
        /// </summary>
        public int count { get; set; } = 0;
    }

    public class Cloud115RangedPhoto
    {
        public string file_id { get; set; } = "";
        public string user_id { get; set; } = "";
        public string sha1 { get; set; }
        public string file_name { get; set; }
        public long file_size { get; set; }
        /// <summary>
        /// Non-nullable DateTime; a null or missing value in the JSON leaves DateTime.MinValue or
        /// fails to deserialize.
        /// </summary>
        public DateTime user_ptime { get; set; }
        public DateTime exif_time { get; set; }
        public string pick_code { get; set; }
        public string ico { get; set; }
        public string img_url { get; set; }
        public string img_url_480 { get; set; }
    }

    public class Cloud115PhotoRangeList
    {
        /// <summary>
        /// Null until deserialized, so check before enumerating.
        /// </summary>
        public List<Cloud115RangedPhoto> data { get; set; } = null;
        public int count { get; set; } = 0;
        public int offset { get; set; } = 0;
        /// <summary>
        /// Defaults to 10 here, unlike the 1150 used by the file lists.
        /// </summary>
        public int page_size { get; set; } = 10;
        public long aid { get; set; }
        public int is_asc { get; set; }
        public int type { get; set; }
        public string order { get; set; } 
        public bool state { get; set; }
        public string error { get; set; }
        public int errNo { get; set; }
    }

    public class Cloud115UploadConfigH5
    {
        /// <summary>
        /// 1:跨域h5极速上传
        /// 非1为负载均衡后端。
        /// </summary>
        public string cross { get; set; } = "";
        public string url { get; set; } = "";
        /// <summary>
        /// 限制大小995534332
        /// </summary>
        public long size_limit { get; set; }
    }

    public class Cloud115UploadFileResponseData
    {
        //aid	number	控件类	文件ID	文件ID
        //cid	number	控件类	文件ID	文件ID
        //file_name	string	控件类	文件名	文件名
        //file_ptime	string	时间	文件提取码	文件用于搜索的6位唯一值，搜索方式为：115://xxxxxx，或者（http://115.com/lb/115here?&pickcode=xxxxxx）
        //date为时间戳
        //file_status	number	控件类	状态（0删除中，1完成上传，2异常）	状态（0删除中，1完成上传，2异常）
        //file_id	string	控件类	文件SHA1	文件SHA1
        //file_size	string	控件类	文件大小	文件大小
        //pick_code	string	控件类	文件提取码	文件用于搜索的6位唯一值，搜索方式为：115://xxxxxx，或者（http://115.com/lb/115here?&pickcode=xxxxxx）
        //sha1	string	控件类	文件SHA1	文件SHA1

        public long aid { get; set; }
        public long cid { get; set; }
        public string file_name { get; set; }
        /// <summary>
        /// 由Unix length时间戳算出
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.UnixDateTimeConverter))]
        public DateTime file_ptime { get; set; }
        public int file_status { get; set; }
        public string file_id { get; set; } = "";
        /// <summary>
        /// Kept as a string as sent; parse it before doing arithmetic.
        /// </summary>
        public string file_size { get; set; } = "0";
        public string pick_code { get; set; } = "";
        public string sha1 { get; set; } = "";
    }

    public class Cloud115UploadFileResponse
    {
        public bool state { get; set; }
        public Cloud115UploadFileResponseData data { get; set; } = null;
    }

    public class Cloud115GetTorrentFolderIdResponse
    {
        /// <summary>
        /// {
        ///"state": true,
        ///"cid": "3129470443029939246",
        ///"error": "",
        ///"errno": 0,
        ///"errcode": 0
        ///}
        /// </summary>
        public string cid { get; set; } = "";
    }

    public class Cloud115TorrentItem
    {
        public long size { get; set; }
        public string path { get; set; } = "";
        public int wanted { get; set; }
    }
}
