/*
 * Request and response shapes for WoCloud calls: a generic error code and message pair, an MD5
 * response wrapping md5, uuid and response_time, and a login payload carrying device id, login,
 * password and uuid.
 */
namespace Zenbevan.CloudAPI.Data
{
    public class WocloudGenericError
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public string err_code { get; set; }  //错误码

        /// <summary>
        /// 错误描述
        /// </summary>
        public string err_message { get; set; }
    }

    public class WocloudMD5DataV4
    {
        public long response_time { get; set; }

        public string md5 { get; set; }

        public string uuid { get; set; }

    }

    public class WocloudMD5ResponseV4
    {
        public WocloudMD5DataV4 data { get; set; }

    }

    public class WocloudLoginDataV4
    {
        public string deviceid { get; set; }

        public string login { get; set; }

        public string password { get; set; }

        public string uuid { get; set; }

    }


}
