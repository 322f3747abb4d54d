/*
 * Blazor layout component that shows the app's modal dialogs and, after the first render, asks a
 * visitor who is not signed in to log in, unless the page is the share view. Injected services and
 * the managers this layout creates are passed as parameters to each modal through the cascading
 * modal service. A successful login passes the returned user name to the custom authentication
 * state provider. Logout removes it and clears the loaded flag, so a later render runs the login
 * check again. The task count and the notification flags are read from those managers and from the
 * status object built in OnInitialized.
 */
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using Zenbevan.CloudAPI;
using CloudDriveService.Areas.Identity;
using Microsoft.AspNetCore.Identity;
using CloudDriveService.Data;
using Blazored.Modal;
using Blazored.Modal.Services;
using SharedRazorComponents.Shared;
using SharedRazorComponents.Pages;
using SharedRazorComponents.Data;
using CloudDriveService.Pages;
using CloudDriveService.ModalPages;

namespace CloudDriveService.Shared
{
    public partial class MainLayout : LayoutComponentBase
    {
        [CascadingParameter]
        public IModalService? modal { get; set; }
        [CascadingParameter]
        private Task<AuthenticationState> authenticationStateTask { get; set; } = default!;
        [Inject]
        LocalFileManager localFileManager { get; set; } = default!;
        [Inject]
        IStringLocalizer<MainLayout> L { get; set; } = default!;
        [Inject]
        IConfiguration Config { get; set; } = default!;
        [Inject]
        MountData mountData { get; set; } = default!;
        [Inject]
        CloudDriveSystem cloudDriveSystem { get; set; } = default!;
        [Inject]
        AuthenticationStateProvider asProvider { get; set; } = default!;
        [Inject]
        NavigationManager navman { get; set; } = default!;
        /// <summary>
        /// Each layout instance creates these managers once and passes the same instances to the
        /// tasks modal on every open, so what a modal shows lives as long as the layout.
        /// </summary>
        CloudDriveSystemTaskManager systemTaskManager = new CloudDriveSystemTaskManager();
        CloudDriveFileDownloadManager fileDownloadManager = new CloudDriveFileDownloadManager();
        CloudDriveFileUploadManager uploadManager = new CloudDriveFileUploadManager();
        ServerSystemData serverData = new ServerSystemData();
        /// <summary>
        /// Stays unassigned until OnInitialized sets it, so HasNotifies must not be read before
        /// initialization.
        /// </summary>
        ServerData.SystemStatus systemStatus = default!;

        private bool showingLoginModal = false;
        public bool HasNotifies => systemStatus.HasUpdate;
        /// <summary>
        /// The settings badge lights up whenever a global download speed limit is set, meaning any
        /// nonzero value.
        /// </summary>
        public bool HasSettingsNotifies => serverData.MaxGlobalDownloadBytesPerSecond != 0;
        /// <summary>
        /// Counts pending uploads plus system tasks, for example 2 uploads and 3 system tasks give
        /// a badge of 5; downloads are not counted.
        /// </summary>
        public int TaskCount => uploadManager.Count + systemTaskManager.Count;
        /// <summary>
        /// Makes the login check in OnAfterRenderAsync run once; OnLogout clears it so the check
        /// runs again after logging out.
        /// </summary>
        bool loaded = false;
        protected override void OnInitialized()
        {
            systemStatus = new ServerData.SystemStatus(Config);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (loaded)
                return;
            loaded = true;
            var uri = new Uri(navman.Uri);
            // Trimming slashes and lowercasing makes "/ShareView/" match too; the share view is
            // re-rendered without asking for a login.
            if (uri.AbsolutePath.Trim('/').ToLower() == "shareview")
                await InvokeAsync(StateHasChanged);
            else if (!(await authenticationStateTask).User.Identity.IsAuthenticated && !showingLoginModal)
            {
                // Keeps a second login modal from opening while this one is still being awaited.
                showingLoginModal = true;
                await ShowLogin(true);
                showingLoginModal = false;
            }
        }
        private async Task OnLoRComplete(string user)
        {
            // Assumes the registered provider is CloudFSAuthenticationStateProvider; with any
            // other provider the cast yields null and the next call throws.
            var authState = (asProvider as CloudFSAuthenticationStateProvider)!;
            await authState.AddUserAuthentication(user);
            StateHasChanged();
        }

        public async Task ShowLogin(bool disableCancel)
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(SharedRazorComponents.Shared.LoginOrRegisterModal.CloudDriveSystem), cloudDriveSystem);
            parameters.Add(nameof(SharedRazorComponents.Shared.LoginOrRegisterModal.ServerData), serverData);
            parameters.Add(nameof(SharedRazorComponents.Shared.LoginOrRegisterModal.MountData), mountData);
            parameters.Add(nameof(SharedRazorComponents.Shared.LoginOrRegisterModal.LocalFileManager), localFileManager);
            var options = BlazoredModalData.GetModalOptions(disableCancel);
            // Result completes only when the modal closes; disableCancel decides through the
            // options whether the user can dismiss it, and on success Data is read as the user
            // name.
            var result = await modal!.Show<SharedRazorComponents.Shared.LoginOrRegisterModal>(L["Login"], parameters, options).Result;
            if (!result.Cancelled)
            {
                await OnLoRComplete(result.Data as string);
            }
        }

        public async Task OnLogout()
        {
            var result = await modal!.Show<Logout>(L["Logout confirm"]).Result;
            if (!result.Cancelled)
            {
                var authState = (asProvider as CloudFSAuthenticationStateProvider)!;
                await authState.RemoveUserAuthentication();
                // The logout modal returns a bool; true also logs out the cloud API list, while
                // false only clears the local authentication.
                if ((bool)result.Data)
                    await CloudDriveManager.cloudAPIList!.Logout();
                // After a short pause, loaded is cleared so the next render hits the login check
                // again.
                await Task.Delay(500);
                loaded = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        public async Task OnSystemSettings()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(SystemSettingsModal.cloudDriveSystemService), cloudDriveSystem);
            parameters.Add(nameof(SystemSettingsModal.localFileManager), localFileManager);
            parameters.Add(nameof(SystemSettingsModal.mountData), mountData);
            parameters.Add(nameof(SystemSettingsModal.serverData), serverData);
            var options = BlazoredModalData.GetModalOptions(false);
            await modal!.Show<SystemSettingsModal>(L["System Settings"], parameters, options).Result;
        }

        public async Task OnSystemStatus()
        {
            var parameters = new ModalParameters();
            // A fresh SystemStatus is built for each open, separate from the systemStatus field
            // that drives HasNotifies.
            parameters.Add(nameof(SharedRazorComponents.Pages.SystemStatus.SystemStatusHandler), new ServerData.SystemStatus(Config));
            var options = BlazoredModalData.GetModalOptions(false);
            await modal!.Show<SharedRazorComponents.Pages.SystemStatus>(L["System Status"], parameters, options).Result;
        }

        public async Task OnCloudDriveTasks()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(SharedRazorComponents.Shared.TasksModal.CloudTaskManager), systemTaskManager);
            parameters.Add(nameof(SharedRazorComponents.Shared.TasksModal.CloudDownloadManager), fileDownloadManager);
            parameters.Add(nameof(SharedRazorComponents.Shared.TasksModal.CloudUploadManager), uploadManager);
            var options = BlazoredModalData.GetModalOptions(false);
            await modal!.Show<SharedRazorComponents.Shared.TasksModal>(L["Tasks"], parameters, options).Result;
        }

        public async Task OnShareManager()
        {
            var parameters = new ModalParameters();
            // Each open gets a new ShareInfoManager, so nothing carries over between openings.
            parameters.Add(nameof(SharedRazorComponents.Pages.ShareManager.ShareInfoManager), new ServerData.ShareInfoManager());
            var options = BlazoredModalData.GetModalOptions(false);
            await modal!.Show<SharedRazorComponents.Pages.ShareManager>(L["Share Manager"], parameters, options).Result;
        }

        public async Task OnMountPointManager()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(SharedRazorComponents.Pages.MountManager.MountDataManager), mountData);
            var options = BlazoredModalData.GetModalOptions(false);
            await modal!.Show<SharedRazorComponents.Pages.MountManager>(L["Mount Manager"], parameters, options).Result;
        }
    }
}
