/*
 * Renders a two-tab Cloud189 login whose tab buttons set currentTabName, so each render shows
 * either a user-name and password form or a QRCodeLogin component. A valid form submit calls
 * APIManager.LoginCloud189PC and raises OnLoginComplete with true only on success; otherwise it
 * stores a localized error that the form shows. In the QR tab, QRCodeLogin reports through the
 * same OnLoginComplete callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// 189 login with two tabs, as LoginCloud115 pairs its two ways: user name and password
    /// (UserNameLoginData validator), or QR scan through QRCodeLogin.
    /// </summary>
    public class LoginCloud189PC : ComponentBase
    {
        [Inject] private IStringLocalizer<LoginCloud189PC> L { get; set; }
        [Parameter] public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter] public EventCallback<bool> OnLoginComplete { get; set; }

        /// <summary>
        /// "UserName" or "QRScan", as used by the tab buttons.
        /// </summary>
        private string currentTabName = "UserName";
        /// <summary>
        /// Kept in a field for the component's lifetime, so typed values are still there after
        /// switching to the QR tab and back.
        /// </summary>
        private UserNameLoginData loginData = new UserNameLoginData();
        /// <summary>
        /// An empty string means no message; it is passed to the form on every render.
        /// </summary>
        private string errMsg = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", GetButtonClass("UserName"));
            // The callback is created with this component as receiver, so Blazor re-renders it
            // after the click and the other tab's content appears.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => currentTabName = "UserName"));
            builder.AddContent(5, L["User Name"].Value);
            builder.CloseElement();
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", GetButtonClass("QRScan"));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => currentTabName = "QRScan"));
            builder.AddContent(9, L["QRScan"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "width:100%");
            // The form and the QR component use different sequence numbers (12 and 13–16), so the
            // diff replaces one with the other on a tab switch.
            if (currentTabName == "UserName")
            {
                EditFormBuilder.AddForm(builder, 12, this, loginData, HandleValidSubmit, rows =>
                {
                    EditFormBuilder.AddInputRow(rows, 0, this, L["User Name"], loginData.UserName, v => loginData.UserName = v, () => loginData.UserName);
                    // Only the password row gets the trailing true argument.
                    EditFormBuilder.AddInputRow(rows, 1, this, L["Password"], loginData.Password, v => loginData.Password = v, () => loginData.Password, true);
                }, errMsg, L["Login"]);
            }
            else
            {
                builder.OpenComponent<QRCodeLogin>(13);
                builder.AddAttribute(14, "APIManager", APIManager);
                // The QR login's outcome is this component's outcome.
                builder.AddAttribute(15, "OnLoginComplete", EventCallback.Factory.Create<bool>(this, OnLoginComplete));
                // QRCodeLogin starts APIManager.Login189QR for this name.
                builder.AddAttribute(16, "CloudName", "Cloud189");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// For example, while the QR tab is open, GetButtonClass("QRScan") gives "tablinks active"
        /// and GetButtonClass("UserName") gives "tablinks".
        /// </summary>
        private string GetButtonClass(string name) => name == currentTabName ? "tablinks active" : "tablinks";

        /// <summary>
        /// As in LoginCloud115, only success is reported; a failure shows its message here.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            // Cleared first, so a message from an earlier failure does not remain after a later
            // success.
            errMsg = "";
            // CancellationToken.None means this login cannot be cancelled from here; it runs until
            // the API manager returns.
            if (await APIManager.LoginCloud189PC(loginData.UserName, loginData.Password, CancellationToken.None))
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
