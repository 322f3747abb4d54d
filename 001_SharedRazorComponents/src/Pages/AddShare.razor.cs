/*
 * Renders a page for creating share links for the selected items and for copying existing links to
 * the clipboard. No markup appears until the first render has recorded the page URI and loaded the
 * shares from SharedInfoManager; each share then gets a selection checkbox, its link text and a
 * copy button. Adding a code merges the item paths into the share with that code, or creates a new
 * share, and then rebuilds the list from the manager. Captured element references let the copy
 * button pass a span to BrowserService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    public partial class AddShare : ComponentBase
    {
        [Parameter]
        public ShareInfoManagerBase SharedInfoManager { get; set; }

        [Parameter]
        public List<SelectableItemBase> Items { get; set; }


        /// <summary>
        /// Stays null until the first UpdateShares call, and BuildRenderTree renders nothing while
        /// it is null.
        /// </summary>
        List<SelectableSharedInfo> shares;
        /// <summary>
        /// Element references captured during rendering, keyed by the wrapper object shown in each
        /// row.
        /// </summary>
        Dictionary<SelectableSharedInfo, ElementReference> checkboxRefs = new Dictionary<SelectableSharedInfo, ElementReference>();
        Dictionary<SelectableSharedInfo, ElementReference> shareRefs = new Dictionary<SelectableSharedInfo, ElementReference>();
        [Inject]
        IStringLocalizer<AddShare> L { get; set; }

        [Inject]
        BrowserService browserService { get; set; }

        [Inject]
        NavigationManager navman { get; set; }

        /// <summary>
        /// The sequence numbers are fixed per source position, so every loop iteration reuses 2–15
        /// and the renderer diffs rows by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The early return keeps GetUrl from running before OnAfterRenderAsync has set uri.
            if (shares == null)
                return;

            builder.OpenElement(0, "p");
            builder.AddContent(1, L["Add share link for {0} items", Items.Count]);
            builder.CloseElement();

            foreach (SelectableSharedInfo s in shares)
            {
                builder.OpenElement(2, "div");

                builder.OpenElement(3, "input");
                builder.AddAttribute(4, "type", "checkbox");
                builder.AddAttribute(5, "checked", BindConverter.FormatValue(s.IsSelected));
                // The binder writes the new checkbox state into IsSelected, and
                // SetUpdatesAttributeName tells the diff that this event changes "checked".
                builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => s.IsSelected = value, s.IsSelected));
                builder.SetUpdatesAttributeName("checked");
                // Stores the checkbox element under its share, replacing the entry on each render.
                builder.AddElementReferenceCapture(7, reference => checkboxRefs[s] = reference);
                builder.CloseElement();
                builder.AddMarkupContent(8, "\r\n            ");

                builder.OpenElement(9, "span");
                builder.AddElementReferenceCapture(10, reference => shareRefs[s] = reference);
                builder.AddContent(11, GetUrl(s.ShareInfo.Code));
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n            ");

                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "btn btn-sm  far fa-copy");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCopyClicked(s)));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(16, "div");

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-sm oi oi-plus");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddCode()));
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n        ");

            builder.OpenElement(21, "span");
            // An empty code gives the URL prefix ending in "code=", shown next to the name box for
            // a new code.
            builder.AddContent(22, GetUrl(""));
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n        ");

            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "placeholder", "Name");
            builder.AddAttribute(26, "style", "width:150px;height:24px; font-size:16px; float:right; margin-right:10px; ");
            builder.AddAttribute(27, "value", BindConverter.FormatValue(newcode));
            builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => newcode = value, newcode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The URI is read only once, on the first render, and GetUrl builds every link
                // from it.
                uri = new Uri(navman.Uri);
                
            }
            // Requires Items to hold at least one item, whose Name becomes the default new code.
            if (shares == null)
            {
                newcode = Items[0].Name;
                await UpdateShares();
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }

        }


        /// <summary>
        /// Forwards the change to the manager and then schedules a re-render on the renderer's
        /// context.
        /// </summary>
        public Task UpdateShare(SharedInfo info)
        {
            SharedInfoManager.UpdateShare(info);
            return InvokeAsync(StateHasChanged);
        }


        async Task OnAddCode()
        {
            List<string> paths = new List<string>();
            foreach (SelectableItemBase item in Items)
            {
                paths.Add(item.FullPathName);
            }

            // A matching code means the share already exists, so the item paths are merged into
            // it; otherwise a share holding exactly these paths is created.
            SharedInfo sharedInfo = SharedInfoManager.FindByCode(newcode);
            if (sharedInfo == null)
            {
                sharedInfo = new SharedInfo() { Code = newcode, OriginalPaths = paths };
            }
            else
            {
                if (sharedInfo.OriginalPaths == null) sharedInfo.OriginalPaths = new();

                // Adds only paths not already present, so existing paths [a] plus items [a, b]
                // give [a, b].
                foreach (string path in paths)
                {
                    if (!sharedInfo.OriginalPaths.Contains(path))
                    {
                        sharedInfo.OriginalPaths.Add(path);
                    }
                }

            }

            SharedInfoManager.AddShare(sharedInfo);
            // Rebuilds the wrappers from the manager so the list shows the share as the manager
            // now holds it.
            await UpdateShares();
        }

        async Task UpdateShares()
        {
            List<SharedInfo> allInfo = SharedInfoManager.GetAllShares();
            // Each call builds new wrapper objects, so the reference dictionaries get new keys on
            // the next render.
            shares = new();
            foreach (SharedInfo sharedInfo in allInfo)
            {
                shares.Add(new SelectableSharedInfo(this, sharedInfo, Items));
            }
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        async Task OnCopyClicked(SelectableSharedInfo s)
        {
            // A reference exists only after the row's span has rendered, and clicks that come
            // earlier do nothing.
            if (shareRefs.ContainsKey(s))
            {
                await browserService.CopyToClipboard(shareRefs[s]);
            }
        }

        Uri uri;
        string newcode = "";
        string GetUrl(string code)
        {
           
            return $"{uri.Scheme}://{uri.Host}:{uri.Port}/shareview?code={Uri.EscapeDataString(code)}";
        }
    }
}
