/*
 * Hosts the system configuration screen inside a Blazored modal. It renders a SystemConfig child
 * only after its own first render, passing the four service parameters through. When the child
 * reports a password change, it clears all user authentication through the injected provider.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Concurrent;
using SharedRazorComponents.Data;
using Blazored.Modal;
using SharedRazorComponents.Pages;
using CloudDriveService.Areas.Identity;

namespace CloudDriveService.Shared
{
    public partial class SystemSettingsModal : ComponentBase
    {
        [CascadingParameter] public BlazoredModalInstance? modal { get; set; }
        [Parameter] public CloudDriveSystemBase cloudDriveSystemService { get; set; }
        [Parameter] public MountDataBase mountData { get; set; }
        [Parameter] public LocalFileManagerBase localFileManager { get; set; }
        [Parameter] public ServerDataBase serverData { get; set; }
        /// <summary>
        /// Starts true, so the first render outputs nothing. The following render shows the child.
        /// </summary>
        bool loading = true;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Flipping the flag here and calling StateHasChanged forces a second render that
                // builds SystemConfig.
                loading = false;
                await InvokeAsync(() => {
                    StateHasChanged();
                });
            }
        }
        async Task PasswordChanged()
        {
            // The cast throws InvalidCastException if the registered provider is any other
            // AuthenticationStateProvider type.
            await ((CloudFSAuthenticationStateProvider)asProvider).RemoveAllUserAuthentication(true);
        }

        [Inject]
        AuthenticationStateProvider asProvider { get; set; }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (!loading)
            {
                // Fixed sequence numbers 0 to 5 let the renderer match these attributes across
                // renders when diffing.
                __builder.OpenComponent<SystemConfig>(0);
                __builder.AddAttribute(1, "ServerData", serverData);
                __builder.AddAttribute(2, "CloudDriveSystem", cloudDriveSystemService);
                __builder.AddAttribute(3, "MountData", mountData);
                // Binding the callback to this component re-renders it after PasswordChanged
                // completes.
                __builder.AddAttribute(4, "PasswordChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, PasswordChanged));
                __builder.AddAttribute(5, "LocalFileManager", localFileManager);
                __builder.CloseComponent();
            }
        }
    }
}
