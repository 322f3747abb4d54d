/*
 * Modal body that wraps a login flow in a Bootstrap card and closes the modal when the flow
 * finishes. It chooses between the Login and LoginOrRegister components by
 * CloudDriveSystem.IsLogin. It passes them the cloud-drive system, server data and mount data.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    public class LoginOrRegisterModal:ComponentBase
    {
        [CascadingParameter] public BlazoredModalInstance modal { get; set; }

        [Parameter] public CloudDriveSystemBase CloudDriveSystem { get; set; }
        [Parameter] public ServerDataBase ServerData { get; set; }
        [Parameter] public MountDataBase MountData { get; set; }
        [Parameter] public LocalFileManagerBase LocalFileManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "align-content:center");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.AddAttribute(4, "style", "align-content:center; vertical-align:middle");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");

            // Both children share one callback, and the string each reports becomes the modal's Ok
            // payload.
            var onComplete = EventCallback.Factory.Create<string>(this, OnLoRComplete);
            // Dereferences CloudDriveSystem, so that parameter must be set before rendering.
            if (CloudDriveSystem.IsLogin)
            {
                // Login takes its completion callback as OnLoginSuccess.
                builder.OpenComponent<Login>(7);
                builder.AddAttribute(8, "OnLoginSuccess", onComplete);
                builder.AddAttribute(9, "CloudDriveSystem", CloudDriveSystem);
                builder.AddAttribute(10, "ServerData", ServerData);
                builder.AddAttribute(11, "MountData", MountData);
                builder.CloseComponent();
            }
            else
            {
                // LoginOrRegister takes the same callback under the name LoginComplete.
                builder.OpenComponent<LoginOrRegister>(12);
                builder.AddAttribute(13, "LoginComplete", onComplete);
                builder.AddAttribute(14, "CloudDriveSystem", CloudDriveSystem);
                builder.AddAttribute(15, "ServerData", ServerData);
                builder.AddAttribute(16, "MountData", MountData);
                builder.CloseComponent();
            }

            // Closes card-body, card and the outer div, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// No cancel path exists here. Every completion closes the modal as Ok with the child's
        /// string.
        /// </summary>
        private async Task OnLoRComplete(string r)
        {
            await modal.CloseAsync(ModalResult.Ok(r));

        }
    }
}
