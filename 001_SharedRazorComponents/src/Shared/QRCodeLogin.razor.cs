/*
 * Shows a QR-code login for a cloud drive and serves as the callback target for the API manager.
 * After the first render, it starts the QR login method on APIManager that CloudName selects and
 * passes itself in. The manager then drives the screen: OpenQR shows an image URL, OpenContentInQR
 * draws a code from text into the captured element through BrowserService, ChangeState replaces
 * the status line, and CloseQR reports the outcome through OnLoginComplete.
 */
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    public class QRCodeLogin:ComponentBase
    {
        [Parameter]public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter]public EventCallback<bool> OnLoginComplete { get; set; }
        [Parameter]public string CloudName { get; set; }

        [Inject] IStringLocalizer<QRCodeLogin> L { get; set; }
        [Inject] BrowserService browserService { get; set; }

        /// <summary>
        /// Status text, looked up as a localizer key on each render.
        /// </summary>
        private string msg = "Scan QR Code";

        string qrurl ;
        /// <summary>
        /// Assigned during rendering, so it is only usable after the first render, which is where
        /// the login is started.
        /// </summary>
        ElementReference qrElement;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "align-content-center");

            // QR code container, also used to draw a QR code from content
            builder.OpenElement(6, "div");
            builder.AddElementReferenceCapture(7, element => qrElement = element);
            // The img appears only once a URL is set. Otherwise the div stays empty and serves as
            // the drawing target for OpenContentInQR.
            if (!string.IsNullOrEmpty(qrurl))
            {
                builder.OpenElement(8, "img");
                builder.AddAttribute(9, "src", qrurl);
                builder.AddAttribute(10, "style", "width:300px");
                builder.CloseElement();
            }
            builder.CloseElement();

            // status message
            builder.OpenElement(12, "div");
            builder.OpenElement(13, "b");
            builder.AddContent(14, L[msg].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // A CloudName with no case starts no login, and the screen keeps showing the
                // initial message.
                switch (CloudName)
                {
                    case "Cloud115":
                        APIManager.Login115QR(this, CancellationToken.None);
                        break;
                    case "Cloud189":
                        APIManager.Login189QR(this, CancellationToken.None);
                        break;
                    case "CloudAliyunDrive":
                        APIManager.LoginAliyunDriveQR(this, CancellationToken.None);
                        break;
                }

            }
        }

        public async Task OpenQR(string url)
        {
            qrurl = url;
            // InvokeAsync runs StateHasChanged on the renderer's context, so the API manager can
            // call this from another thread.
            await InvokeAsync(() => { this.StateHasChanged(); });
        }

        public async Task OpenContentInQR(string content)
        {
            // Needs qrElement to be captured, which holds only after the first render.
            await browserService.UpdateQRCode(qrElement, content);
        }

        public async Task CloseQR(bool success)
        {
            // Passes the outcome to the parent, for example AddCloudModal, which then closes or
            // cancels the modal.
            await OnLoginComplete.InvokeAsync(success);
        }

        public async Task ChangeState(string state)
        {
            this.msg = state;
            await InvokeAsync(() => { this.StateHasChanged(); });
        }

        public async Task OnQRScanFailed()
        {
            // Completes immediately with no effect.
            await Task.CompletedTask;
        }

    }
}
