/*
 * Wraps the JavaScript interop used by the shared Razor components. Each method builds a function
 * name from Prefix and invokes it through the injected IJSRuntime, passing element references,
 * plain values or serializable data objects. The void calls only wait for the script to finish.
 * GetImageSize, PhotoSwipeGetCurrentItem and GetInnerText deserialize the script's return value
 * into RectDimensions, PhotoSwipeItem or a string. The gallery and image-size-from-URL calls also
 * hand the script a DotNetObjectReference plus method names, so the browser can call back into
 * .NET after the call returns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SharedRazorComponents.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedRazorComponents
{
    /// <summary>
    /// The browser side of the components: every call goes to a function of
    /// wwwroot/js/browserService.js, which the host page loads.
    /// </summary>
    public class BrowserService
    {
        /// <summary>
        /// IJSRuntime resolves a dotted identifier starting from the browser's global scope, so
        /// every call names a member of one global browserService object.
        /// </summary>
        private const string Prefix = "browserService.";
        private readonly IJSRuntime js;

        public BrowserService(IJSRuntime js)
        {
            this.js = js;
        }

        public async Task CopyToClipboard(ElementReference element) => await js.InvokeVoidAsync(Prefix + "copyToClipboard", element);

        /// <summary>
        /// Longitude comes before latitude in the argument list; callers must keep that order.
        /// </summary>
        public async Task ShowOnBaiduMap(string elementId, double longitude, double latitude) => await js.InvokeVoidAsync(Prefix + "showOnMap", elementId, longitude, latitude);

        public async Task PhotoSwipePrevItem() => await js.InvokeVoidAsync(Prefix + "photoSwipePrev");

        public async Task PhotoSwipeNextItem() => await js.InvokeVoidAsync(Prefix + "photoSwipeNext");

        /// <summary>
        /// Opens the gallery over the items; the three method names are the [JSInvokable] methods of
        /// dotnetReference that the gallery calls while it runs.
        /// </summary>
        public async Task PhotoSwipeCreateGallery<T>(DotNetObjectReference<T> dotnetReference, ElementReference pswpElement, List<PhotoSwipeItem> items, PhotoSwipeOptions options,
            string gettingDataMethod, string afterChangeMethod, string doubleTapZoomMethod) where T : class
            => await js.InvokeVoidAsync(Prefix + "photoSwipeCreateGallery", dotnetReference, pswpElement, items, options, gettingDataMethod, afterChangeMethod, doubleTapZoomMethod);

        /// <summary>
        /// The script's returned object is deserialized into RectDimensions, so a property it
        /// leaves out stays at 0.
        /// </summary>
        public async Task<RectDimensions> GetImageSize(ElementReference image) => await js.InvokeAsync<RectDimensions>(Prefix + "getImageSize", image);

        /// <summary>
        /// Loads the image at url and calls callbackMethod(url, width, height) on dotnetReference.
        /// </summary>
        public async Task GetImageSizeFromUrlAsyncCallBack<T>(DotNetObjectReference<T> dotnetReference, string url, string callbackMethod) where T : class
            => await js.InvokeVoidAsync(Prefix + "getImageSizeFromUrl", dotnetReference, url, callbackMethod);

        /// <summary>
        /// Pairs with PhotoSwipeSetCurrentItem below. The item read here can be changed and sent
        /// back to the gallery.
        /// </summary>
        public async Task<PhotoSwipeItem> PhotoSwipeGetCurrentItem() => await js.InvokeAsync<PhotoSwipeItem>(Prefix + "photoSwipeGetCurrentItem");

        public async Task PhotoSwipeSetCurrentItem(PhotoSwipeItem item) => await js.InvokeVoidAsync(Prefix + "photoSwipeSetCurrentItem", item);

        public async Task SetFocusAndSelectAll(ElementReference element) => await js.InvokeVoidAsync(Prefix + "setFocusAndSelectAll", element);

        public async Task<string> GetInnerText(ElementReference element) => await js.InvokeAsync<string>(Prefix + "getInnerText", element);

        public async Task SetInnerText(ElementReference element, string text) => await js.InvokeVoidAsync(Prefix + "setInnerText", element, text);

        public async Task UnFocus(ElementReference element) => await js.InvokeVoidAsync(Prefix + "unFocus", element);

        /// <summary>
        /// Only the content string crosses to the script; the code is drawn into the element on the
        /// browser side.
        /// </summary>
        public async Task UpdateQRCode(ElementReference element, string content) => await js.InvokeVoidAsync(Prefix + "updateQRCode", element, content);
    }
}
