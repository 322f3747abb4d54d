/*
 * Resolves a share code into tree items and renders one card for each. OnParametersSetAsync runs
 * again whenever the query changes and rebuilds items from the share's stored paths. A path no
 * longer found in the tree is dropped, and an unknown or empty code leaves the list empty. For
 * each item, rendering picks either an embedded FileBrowser or Open and Download links that
 * StaticURL builds to the static file route.
 */
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Zenbevan.CloudAPI;

namespace CloudDriveService.Pages
{
    /// <summary>
    /// /shareview?code=...: what the share of that code holds, read-only and without login. A
    /// shared folder opens in the file browser rooted at it; a shared file is offered to open or
    /// download. A code that no share has shows nothing shared.
    /// </summary>
    [Route("/shareview")]
    public class ShareView : ComponentBase
    {
        [SupplyParameterFromQuery(Name = "code")] public string Code { get; set; }
        [Inject] NavigationManager navman { get; set; }
        [Inject] IStringLocalizer<ShareView> L { get; set; }

        private List<SelectableItem> items = new();

        protected override async Task OnParametersSetAsync()
        {
            // Starts from an empty list so that a new code never keeps the previous share's items.
            items = new();
            // FindByCode gives null for a null or empty code or for one no share has, and the ??
            // new() below then makes the loop run zero times.
            var share = new ShareInfoManager().FindByCode(Code);
            var root = CloudDriveManager.cloudAPIList.Root;
            foreach (var path in share?.OriginalPaths ?? new())
            {
                var item = await root.FindFileByPath(path);
                if (item != null)
                    items.Add(new SelectableItem(item, item, Code));
            }
        }

        private string StaticURL(SelectableItem item, bool preview)
        {
            var page = new Uri(navman.BaseUri);
            return $"{navman.BaseUri}static/{page.Scheme}/{page.Authority}/{preview}/{item.GetFilePath()}";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (items.Count == 0)
            {
                builder.OpenElement(0, "p");
                builder.AddAttribute(1, "style", "margin: 20px");
                builder.AddContent(2, L["Nothing is shared at this link."]);
                builder.CloseElement();
                return;
            }
            foreach (var item in items)
            {
                builder.OpenElement(3, "div");
                // Keying each card by its path lets Blazor match cards to items across renders,
                // even though every card reuses the same sequence numbers.
                builder.SetKey(item.GetFilePath());
                builder.AddAttribute(4, "class", "card");
                builder.AddAttribute(5, "style", "margin: 10px");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "card-header");
                builder.AddContent(8, item.item.DisplayName);
                builder.CloseElement();
                if (item.IsDirectory)
                {
                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "style", "height: 70vh");
                    // Only Root and FilePath are given, unlike on the main page, so this browser
                    // gets no account, share, mount or local-file managers.
                    builder.OpenComponent<FileBrowser>(11);
                    builder.AddAttribute(12, "Root", item);
                    builder.AddAttribute(13, "FilePath", (Func<SelectableItemBase, string>)(i => ((SelectableItem)i).GetFilePath()));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "card-body");
                    builder.OpenElement(16, "a");
                    builder.AddAttribute(17, "class", "btn btn-primary btn-sm");
                    builder.AddAttribute(18, "target", "_blank");
                    // Preview True makes the route send the file inline, so it opens in the new
                    // tab. The Download link passes False and gets the file as an attachment under
                    // its name.
                    builder.AddAttribute(19, "href", StaticURL(item, true));
                    builder.AddContent(20, L["Open"]);
                    builder.CloseElement();
                    builder.AddContent(21, " ");
                    builder.OpenElement(22, "a");
                    builder.AddAttribute(23, "class", "btn btn-info btn-sm");
                    builder.AddAttribute(24, "href", StaticURL(item, false));
                    builder.AddContent(25, L["Download"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
    }
}
