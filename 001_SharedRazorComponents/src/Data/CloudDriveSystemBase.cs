/*
 * Abstract contract for the app's own account: login state and user name, an async password check,
 * and login, registration and password change, each of the last three returning a ResultData.
 */
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public abstract class CloudDriveSystemBase
    {
        public abstract bool IsLogin { get; }
        public abstract string UserName { get; }
        public abstract Task<bool> PasswordIsValid(string password);
        public abstract Task<ResultData> Login(string username, string password);
        public abstract Task<ResultData> Register(string username, string password);
        public abstract Task<ResultData> ChangePassword(string oldpassword, string newpassword);
    }
}
