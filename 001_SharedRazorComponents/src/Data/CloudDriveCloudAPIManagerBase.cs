/*
 * Declares plain holders for login details, storage space figures and a named cloud account, plus
 * an abstract contract that a concrete manager implements to add and remove cloud accounts and
 * local folders. Logins take a cookie string, a username and password, a WebDAV host with
 * credentials, or a QRCodeLogin window. The QR variants return a plain Task, while the others
 * report success as a bool. Cancellation tokens let a caller abandon a pending login.
 */
using SharedRazorComponents.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public class LoginInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        public int LoginStatus { get; set; }
    }
    public class SpaceInfo
    {
        public long TotalSpace { get; set; }
        public long UsedSpace { get; set; }
        public long FreeSpace { get; set; }
    }
    public class CloudAPI
    {
        /// <summary>
        /// Name also picks the icon in ImageSource.GetCloudImageSource. A name starting with
        /// "WebDAV" or one of four fixed names gets its own image, and any other name gets the
        /// generic folder image.
        /// </summary>
        public string Name { get; set; }
        public string UserName { get; set; }
    }
    public abstract class CloudDriveCloudAPIManagerBase
    {
        public abstract Task<bool> RemoveCloudAPI(string cloudname, string username);
        public abstract Task<bool> Login115EditThisCookie(string cookies, CancellationToken token = default);
        public abstract Task Login115QR(QRCodeLogin loginwindow, CancellationToken token);
        public abstract Task Login189QR(QRCodeLogin loginwindow, CancellationToken token);
        public abstract Task LoginAliyunDriveQR(QRCodeLogin loginwindow, CancellationToken token);
        public abstract Task<bool> LoginWocloud(string username, string password, CancellationToken token);
        public abstract Task<bool> LoginCloud189PC(string username, string password, CancellationToken token);
        public abstract Task<bool> LoginWebDav(string host, string username, string password, CancellationToken token);
        /// <summary>
        /// folderName defaults to null when the caller leaves it out.
        /// </summary>
        public abstract Task<bool> AddLocalFolder(string localPath,string folderName=null);
        public abstract Task<bool> LoadLocalFolder();
        public abstract Task<bool> RemoveLocalFolder(string folderName);
    }
}
