/*
 * Forwards the file browser's account and folder actions to the engine's API list, which is read
 * through CloudDriveManager on each use. Each login first creates a new API instance of the chosen
 * cloud type from the list and then logs it in. The QR logins hand that instance a
 * QRCodeLoginShower, so the cloud drives the page's dialog: it shows the code, updates its state
 * and closes it.
 */
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// Adds and removes the cloud accounts and local folders of the engine's API list for the file
    /// browser's dialogs.
    /// </summary>
    public class CloudDriveCloudAPIManager : CloudDriveCloudAPIManagerBase
    {
        private static CloudAPIList APIList => CloudDriveManager.cloudAPIList;

        public override Task<bool> RemoveCloudAPI(string cloudname, string username) => APIList.RemoveCloudAPI(cloudname, username);

        public override Task<bool> AddLocalFolder(string localPath, string folderName = null) => APIList.AddLocalFolder(localPath, folderName);

        public override Task<bool> LoadLocalFolder() => APIList.LoadLocalFolder();

        public override Task<bool> RemoveLocalFolder(string folderName) => APIList.RemoveLocalFolder(folderName);

        /// <summary>
        /// Runs a cloud's QR login in the login dialog; the cloud closes the dialog when it ends.
        /// </summary>
        private static async Task LoginQR<T>(QRCodeLogin loginwindow, CancellationToken token) where T : CloudAPIWithQRScan, new()
        {
            var api = await APIList.CreateCloudAPI<T>();
            // The shower is set before Login so that the code the login produces reaches the
            // dialog.
            api.QRCodeshower = new QRCodeLoginShower(loginwindow);
            await api.Login();
        }

        public override async Task<bool> Login115EditThisCookie(string cookies, CancellationToken token = default)
        {
            var api = await APIList.CreateCloudAPI<Cloud115>();
            return await api.Login115EditThisCookie(cookies);
        }

        public override Task Login115QR(QRCodeLogin loginwindow, CancellationToken token) => LoginQR<Cloud115>(loginwindow, token);
        /// <summary>
        /// Cloud189 serves both this QR login and the username and password login of
        /// LoginCloud189PC.
        /// </summary>
        public override Task Login189QR(QRCodeLogin loginwindow, CancellationToken token) => LoginQR<Cloud189>(loginwindow, token);
        public override Task LoginAliyunDriveQR(QRCodeLogin loginwindow, CancellationToken token) => LoginQR<CloudAliyunDrive>(loginwindow, token);
        public override async Task<bool> LoginWocloud(string username, string password, CancellationToken token)
        {
            var api = await APIList.CreateCloudAPI<CloudWocloud>();
            return await api.Login(username, password);
        }
        public override async Task<bool> LoginCloud189PC(string username, string password, CancellationToken token)
        {
            var api = await APIList.CreateCloudAPI<Cloud189>();
            return await api.Login(username, password);
        }

        /// <summary>
        /// WebDAV needs the server host as well as the account.
        /// </summary>
        public override async Task<bool> LoginWebDav(string host, string username, string password, CancellationToken token)
        {
            var api = await APIList.CreateCloudAPI<CloudWebDAV>();
            return await api.Login(host, username, password, token);
        }
    }

    /// <summary>
    /// Shows a cloud's login QR code in the web page's QR login dialog.
    /// </summary>
    public class QRCodeLoginShower : IQRCodeShower
    {
        private readonly QRCodeLogin window;

        /// <summary>
        /// Keeps the dialog so that the three calls below forward to it.
        /// </summary>
        public QRCodeLoginShower(QRCodeLogin window)
        {
            this.window = window;
        }

        public Task ShowQRCode(string content) => window.OpenContentInQR(content);
        public Task ChangeState(string state) => window.ChangeState(state);
        public Task CloseQRCode(bool success) => window.CloseQR(success);
    }
}
