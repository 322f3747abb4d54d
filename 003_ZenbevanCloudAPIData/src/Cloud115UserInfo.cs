/*
 * Account data from 115. Cloud115QuotaInfo holds total and used space, and Cloud115InfoData holds
 * counters, sizes and identity. Cloud115UserInfoResult wraps a Cloud115UserInfo, whose expire is
 * read from a Unix timestamp into a DateTime.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlTypes;

namespace Zenbevan.CloudAPI.Data
{
    public class Cloud115QuotaInfo
    {
        public long total { get; set; }
        public long used { get; set; }
    }
    /// <summary>
    /// size_total and size_used are longs. user_id is a string here, while Cloud115UserInfo keeps
    /// it as a long.
    /// </summary>
    public class Cloud115InfoData
    {
        public int account { get; set; }
        public int device { get; set; }
        public long size_total { get; set; }
        public long size_used { get; set; }
        public int rank { get; set; }
        public int liang { get; set; }
        public int mark { get; set; }
        public int vip { get; set; }
        public int global { get; set; }
        public int forever { get; set; }
        public string user_name { get; set; } = "";
        public string face { get; set; } = "";
        public string user_id { get; set; } = "";
    }
    public class Cloud115UserInfo
    {
        /// <summary>
        /// 1 = VIP/9=试用VIP
        /// </summary>
        public int vip { get; set; }

        /// <summary>
        /// 1538179199
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.UnixDateTimeConverter))]
        public DateTime expire { get; set; }
        public string user_name { get; set; } = "";
        public string face { get; set; } = "";
        public long user_id { get; set; }
    }

    public class Cloud115UserInfoResult
    {
        public bool state { get; set; }
        /// <summary>
        /// Null when the reply has no data object, so check state and data before reading vip or
        /// expire.
        /// </summary>
        public Cloud115UserInfo data { get; set; } = null;
    }
}
