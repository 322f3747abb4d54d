// The browser side of SharedRazorComponents.BrowserService: one function per method there.
// Needs, loaded before it: lib/photoswipe/photoswipe.min.js, lib/photoswipe/photoswipe-ui-default.min.js
// and lib/qrcode-generator/qrcode.js.
(function () {
    var gallery = null;

    // A gallery item without PhotoSwipe's own fields (they refer to DOM nodes), for .NET.
    function plainItem(item) {
        return item ? { html: item.html, src: item.src, msrc: item.msrc, w: item.w || 0, h: item.h || 0, title: item.title, autoSize: !!item.autoSize } : null;
    }

    // Items that came without their size get it from the loaded picture.
    function loadSize(item) {
        if (!item.autoSize || item.html || (item.w > 0 && item.h > 0) || item.sizeLoading) return;
        item.sizeLoading = true;
        var img = new Image();
        img.onload = function () {
            item.w = img.naturalWidth;
            item.h = img.naturalHeight;
            if (gallery) {
                gallery.invalidateCurrItems();
                gallery.updateSize(true);
            }
        };
        img.src = item.src;
    }

    window.browserService = {
        copyToClipboard: function (element) {
            var text = element.value !== undefined ? element.value : element.innerText;
            if (navigator.clipboard && window.isSecureContext) return navigator.clipboard.writeText(text);
            var range = document.createRange();
            range.selectNodeContents(element);
            var selection = window.getSelection();
            selection.removeAllRanges();
            selection.addRange(range);
            document.execCommand('copy');
            selection.removeAllRanges();
        },

        // No map service is reachable: the position is written into the element as text.
        showOnMap: function (elementId, longitude, latitude) {
            var element = document.getElementById(elementId);
            if (element) element.textContent = latitude.toFixed(6) + ', ' + longitude.toFixed(6);
        },

        photoSwipePrev: function () {
            if (gallery) gallery.prev();
        },

        photoSwipeNext: function () {
            if (gallery) gallery.next();
        },

        // Opens the gallery; the three method names are called on dotnet while it runs, and
        // OnPhotoSwipeClosed / OnPhotoSwipeDestroyed when it closes.
        photoSwipeCreateGallery: function (dotnet, pswpElement, items, options, gettingDataMethod, afterChangeMethod, doubleTapZoomMethod) {
            options.history = false;
            options.getDoubleTapZoom = function (isMouseClick, item) {
                dotnet.invokeMethodAsync(doubleTapZoomMethod, isMouseClick, plainItem(item));
                return isMouseClick ? 1 : (item.initialZoomLevel < 0.7 ? 1 : 1.33);
            };
            var g = new PhotoSwipe(pswpElement, PhotoSwipeUI_Default, items, options);
            gallery = g;
            g.listen('gettingData', function (index, item) {
                loadSize(item);
                dotnet.invokeMethodAsync(gettingDataMethod, index, plainItem(item));
            });
            g.listen('afterChange', function () {
                dotnet.invokeMethodAsync(afterChangeMethod, g.getCurrentIndex(), plainItem(g.currItem), g.items.length);
            });
            g.listen('close', function () {
                dotnet.invokeMethodAsync('OnPhotoSwipeClosed');
            });
            g.listen('destroy', function () {
                if (gallery === g) gallery = null;
                dotnet.invokeMethodAsync('OnPhotoSwipeDestroyed');
            });
            g.init();
        },

        getImageSize: function (image) {
            return { width: image.naturalWidth, height: image.naturalHeight };
        },

        // Loads the picture at url and calls callbackMethod(url, width, height) on dotnet; -1 for
        // both when it can't be loaded.
        getImageSizeFromUrl: function (dotnet, url, callbackMethod) {
            var img = new Image();
            img.onload = function () { dotnet.invokeMethodAsync(callbackMethod, url, img.naturalWidth, img.naturalHeight); };
            img.onerror = function () { dotnet.invokeMethodAsync(callbackMethod, url, -1, -1); };
            img.src = url;
        },

        photoSwipeGetCurrentItem: function () {
            return gallery ? plainItem(gallery.currItem) : null;
        },

        photoSwipeSetCurrentItem: function (item) {
            if (!gallery) return;
            gallery.items[gallery.getCurrentIndex()] = item;
            gallery.invalidateCurrItems();
            gallery.updateSize(true);
            gallery.ui.update();
        },

        setFocusAndSelectAll: function (element) {
            element.focus();
            var range = document.createRange();
            range.selectNodeContents(element);
            var selection = window.getSelection();
            selection.removeAllRanges();
            selection.addRange(range);
        },

        getInnerText: function (element) {
            return element.innerText;
        },

        setInnerText: function (element, text) {
            element.innerText = text;
        },

        unFocus: function (element) {
            element.blur();
        },

        updateQRCode: function (element, content) {
            if (!content) {
                element.innerHTML = '';
                return;
            }
            qrcode.stringToBytes = qrcode.stringToBytesFuncs['UTF-8'];
            var qr = qrcode(0, 'M');
            qr.addData(content);
            qr.make();
            element.innerHTML = qr.createSvgTag(4, 8);
        }
    };
})();
