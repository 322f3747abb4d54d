/*
 * Modal body that picks a cloud-specific login component by CloudName and passes it the shared
 * APIManager. The child's OnLoginComplete result decides how the modal ends. True closes it with
 * an Ok result carrying "LoginComplete", and false cancels it.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    public class AddCloudModal:ComponentBase
    {
        [CascadingParameter] public BlazoredModalInstance modal { get; set; }

        [Parameter] public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter] public string CloudName { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A CloudName with no case renders nothing. Sequence numbers are spaced three apart
            // because each RenderLogin call uses sequence, sequence+1 and sequence+2.
            switch (CloudName)
            {
                case "115":
                    RenderLogin<LoginCloud115>(builder, 0);
                    break;
                case "wocloud":
                    RenderLogin<LoginWocloud>(builder, 3);
                    break;
                case "Cloud189PC":
                    RenderLogin<LoginCloud189PC>(builder, 6);
                    break;
                case "CloudAliyunDrive":
                    RenderLogin<LoginCloudAliyunDrive>(builder, 9);
                    break;
                case "CloudWebDav":
                    RenderLogin<LoginWebDAV>(builder, 12);
                    break;
            }
        }

        private void RenderLogin<TLogin>(RenderTreeBuilder builder, int sequence) where TLogin : IComponent
        {
            // The attribute names must match parameters on TLogin: an EventCallback<bool> named
            // OnLoginComplete and an APIManager.
            builder.OpenComponent<TLogin>(sequence);
            builder.AddAttribute(sequence + 1, "OnLoginComplete", EventCallback.Factory.Create<bool>(this, OnCloudLoginComplete));
            builder.AddAttribute(sequence + 2, "APIManager", APIManager);
            builder.CloseComponent();
        }

        /// <summary>
        /// Relies on the cascaded BlazoredModalInstance, so this component has to be shown through
        /// the Blazored modal service.
        /// </summary>
        private async Task OnCloudLoginComplete(bool r)
        {
            if (r)
                await modal.CloseAsync(ModalResult.Ok("LoginComplete"));
            else
                await modal.CancelAsync();
        }
    }
}
