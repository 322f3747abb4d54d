/*
 * Renders a page that lists every share from the supplied share manager. Each share shows its URL
 * with delete and copy buttons, followed by its original paths, each with its own delete button.
 * Nothing is drawn until OnAfterRenderAsync loads the shares and the current URI on the first
 * render and asks for a second render. The delete handlers change data through ShareInfoManager
 * and then reload the whole share list. The copy button uses the element reference captured for
 * that share's URL span.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedRazorComponents.Data;

namespace SharedRazorComponents.Pages;
public partial class ShareManager : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Until the first-render load, shares is null and the page is empty; uri is assigned in
        // the same step as shares, so it is set whenever GetUrl runs here.
        if (shares != null)
        {
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "style", "min-width:50vw;max-width:100%;min-height:50vh;max-height:100%");
                __builder.OpenElement(2, "div");
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "row");
                foreach (var s in shares ?? new List<SharedInfo>())
                {
                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "style", "padding-left:20px;");
                    __builder.OpenElement(7, "span");
                    // Records the rendered URL span for this share, keyed by the SharedInfo
                    // instance, so OnCopyClicked can find it later.
                    __builder.AddElementReferenceCapture
                        (8, (__value) => {
                            shareRefs[s] = __value;
                        });
                    __builder.AddContent(9, GetUrl(s.Code));
                    __builder.CloseElement();
                    __builder.OpenElement(10, "span");
                    __builder.AddAttribute(11, "style", "margin-left:20px");
                    __builder.OpenElement(12, "button");
                    __builder.AddAttribute(13, "class", "btn far fa-trash-alt");
                    __builder.AddAttribute(14, "style", "color:red");
                    // Each foreach iteration gets its own s, so every delete button acts on the
                    // share it is drawn next to.
                    __builder.AddAttribute(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDeleteCode(s)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(16, "\r\n                    ");
                    __builder.OpenElement(17, "button");
                    __builder.AddAttribute(18, "class", "btn far fa-copy");
                    __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnCopyClicked(s)));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(20, "\r\n                    ");
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "style", "padding-left:40px;");
                    foreach (var p in s.OriginalPaths)
                    {
                        __builder.OpenElement(23, "div");
                        __builder.AddContent(24, p);
                        __builder.OpenElement(25, "span");
                        __builder.AddAttribute(26, "style", "margin-left: 20px");
                        __builder.OpenElement(27, "button");
                        __builder.AddAttribute(28, "class", "btn btn-sm far fa-trash-alt");
                        __builder.AddAttribute(29, "style", "color:red");
                        // Both s and p are captured per iteration, so each button removes exactly
                        // its own path from its own share.
                        __builder.AddAttribute(30, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnDeletePath(s, p)));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }

    [Parameter] public ShareInfoManagerBase ShareInfoManager { get; set; }

    /// <summary>
    /// Runs its body only on the first render: it loads the shares and the page URI, then requests
    /// another render so the list appears.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            shares = ShareInfoManager.GetAllShares();
            uri = new(navman.Uri);
            await InvokeAsync(() => StateHasChanged());
        }
    }

    private void OnDeleteCode(SharedInfo s)
    {
        ShareInfoManager.DeleteShare(s.Code);
        // Reloading after the delete lets the render that follows the click event drop the removed
        // share.
        shares = ShareInfoManager.GetAllShares();
    }

    private void OnDeletePath(SharedInfo s, string path)
    {
        // Removes the path from the in-memory SharedInfo before UpdateShare stores the changed
        // object.
        s.OriginalPaths.Remove(path);
        ShareInfoManager.UpdateShare(s);
        shares = ShareInfoManager.GetAllShares();
    }

    private async Task OnCopyClicked(SharedInfo s)
    {
        // A reference exists only once that share's span has been rendered; the check prevents a
        // KeyNotFoundException on the lookup.
        if(shareRefs.ContainsKey(s))
        {
            await browserService.CopyToClipboard(shareRefs[s]);
        }
    }

    /// <summary>
    /// Builds an absolute link from the current page's scheme, host and port, always writing the
    /// port, even 443. The code is escaped, so a code "a b" becomes "a%20b".
    /// </summary>
    private string GetUrl(string code) => $"{uri.Scheme}" + $"://{uri.Host}" + $":{uri.Port}/shareview?code={Uri.EscapeDataString(code)}";
    [Inject] BrowserService browserService { get; set; }
    [Inject]NavigationManager navman { get; set; }
    /// <summary>
    /// Filled by the capture callbacks during rendering.
    /// </summary>
    Dictionary<SharedInfo, ElementReference> shareRefs = new();

    Uri uri;
    IEnumerable<SharedInfo> shares;

}
