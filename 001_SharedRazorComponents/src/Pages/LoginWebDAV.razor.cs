/*
 * Renders one WebDAV login form bound to a WebDavLoginData instance. A valid submit passes host,
 * user name and password to APIManager.LoginWebDav. On true it raises OnLoginComplete; on false it
 * keeps a localized error for the form to show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// WebDAV login: host, user name and password, checked by the WebDavLoginData validator.
    /// </summary>
    public class LoginWebDAV : ComponentBase
    {
        [Inject] private IStringLocalizer<LoginWebDAV> L { get; set; }
        [Parameter] public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter] public EventCallback<bool> OnLoginComplete { get; set; }

        /// <summary>
        /// The same instance backs every render, so entered values persist across re-renders.
        /// </summary>
        private WebDavLoginData loginData = new WebDavLoginData();
        private string errMsg = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            EditFormBuilder.AddForm(builder, 0, this, loginData, HandleValidSubmit, rows =>
            {
                EditFormBuilder.AddInputRow(rows, 0, this, L["Host"], loginData.Host, v => loginData.Host = v, () => loginData.Host);
                EditFormBuilder.AddInputRow(rows, 1, this, L["User Name"], loginData.UserName, v => loginData.UserName = v, () => loginData.UserName);
                // Only the password row gets the trailing true argument.
                EditFormBuilder.AddInputRow(rows, 2, this, L["Password"], loginData.Password, v => loginData.Password = v, () => loginData.Password, true);
            }, errMsg, L["Login"]);
        }

        /// <summary>
        /// As in LoginCloud115, only success is reported; a failure shows its message here.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            // Reset before the call, so an earlier failure's text does not stay after a success.
            errMsg = "";
            // The call cannot be cancelled here because CancellationToken.None is passed.
            if (await APIManager.LoginWebDav(loginData.Host, loginData.UserName, loginData.Password, CancellationToken.None))
            {
                await OnLoginComplete.InvokeAsync(true);
            }
            else
            {
                errMsg = L["Error login"];
            }
        }
    }
}
