using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// Aliyun Drive login: QR scan only, through QRCodeLogin, whose outcome is this component's.
    /// </summary>
    public class LoginCloudAliyunDrive : ComponentBase
    {
        [Parameter] public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter] public EventCallback<bool> OnLoginComplete { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<QRCodeLogin>(0);
            builder.AddAttribute(1, "APIManager", APIManager);
            builder.AddAttribute(2, "OnLoginComplete", EventCallback.Factory.Create<bool>(this, OnLoginComplete));
            // QRCodeLogin starts APIManager.LoginAliyunDriveQR for this name.
            builder.AddAttribute(3, "CloudName", "CloudAliyunDrive");
            builder.CloseComponent();
        }
    }
}
