/*
 * Result and message shapes for an account service: an OAuth token, a user profile and error
 * details. It also covers password-change and execute results that pair an object payload with an
 * HTTP status code, plus version entries.
 */
#nullable disable
using System;

namespace Zenbevan.CloudAPI.Data
{
    public class CloudFSServiceErrorMessage
    {
        public string error { get; set; }
        public string error_description { get; set; }
    }

    public class CloudFSServiceOauthResult
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }

    public class CloudFSServiceUserInfo
    {
        public string UserName { get; set; }
        public string Role { get; set; }
        public string EMail { get; set; }
        public string Data { get; set; }
        public DateTime RegisterDateTime { get; set; }
        public DateTime LastLoginDateTime { get; set; }
    }

    public class CloudFSServiceResult
    {
        /// <summary>
        /// success and errMsg are public fields, not properties.
        /// </summary>
        public bool success;
        public CloudFSServiceErrorMessage errMsg;
    }
    public class CloudFSServiceChangePasswordResult
    {
        public bool sucess;
        public string errMsg;
    }


    public class CloudFSServiceExecuteResult
    {
        /// <summary>
        /// Data is typed object, so a reader has to cast it to the expected payload.
        /// </summary>
        public object Data;
        public System.Net.HttpStatusCode StatusCode;
        public CloudFSServiceErrorMessage ErrMsg;
    }

    public class VersionItem
    {
        public string Version { get; set; }
        public DateTime ActivateDate { get; set; }
        public bool Status { get; set; }
    }


    public class CloudFSUpdateExecuteResult
    {
        public object Data;
        public System.Net.HttpStatusCode StatusCode;
        /// <summary>
        /// ErrMsg here is plain text, unlike the structured message in CloudFSServiceExecuteResult.
        /// </summary>
        public string ErrMsg;
    }
}
