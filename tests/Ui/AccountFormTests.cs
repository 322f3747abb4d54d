/*
 * Renders LoginOrRegister and SystemConfig with bUnit against a fake account whose overrides
 * record each call as a string. Register and Login always succeed, and ChangePassword succeeds
 * only for the old password "old". Settings gives SystemConfig a plain settings object. A shared
 * helper types values into the matched inputs in order and then submits the form.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Xunit;

namespace Tests.Ui;

/// <summary>
/// The register path of LoginOrRegister and the password change of SystemConfig, over an account
/// that records its calls.
/// </summary>
public class AccountFormTests : BunitContext
{
    public AccountFormTests()
    {
        Services.AddLocalization();
        Services.AddServiceExtensions();
    }

    /// <summary>
    /// Reports no logged-in user, so the components start from the logged-out state.
    /// </summary>
    private class Account : CloudDriveSystemBase
    {
        public readonly List<string> Calls = new();
        public override bool IsLogin => false;
        public override string UserName => null;
        public override Task<bool> PasswordIsValid(string password) => Task.FromResult(false);
        public override Task<ResultData> Login(string username, string password) => Record($"Login {username} {password}", true);
        public override Task<ResultData> Register(string username, string password) => Record($"Register {username} {password}", true);
        /// <summary>
        /// Only "old" is accepted, and a failure carries "Wrong password", which the test then
        /// finds in the rendered markup.
        /// </summary>
        public override Task<ResultData> ChangePassword(string oldpassword, string newpassword) => Record($"ChangePassword {oldpassword} {newpassword}", oldpassword == "old");

        private Task<ResultData> Record(string call, bool success)
        {
            Calls.Add(call);
            return Task.FromResult(new ResultData { Success = success, ErrorMessage = success ? null : "Wrong password" });
        }
    }

    /// <summary>
    /// Plain auto-properties give SystemConfig settings it can bind to without any storage behind
    /// them.
    /// </summary>
    private class Settings : ServerDataBase
    {
        public override string TempFolder { get; set; }
        public override bool AutoRefreshFolder { get; set; }
        public override int FolderRefreshTimeInSeconds { get; set; }
        public override long MaxBufferPoolSize { get; set; }
        public override int ReadDataEventReadTimeoutInSeconds { get; set; }
        public override int Cloud115AttachedFileNum { get; set; }
        public override int Cloud115DownloadThreadsPerHost { get; set; }
        public override long Cloud115ThreadReadLengthInKB { get; set; }
        public override long Cloud115TargetDownloadMBPS { get; set; }
        public override int Cloud189DownloadThreads { get; set; }
        public override long Cloud189ThreadReadLengthInKB { get; set; }
        public override int CloudAliyunDriveDownloadThreads { get; set; }
        public override long CloudAliyunDriveThreadReadLengthInKB { get; set; }
        public override bool CloudAliyunDriveKeepAlive { get; set; }
        public override long MaxGlobalDownloadBytesPerSecond { get; set; }
        public override bool EnableCloudFSFile { get; set; }
        public override bool SaveHashFiles { get; set; }
        public override long HashFileMinSizeInMB { get; set; }
        public override bool UploadImageFileAsHash { get; set; }
        public override bool ForceGCOnCloseFile { get; set; }
        public override long GCIntervalInMiniSeconds { get; set; }
        public override long MaxTransferTasks { get; set; }
        public override long MaxPreprocessTasks { get; set; }
        public override bool SaveDataToCloud { get; set; }
        public override bool AddShareFileDir { get; set; }
        public override bool AddCompressFileDir { get; set; }
        public override bool KeepOfficeFileHistory { get; set; }
        public override bool LoadBaiduMap { get; set; }
        public override string FileNameReplaceRules { get; set; }
        public override string UpdateChannel { get; set; }
    }

    /// <summary>
    /// Values go to the matched inputs in document order, and the first form is submitted
    /// afterwards. Passing more values than there are matches throws on the index.
    /// </summary>
    private static void FillAndSubmit(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string selector, params string[] values)
    {
        for (int i = 0; i < values.Length; i++)
            cut.FindAll(selector)[i].Change(values[i]);
        cut.Find("form").Submit();
    }

    [Fact]
    public void Register_RegistersThenLogsInWithTheTypedValues()
    {
        // Renders a stub in place of the Login component, so only the register path does any work.
        ComponentFactories.AddStub<Login>();
        var account = new Account();
        string loggedIn = null;
        var cut = Render<LoginOrRegister>(p => p.Add(c => c.CloudDriveSystem, account).Add(c => c.LoginComplete, (string user) => loggedIn = user));
        // The second button is expected to switch the component to its register form.
        cut.FindAll("button")[1].Click();

        FillAndSubmit(cut, "form input", "a@b.cd", "secret", "secret");

        // Register runs first, then Login with the same user name and password; the repeated
        // confirmation value is not passed on separately.
        Assert.Equal(new[] { "Register a@b.cd secret", "Login a@b.cd secret" }, account.Calls);
        Assert.Equal("a@b.cd", loggedIn);
    }

    [Fact]
    public void PasswordChange_RaisesPasswordChangedOnlyOnSuccess()
    {
        var account = new Account();
        int changed = 0;
        var cut = Render<SystemConfig>(p => p.Add(c => c.ServerData, new Settings()).Add(c => c.CloudDriveSystem, account).Add(c => c.PasswordChanged, () => changed++));

        // The wrong old password leaves the counter at 0 and shows the error message.
        FillAndSubmit(cut, "input[type=password]", "bad", "new", "new");
        Assert.Equal(0, changed);
        Assert.Contains("Wrong password", cut.Markup);

        FillAndSubmit(cut, "input[type=password]", "old", "new", "new");
        // The event fires once, for the successful change only, while both attempts reach the
        // account.
        Assert.Equal(1, changed);
        Assert.Equal(new[] { "ChangePassword bad new", "ChangePassword old new" }, account.Calls);
    }
}
