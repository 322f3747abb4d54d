/*
 * Shows the signed-in user the file browser rooted at the engine's whole tree. AuthorizeView
 * renders the Authorized fragment only for an authenticated user, and with no NotAuthorized
 * fragment others see nothing here. On each render the browser gets new API and share managers,
 * plus the injected mount and local-file managers.
 */
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Zenbevan.CloudAPI;

namespace CloudDriveService.Pages
{
    /// <summary>
    /// The main page: once signed in, the file browser over the whole tree.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject] LocalFileManager localFileManager { get; set; }
        [Inject] MountData mountData { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                var root = CloudDriveManager.cloudAPIList.Root;
                content.OpenElement(2, "div");
                // Takes the window height less 60px, so the browser fills the rest of the screen.
                content.AddAttribute(3, "style", "height: calc(100vh - 60px)");
                content.OpenComponent<FileBrowser>(4);
                // The tree root is its own top item, and the third argument is null where
                // ShareView passes the share code.
                content.AddAttribute(5, "Root", new SelectableItem(root, root, null));
                content.AddAttribute(6, "APIManager", new CloudDriveCloudAPIManager());
                content.AddAttribute(7, "SharedInfoManager", new ShareInfoManager());
                content.AddAttribute(8, "MountDataManager", mountData);
                content.AddAttribute(9, "LocalFileManager", localFileManager);
                content.AddAttribute(10, "FilePath", (Func<SelectableItemBase, string>)(item => ((SelectableItem)item).GetFilePath()));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
