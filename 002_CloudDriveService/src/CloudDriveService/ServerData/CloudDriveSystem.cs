/*
 * Maps the engine's account calls, each with its own result shape, onto ResultData for the page's
 * login, register and password dialogs.
 */
using SharedRazorComponents.Data;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// The web page's view of the account on the drive's own service, through the engine's API
    /// list.
    /// </summary>
    public class CloudDriveSystem : CloudDriveSystemBase
    {
        public override bool IsLogin => CloudDriveManager.IsLogin;
        public override string UserName => CloudDriveManager.cloudAPIList.UserName;

        public override Task<bool> PasswordIsValid(string password)
        {
            // False whenever no account is logged in; otherwise the password must equal the one
            // the API list holds.
            return Task.FromResult(IsLogin && password == CloudDriveManager.cloudAPIList.Password);
        }

        public override async Task<ResultData> Login(string username, string password)
        {
            var result = await CloudDriveManager.cloudAPIList.Login(username, password);
            // The message prefers error_description, falls back to error, and is null when there
            // is no errMsg.
            return new ResultData() { Success = result.success, ErrorMessage = result.errMsg?.error_description ?? result.errMsg?.error };
        }

        public override async Task<ResultData> Register(string username, string password)
        {
            int ret = await CloudDriveManager.cloudAPIList.Register(username, password, username, "");
            // Register returns 0 on success and -1 for an existing user; any other value is shown
            // as a network error.
            return new ResultData() { Success = ret == 0, ErrorMessage = ret == 0 ? null : ret == -1 ? "User exists" : "Network error" };
        }

        public override async Task<ResultData> ChangePassword(string oldpassword, string newpassword)
        {
            var result = await CloudDriveManager.cloudAPIList.ChangePassword(oldpassword, newpassword);
            return new ResultData() { Success = result.sucess, ErrorMessage = result.errMsg };
        }
    }
}
