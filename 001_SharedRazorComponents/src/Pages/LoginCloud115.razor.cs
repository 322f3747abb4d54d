/*
 * Lets the user sign in to Cloud115 from one of two tabs: pasting an EditThisCookie export, which
 * goes to APIManager.Login115EditThisCookie, or a QR scan handled by the QRCodeLogin child
 * component. currentTabName picks which tab's content is rendered and which button is styled
 * active. A click changes it, and the re-render that follows switches the content. A successful
 * login on either tab reaches OnLoginComplete, because the QR component is given the same
 * callback.
 */
using Blazored;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    public class LoginCloud115 : ComponentBase
    {
        /// <summary>
        /// Must match one of the switch cases and the names passed to GetButtonClass and
        /// ButtonClicked; any other value renders an empty content area and no active button.
        /// </summary>
        private string currentTabName = "EditThisCookie";
        /// <summary>
        /// Updated on every input event rather than on change, so the Login button sees the latest
        /// text even before the textarea loses focus.
        /// </summary>
        private string cookies = "";

        [Inject]
        private IStringLocalizer<LoginCloud115> L { get; set; }

        [Parameter]
        public CloudDriveCloudAPIManagerBase APIManager { get; set; }

        [Parameter]
        public EventCallback<bool> OnLoginComplete { get; set; }

        [Parameter]
        public string? BackURL { get; set; }

        /// <summary>
        /// Only refers to a live element while the cookie tab is rendered.
        /// </summary>
        ElementReference editThisCookieTextRef;
        /// <summary>
        /// Starts empty and is set only when a cookie login fails; nothing shown here clears it
        /// again.
        /// </summary>
        string editthiscookieMsg = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", GetButtonClass("EditThisCookie"));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked("EditThisCookie")));
            builder.AddContent(5, "EditThisCookie");
            builder.CloseElement();
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", GetButtonClass("QRScan"));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked("QRScan")));
            builder.AddContent(9, (string)L["QRScan"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "width:100%");
            switch (currentTabName)
            {
                case "EditThisCookie":
                    builder.OpenElement(12, "div");
                    builder.OpenElement(13, "textarea");
                    builder.AddAttribute(14, "style", "width:90%");
                    builder.AddAttribute(15, "rows", "15");
                    builder.AddAttribute(16, "placeholder", (string)L["Paste editthiscookie string here"]);
                    builder.AddAttribute(17, "value", BindConverter.FormatValue(cookies));
                    builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { cookies = value; }, cookies));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddElementReferenceCapture(19, reference => { editThisCookieTextRef = reference; });
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(20, "p");
                    builder.AddContent(21, editthiscookieMsg);
                    builder.CloseElement();
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "class", "btn btn-primary");
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginEditThisCookie));
                    builder.AddContent(25, (string)L["Login"]);
                    builder.CloseElement();
                    break;
                case "QRScan":
                    builder.OpenComponent<QRCodeLogin>(26);
                    builder.AddAttribute(27, "APIManager", APIManager);
                    // Wraps this page's callback, so completion in the child goes straight to
                    // whoever hosts this page.
                    builder.AddAttribute(28, "OnLoginComplete", EventCallback.Factory.Create<bool>(this, OnLoginComplete));
                    builder.AddAttribute(29, "CloudName", "Cloud115");
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Runs after every render, not just the first. On the cookie tab, focus therefore returns
        /// to the textarea after each re-render, including those caused by typing and by switching
        /// back to the tab.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if(currentTabName == "EditThisCookie")
            {
                await editThisCookieTextRef.FocusAsync();
            }            
        }

        /// <summary>
        /// With currentTabName "QRScan", GetButtonClass("QRScan") returns "tablinks active" and
        /// GetButtonClass("EditThisCookie") returns "tablinks".
        /// </summary>
        private string GetButtonClass(string name)
        {
            if(name == currentTabName)
            {
                return "tablinks active";
            }
            return "tablinks";
        }

        private void ButtonClicked(string name)
        {
            currentTabName = name;
        }

        [Inject]
        private NavigationManager navman { get; set; }

        /// <summary>
        /// Sends the pasted text unchanged. Only a true result raises OnLoginComplete; false shows
        /// a localized error under the textarea on the next render.
        /// </summary>
        private async Task LoginEditThisCookie()
        {
            var success = await APIManager.Login115EditThisCookie(cookies);
            if(success)
            {
                await OnLoginComplete.InvokeAsync(true);
            }
            else
            {
                // The localizer returns a LocalizedString, which converts implicitly to its string
                // value here.
                editthiscookieMsg = L["Error login"];
            }
        }
    }
}
