/*
 * Drives a PhotoSwipe gallery for the enclosing FileBrowser's playable files through JS interop.
 * On first render it filters the cascaded browser's ordered files to playable ones. It builds
 * gallery items from them: HTML overlays for video and audio, image entries otherwise. It passes
 * these items with a starting index to the browser service. JS then calls back by name:
 * OnAfterChange tracks the shown slide, OnGetDoubleTapZoom and the original-size click swap in the
 * full file, and OnPhotoSwipeDestroyed returns the current item to FileBrowser. Image sizes are
 * fetched asynchronously by pairing a JS request with a semaphore stored per URL in
 * getImageSizeEvents.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedRazorComponents.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    public partial class PhotoSwipe : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Cascaded from the surrounding FileBrowser, whose orderedSubFiles, currentPlayingIndex
        /// and URL helpers feed every gallery item.
        /// </summary>
        [CascadingParameter] private FileBrowser? FileBrowser { get; set; }

        ElementReference pswpElement;
        /// <summary>
        /// Gallery descriptors sent to JS; stays null until StartPhotoSwipe finds files to show.
        /// </summary>
        List<PhotoSwipeItem>? items = null;
        PhotoSwipeOptions options;
        /// <summary>
        /// Created on first render and passed to the JS calls that must invoke the JSInvokable
        /// methods below; disposed in DisposeAsync.
        /// </summary>
        DotNetObjectReference<PhotoSwipe>? dotnetReference;
        /// <summary>
        /// Item selected in FileBrowser when the gallery opened; used only to find the starting
        /// slide.
        /// </summary>
        private SelectableItemBase? initPlayItem
        {
            get;
            set;
        } = null!;

        /// <summary>
        /// Playable subset of orderedSubFiles in the same order, so its indices match the gallery's
        /// slide indices.
        /// </summary>
        List<SelectableItemBase> playableItems;

        /// <summary>
        /// Resolves currentIndex against playableItems and yields null for a negative index, such
        /// as the -1 IndexOf returns when the opening file is not playable.
        /// </summary>
        SelectableItemBase? currentItem
        {
            get
            {
                if (currentIndex >= 0 && playableItems != null && playableItems.Count > 0)
                {
                    return playableItems[currentIndex];
                }
                else
                {
                    return null;
                }
            }
        }
        PhotoSwipeItem? currentPWItem = null;
        private int currentIndex;
        bool showFileProperties;
        private FileProperties? filePropertiesRef;

        /// <summary>
        /// Releases the interop reference and the semaphores of any size requests still pending.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            dotnetReference?.Dispose();
            foreach (var evt in getImageSizeEvents)
            {
                evt.Value.evt.Dispose();
            }
            await Task.CompletedTask;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Necessary for JSInterop calls from JS to .NET
                dotnetReference = DotNetObjectReference.Create(this);

                // This method is to create and cache Photoswipe html code via JS call
                await StartPhotoSwipe();
            }
        }

        /// <summary>
        /// Wheel up goes back and wheel down goes forward; the index checks stop at the ends, e.g.
        /// with 5 items a downward wheel at index 4 does nothing.
        /// </summary>
        private async Task OnMouseWheel(WheelEventArgs args)
        {
            if (args.DeltaY < 0 && currentIndex > 0)
            {
                await browserService.PhotoSwipePrevItem();
            }
            else if (args.DeltaY > 0 && currentIndex < playableItems.Count - 1)
            {
                await browserService.PhotoSwipeNextItem();
            }
        }

        bool loading = false;
        /// <summary>
        /// loading is set and rendered before the full-size switch so the page can show progress
        /// while the image is measured.
        /// </summary>
        private async Task OnOriginalClicked()
        {
            loading = true;
            await InvokeAsync(() => StateHasChanged());
            await SwitchCurrentToFullSize();
            loading = false;
        }
        /// <summary>
        /// Start Photoswipe preview with current file set in FileBrowser component
        /// </summary>
        /// <returns></returns>
        public async Task StartPhotoSwipe()
        {
            // This is to prepare info for Photoswipe
            if (FileBrowser.orderedSubFiles != null && FileBrowser.orderedSubFiles.Count > 0 && FileBrowser.orderedSubFiles.Count > FileBrowser.currentPlayingIndex)
            {
                // The starting index is looked up in the filtered list, so if the selected file is
                // not playable currentIndex becomes -1.
                playableItems = FileBrowser.orderedSubFiles.Where(x => x.IsPlayable).ToList();
                initPlayItem = FileBrowser.orderedSubFiles[FileBrowser.currentPlayingIndex];
                currentIndex = playableItems.IndexOf(initPlayItem);
            }
            else
            {
                // With no files, or with currentPlayingIndex not below the file count (e.g. index
                // 3 of 3 files), no gallery is created.
                return;
            }

            items = new();
            for (int i = 0; i < playableItems.Count; i++)
            {
                if (playableItems[i].IsVideo)
                {
                    // Media becomes an HTML slide; the preview URL is HTML-encoded because it is
                    // embedded inside an attribute of the markup.
                    items.Add(new() { html = $@"<div class=""overlay-content"" style=""height: calc(100% - 44px)"">
                    <video style=""object-position: center; align-content: center;text-align: center; height: 100%; width:auto; max-width: 100%"" controls>
                        <source src=""{WebUtility.HtmlEncode(FileBrowser.PreviewFileURL(playableItems[i]))}"">
                    </video>
                </div>", title = playableItems[i].Name });
                } else if (playableItems[i].IsAudio)
                {
                    items.Add(new() { html = $@"<div class=""overlay-content"" style=""height: calc(100% - 44px)"">
                    <audio controls>
                        <source src=""{WebUtility.HtmlEncode(FileBrowser.PreviewFileURL(playableItems[i]))}"">
                    </audio>
                </div>", title = playableItems[i].Name });
                }
                else
                {
                    // Only image slides go through GetPhotoSwipeItem, so only they can set
                    // currentPWItem.
                    var photoSwipeItem = GetPhotoSwipeItem(playableItems[i]);
                    items.Add(photoSwipeItem);
                    if (i == currentIndex)
                    {
                        currentPWItem = photoSwipeItem; ;
                    }
                }
            }

            // index tells PhotoSwipe which slide to open first.
            options = new PhotoSwipeOptions() { index = currentIndex };
            await InitPhotoSwipe();
        }

        public async Task StopPhotoSwipe()
        {
            await Task.CompletedTask;
        }

        private async Task InitPhotoSwipe()
        {
            if (items == null || items.Count == 0)
            {
                return;
            }
            // The three strings name JSInvokable methods JS calls back on dotnetReference;
            // renaming those methods requires changing these arguments.
            await browserService.PhotoSwipeCreateGallery(dotnetReference, pswpElement, items, options, "OnGettingData", "OnAfterChange", "OnGetDoubleTapZoom");
        }

        [Inject]
        private BrowserService? browserService { get; set; }

        /// <summary>
        /// Pending size requests keyed by image URL, each holding the semaphore a waiting task
        /// blocks on and the width and height that OnImageDimensions fills in.
        /// </summary>
        private Dictionary<string, ImageSizeCallbackData> getImageSizeEvents = new();
        async Task LoadImagePreviewSize(SelectableItemBase item)
        {
            // A negative width marks an unmeasured preview; a rendered thumbnail element is
            // measured directly when one exists, otherwise the preview URL is loaded.
            if (item.PreviewDimension.Width < 0)
            {
                RectDimensions size;
                if (FileBrowser.ThumbnailRefs.ContainsKey(item))
                {
                    size = await browserService.GetImageSize(FileBrowser.ThumbnailRefs[item]) ;
                } else
                {
                    size = await GetImageDimensions(FileBrowser.PreviewURL(item));
                }
                item.PreviewDimension.Width = size.Width;
                item.PreviewDimension.Height = size.Height;
            }
        }
        async Task LoadImageFullSize(SelectableItemBase item)
        {
            // retry counts down from 3 and the post-decrement test passes for 3, 2, 1 and 0, so up
            // to four measurements run while the full width stays negative.
            int retry = 3;
            while (item.FullDimension.Width < 0 && retry-- >=  0)            
            {
                var size = await GetImageDimensions(FileBrowser.PreviewFileURL(item));
                item.FullDimension.Width = size.Width;
                item.FullDimension.Height = size.Height;
            }
        }

        PhotoSwipeItem GetPhotoSwipeItem(SelectableItemBase item)
        {
            // With no known full width the slide shows the preview for both src and msrc and lets
            // autoSize size it; otherwise src is the full file with fixed w and h.
            if (item.FullDimension.Width <= 0)
            {
                return new PhotoSwipeItem()
                {
                    msrc = FileBrowser.PreviewURL(item),
                    src = FileBrowser.PreviewURL(item),
                    autoSize = true,
                    w = 0,
                    h = 0,
                    title = item.Name,
                }; 
            } else
            {
                return new PhotoSwipeItem()
                {
                    msrc = FileBrowser.PreviewURL(item),
                    src = FileBrowser.PreviewFileURL(item),
                    w = item.FullDimension.Width,
                    h = item.FullDimension.Height,
                    autoSize = false,
                    title = item.Name
                };
            }
        }

        private async Task<RectDimensions> GetImageDimensions(string url)
        {
            int w = -1;
            int retry = 3;
            // Ends by returning the first callback result, or after four attempts falls through to
            // a -1 by -1 result.
            while (w <= 0 && retry-- >= 0) {
                await browserService.GetImageSizeFromUrlAsyncCallBack(dotnetReference, url, "OnImageDimensions");
                var evt = new SemaphoreSlim(0, 1);
                getImageSizeEvents[url] = new ImageSizeCallbackData()
                {
                    evt = evt,
                    width = -1,
                    height = -1
                };
                // A wait that times out tries again.
                if (await evt.WaitAsync(15000) && getImageSizeEvents.ContainsKey(url))
                {
                    // The entry is removed after reading so a later request for the same URL
                    // starts with a fresh semaphore.
                    var data = getImageSizeEvents[url];
                    getImageSizeEvents.Remove(url);
                    return new RectDimensions()
                    {
                        Width = data.width,
                        Height = data.height,
                    };
                }
            }
            // -1 dimensions mean no size arrived; callers store them, so the item still counts as
            // unmeasured.
            return new RectDimensions
            {
                Width = -1,
                Height = -1
            };
        }


        [JSInvokable("OnImageDimensions")]
        public async Task OnImageDimensions(string url, int w, int h)
        {
            // Callbacks for URLs with no pending entry are ignored; releasing the semaphore wakes
            // GetImageDimensions, which then reads the width and height stored here.
            if (getImageSizeEvents.ContainsKey(url))
            {
                getImageSizeEvents[url].width = w;
                getImageSizeEvents[url].height = h;
                getImageSizeEvents[url].evt.Release();
                getImageSizeEvents[url].evt.Dispose();
            }
        }

        private async Task SwitchCurrentToFullSize()
        {
            // The shown slide is matched to a file by title, which holds the file's Name, so with
            // duplicate names the first file wins.
            var curItem = await browserService.PhotoSwipeGetCurrentItem();
            var si = playableItems.FirstOrDefault(x => x.Name == curItem.title);
            if (si != null)
            {
                await LoadImageFullSize(si);
                // msrc keeps the current thumbnail as placeholder while src switches to the full
                // file with its measured size.
                var newItem = new PhotoSwipeItem() {
                    title = curItem.title,
                    src = FileBrowser.PreviewFileURL(si),
                    msrc = curItem.msrc,
                    w = si.FullDimension.Width,
                    h = si.FullDimension.Height
                };
                await browserService.PhotoSwipeSetCurrentItem(newItem);
            }
        }

        [JSInvokable("OnPhotoSwipeClosed")]
        public async Task OnPhotoSwipeClosed()
        {
            await Task.CompletedTask;
        }

        [JSInvokable("OnGettingData")]
        public Task<PhotoSwipeItem?> OnGettingData(int index, PhotoSwipeItem item)
        {
            // Returns each item unchanged, so slides appear exactly as StartPhotoSwipe built them.
            return Task.FromResult<PhotoSwipeItem?>(item);
        }

        [JSInvokable("OnAfterChange")]
        public async Task OnAfterChange(int index, PhotoSwipeItem citem, int numOfItems)
        {
            // Keeps .NET state in line with the slide JS shows; the properties panel is only
            // refreshed while open, and rendering is dispatched through InvokeAsync because the
            // call comes from JS.
            currentIndex = index;
            currentPWItem = citem;
            if (showFileProperties)
            {
                filePropertiesRef?.SetCurrentItem(currentItem);
            }
            await InvokeAsync(() => StateHasChanged());
        }
        /// <summary>
        /// This should switch the current displayed item from the initial thumbnail to 
        /// full size
        /// </summary>
        /// <param name="isMouseClick"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        [JSInvokable("OnGetDoubleTapZoom")]
        public async Task OnGetDoubleTapZoom(bool isMouseClick, PhotoSwipeItem item)
        {
            await SwitchCurrentToFullSize();
        }

        [JSInvokable("OnPhotoSwipeDestroyed")]
        public async Task OnPhotoSwipeDestroyed()
        {
            // Passes the last shown item back so FileBrowser can leave preview mode positioned on
            // it.
            await FileBrowser.QuitPreview(currentItem);
        }
    }
}
