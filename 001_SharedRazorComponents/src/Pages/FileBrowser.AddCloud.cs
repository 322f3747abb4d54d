/*
 * Adds to FileBrowser's toolbar a drop-down with one button per entry of Clouds. A click opens
 * AddCloudModal for that cloud name with the browser's APIManager. Unless the dialog is cancelled,
 * the current folder is then listed again from its source, keeping the selection.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// FileBrowser's add-cloud action: a menu of the clouds, each opening AddCloudModal.
    /// </summary>
    public partial class FileBrowser
    {
        /// <summary>
        /// AddCloudModal's CloudName values, with the text shown for each.
        /// </summary>
        private static readonly (string CloudName, string Text)[] Clouds =
        {
            ("115", "115"), ("wocloud", "WoCloud"), ("Cloud189PC", "Cloud 189"), ("CloudAliyunDrive", "Aliyun Drive"), ("CloudWebDav", "WebDAV")
        };

        /// <summary>
        /// FileBrowser calls this inside a render region of its own, so the sequence numbers here
        /// can start again at 0 without clashing with the toolbar's.
        /// </summary>
        partial void RenderAddCloud(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DropDownItem>(0);
            builder.AddAttribute(1, "ButtonClass", "btn btn-sm btn-light");
            builder.AddAttribute(2, "ButtonName", L["Add Cloud"].Value);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                // Each iteration's lambda captures its own cloud, so every button opens the dialog
                // for the name it shows. Sequence numbers 4 to 7 repeat for each button inside the
                // fragment.
                foreach (var cloud in Clouds)
                {
                    content.OpenElement(4, "button");
                    content.AddAttribute(5, "class", "btn btn-sm btn-link d-block");
                    content.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddCloud(cloud.CloudName)));
                    content.AddContent(7, L[cloud.Text].Value);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        private async Task OnAddCloud(string cloudName)
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(AddCloudModal.APIManager), APIManager);
            parameters.Add(nameof(AddCloudModal.CloudName), cloudName);
            var result = await modal.Show<AddCloudModal>(L["Add Cloud"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
            if (!result.Cancelled)
                await RefreshSubFiles(true, true);
        }
    }
}
