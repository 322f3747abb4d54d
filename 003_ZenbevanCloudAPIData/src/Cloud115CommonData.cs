/*
 * Plain property holders for the replies of the 115 cloud API, mostly named in the server's own
 * lowercase style and laid out for Newtonsoft.Json to fill. Cloud115ExecuteResult is the wrapper a
 * call can hand back: the untyped Data, the RestSharp response, the HTTP status and an optional
 * Cloud115CommonErrorMessage. The other types cover the QR-code login flow, from the QR token,
 * through the two login-result shapes, to the user and cookie data. The _OLD pair keeps an
 * uppercase, bool-state layout, while Cloud115QRLoginResult reports state as an int.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// Pairs a URL with a CookieContainer. Both are public fields with no initializer, so each
    /// stays null until a caller sets it.
    /// </summary>
    public class WebBrowserParams
    {
        public string url;
        public CookieContainer cookiejar;
    }

    public class Cloud115CommonErrorMessage
    {
        /// <summary>
        /// 失败=false ，成功=true
        /// </summary>
        public bool state { get; set; }
        /// <summary>
        /// 62018727  搜索结果不能为空
        /// 990009  访问太频繁，请稍后再试
        /// 800001	请稍后再访问
        /// 990002	参数错误
        /// 40101033 验证码错误
        /// 40101032 验证码错误
        /// </summary>
        public int code { get; set; } = 0;
        public string message { get; set; } = "";
    }

    public class Cloud115ErrorMessage
    {
        public bool state { get; set; }
        public string error { get; set; } = string.Empty;
    }

    /// <summary>
    /// StatusCode starts at OK and ErrMsg at null, so a result whose fields were never set reads as
    /// a success with no error. Data is typed object, and a reader must cast it to whatever type
    /// the producing call stored there.
    /// </summary>
    public class Cloud115ExecuteResult
    {
        public object Data;

        /// <summary>
        /// The raw RestSharp response, kept beside the parsed Data so headers or body can still be
        /// read.
        /// </summary>
        public RestResponse response;
        public HttpStatusCode StatusCode = HttpStatusCode.OK;
        public Cloud115CommonErrorMessage ErrMsg = null;

    }

    public class Cloud115QRTokenData
    {
        public string uid { get; set; } = "";
        public long time { get; set; }
        public string sign { get; set; } = "";
        public string qrcode { get; set; } = "";

    }

    /// <summary>
    /// Unlike Cloud115CommonErrorMessage, state here is an int and not a bool, so it must be
    /// compared with 1, not tested as true.
    /// </summary>
    public class Cloud115QRTokenResponse
    {
        /// <summary>
        /// 1:True 0:False
        /// </summary>
        public int state { get; set; }
        public int code { get; set; }

        public string message { get; set; } = "";

        /// <summary>
        /// Stays null when the reply carries no data object, so check it before reading uid, time,
        /// sign or qrcode.
        /// </summary>
        public Cloud115QRTokenData data { get; set; } = null;
    }

    /// <summary>
    /// Every member here is a string, state included, unlike the int or bool state of the other
    /// reply types.
    /// </summary>
    public class Cloud115IMServerResponse
    {
        public string state { get; set; } = "";
        public string session_id { get; set; } = "";
        public string server { get; set; } = "";

        public string url { get; set; } = "";
    }

    public class Cloud115IMServerKeyVData
    {
        public int status { get; set; }
        public string key { get; set; } = "";
        public string v { get; set; } = "";
        public int t { get; set; }
    }

    public class Cloud115IMServerKVItem
    {
        public string mt { get; set; } = "";
        public string t { get; set; } = "";

        public List<Cloud115IMServerKeyVData> p { get; set; } = null;
    }

    /// <summary>
    /// Older login shape with uppercase keys. Its user id is a long and IS_VIP an int, while the
    /// newer Cloud115UserLoginData stores is_vip as a long.
    /// </summary>
    public class Cloud115UserLoginData_OLD
    {
        public long USER_ID { get; set; }
        public string USER_NAME { get; set; } = "";
        /// <summary>
        /// 1=VIP
        /// </summary>
        public int IS_VIP { get; set; } = 0;
    }

    public class Cloud115QRLoginResult_OLD
    {
        public bool state { get; set; }
        public string msg { get; set; } = "";

        public Cloud115UserLoginData_OLD data { get; set; } = null;
    }

    /// <summary>
    /// The three values a login returns as a cookie. They reach the caller through
    /// Cloud115UserLoginData.cookie.
    /// </summary>
    public class Cloud115QRLoginCookie
    {
        public string CID { get; set; } = "";
        public string SEID { get; set; } = "";
        public string UID { get; set; } = "";
    }

    public class Cloud115UserLoginData
    {
        public int bind_mobile { get; set; }
        /// <summary>
        /// Null unless the login reply includes a cookie object.
        /// </summary>
        public Cloud115QRLoginCookie cookie { get; set; } = null;
        public string country { get; set; } = "";
        public string email { get; set; } = "";
        public string from { get; set; } = "";
        public int is_first_logn { get; set; }
        public long is_vip { get; set; }
        public int mark { get; set; }
        public string mobile { get; set; } = "";
        public long user_id { get; set; }
        public string user_name { get; set; } = "";


    }

    /// <summary>
    /// state is an int, whereas Cloud115QRLoginResult_OLD uses a bool state together with a msg.
    /// </summary>
    public class Cloud115QRLoginResult
    {
        /// <summary>
        /// 1=成功 0=失败
        /// </summary>
        public int state { get; set; }

        public Cloud115UserLoginData data { get; set; } = null;
    }
}
