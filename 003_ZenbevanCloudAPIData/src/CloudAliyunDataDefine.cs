/*
 * Data for the Aliyun Drive login: the login parameters, the QR code content, its scan status, the
 * PDS login tokens and small request and redirect holders. Two members are bound to JSON keys that
 * differ from their property names: _csrf_token to Csrf_token and t to Time. Every other name is
 * left to Newtonsoft's default matching.
 */
namespace Zenbevan.CloudAPI.Data
{
    public class CloudAliyunDriveLoginParameters
    {
        public string AppName { get; set; } = "";
        public string AppEntrance { get; set; } = "";
        /// <summary>
        /// The JSON key starts with an underscore that the property name lacks, so this attribute
        /// binds the two.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_csrf_token")]
        public string Csrf_token { get; set; } = "";
        public string UmidToken { get; set; } = "";
        public bool IsMobile { get; set; } = false;
        /// <summary>
        /// ""
        /// </summary>
        public string ReturnUrl { get; set; } = "";
        public string Hsiz { get; set; } = "";
        /// <summary>
        /// 5
        /// </summary>
        public int FromSite { get; set; } = 5;

        /// <summary>
        /// {"minWindowHeight":297,"minWindowWidth":350,"rpid":"..."}
        /// </summary>
        public string BizParams { get; set; } = "";

        /// <summary>
        /// Starts as "zh_cn", so the language is sent even when the caller never sets it.
        /// </summary>
        public string Lang { get; set; } = "zh_cn";
    }

    public class CloudAliyunDriveQRUrl
    {
        /// <summary>
        /// Binds the JSON key t to Time, stored as a long.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("t")]
        public long Time { get; set; }
        public string CodeContent { get; set; } = "";
        public string Ck { get; set; } = "";
        /// <summary>
        /// 10000
        /// </summary>
        public int ResultCode { get; set; } = 0;
    }
    public class CloudAliyunDriveQRStatus
    {
        public string LoginResult { get; set; } = "";
        public string LoginSucResultAction { get; set; } = "";
        public string St { get; set; } = "";
        public string LoginType { get; set; } = "";
        public string BizExt { get; set; } = "";
        public string LoginScene { get; set; } = "";
        public string AppEntrance { get; set; } = "";
        public bool SmartLock { get; set; } = false;
        public string QrCodeStatus { get; set; } = "";
        public int ResultCode { get; set; } = 0;

    }
    /// <summary>
    /// Holds the access and refresh token pair. CloudAliyunDrivePdsLoginResult holds it in a
    /// property with the same name as the type.
    /// </summary>
    public class Pds_login_result
    {
        public string accessToken { get; set; } = "";

        public string refreshToken { get; set; } = "";

    }
    public class CloudAliyunDrivePdsLoginResult
    {
        public Pds_login_result  Pds_login_result { get; set; }
    }
    /// <summary>
    /// Has no members, so reading a reply into it keeps none of the reply's values.
    /// </summary>
    public class CloudAliyunDriveQRAccessTokenResult
    {
    }
    /// <summary>
    /// Request body holding a single token string.
    /// </summary>
    public class CloudAliyunDriveTokenLoginRequest
    {
        public string token { get; set; }
    }

    /// <summary>
    /// Holds a single Goto string.
    /// </summary>
    public class CloudAliyunDriveGoto
    {
        public string Goto { get; set; }
    }
}
