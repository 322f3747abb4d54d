/*
 * Holds the QR scan status reply: an int state and code, a message, and an optional nested data
 * object with msg, status and version.
 */
namespace Zenbevan.CloudAPI.Data
{
    public class Cloud115QRScanData
    {
        public string msg { get; set; } = "";
        public int status { get; set; }
        public string version { get; set; } = "";
    }

    public class Cloud115QRScanResult
    {
        public int state { get; set; }
        public int code { get; set; }
        public string message { get; set; } = "";
        public Cloud115QRScanData data { get; set; } = null;
    }
}
