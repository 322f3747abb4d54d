/*
 * Draws the file browser's thumbnail view by building the render tree by hand. It makes one flex
 * row with the folder tiles first, then a full-width spacer, then the file tiles. Everything it
 * shows comes from the cascaded FileBrowser: the listing, styles, image URLs and element-reference
 * dictionaries. Every drag, rename and click event is sent back to that FileBrowser, so this
 * component holds no state of its own. Element references captured while rendering go into the
 * FileBrowser's dictionaries, keyed by item, and the rename handlers later read them back from
 * there.
 */
using Blazored.LocalStorage;
using BlazorPagination;
using Blazored.FluentValidation;
using System;
using System.Linq;
using SharedRazorComponents.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SharedRazorComponents.Pages
{
    public class ThumbViewFileBrowser : ComponentBase
    {
        /// <summary>
        /// Rendering uses this object without a null check, so the component only works inside a
        /// cascade that supplies a FileBrowser.
        /// </summary>
        [CascadingParameter]
        FileBrowser FileBrowser { get; set; }
        [Inject]
        BrowserService browserService { get; set; }
        /// <summary>
        /// Half the thumbnail height as a CSS pixel length; for example, a ThumbHeight of 200 gives
        /// "100px". Preview images use it as their min-width, so very narrow images still get a
        /// visible tile.
        /// </summary>
        private string MinImageWidth { get => $"{FileBrowser.ThumbHeight / 2}px"; }
        /// <summary>
        /// Builds the hover tooltip, with one line per fact separated by newlines. Folders show
        /// their name and write time; files also show the size in the middle, formatted by
        /// FormatterTools.ToHString with the unit "B".
        /// </summary>
        private string GetTitle(SelectableItemBase item)
        {
            if (item.IsDirectory)
                return $"{item.Name}\n{item.WriteTime}";
            else
                return $"{item.Name}\n{FormatterTools.ToHString(item.Size, "B")}\n{item.WriteTime}";
        }

        /// <summary>
        /// Sequence numbers are fixed per call site, not per item, so within each loop every tile
        /// reuses the same numbers. The diff can then match each tile's frames to the previous
        /// render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "width: calc(100% - 10px); margin-left:10px; margin-right:10px; box-sizing:border-box; display:flex;");

            // Folders are listed first and are the only tiles that accept drops, through ondrop,
            // ondragenter and ondragleave; file tiles below only start drags.
            foreach (var folder in FileBrowser.orderedSubFiles.Where(x => x.IsDirectory))
            {
                // The event lambdas below capture this variable, so each tile's handlers act on
                // its own entry in the listing.
                var item = folder;
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "id", item.ID);
                builder.AddAttribute(5, "class", "thumbnail");
                builder.AddAttribute(6, "title", GetTitle(item));
                builder.AddAttribute(7, "ondragover", FileBrowser.DragOver(item));
                builder.AddAttribute(8, "draggable", "true");
                builder.AddAttribute(9, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, args => FileBrowser.HandleDrop(args, item)));
                builder.AddAttribute(10, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, args => FileBrowser.OnDragEnter(args, item)));
                builder.AddAttribute(11, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, args => FileBrowser.OnDragLeave(args, item)));
                builder.AddAttribute(12, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, args => FileBrowser.HandleDragStart(args, item)));
                builder.AddAttribute(13, "style", "width:150px;height:50px;position:relative;text-align:left; border: thin; margin-left: 10px; margin-top: 5px; ");
                // A plain click here either changes the selection or opens the item; OnTileClicked
                // decides which.
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnTileClicked(args, item)));

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", FileBrowser.GetThumbFolderStyle(item));
                // Cloud roots get an image from ThumbnailURL; every other folder shows the same
                // folder icon markup.
                if (item.IsCloudRoot)
                {
                    builder.OpenElement(16, "span");
                    builder.AddAttribute(17, "style", "width:auto; text-align:center; height:100%; display:block; margin-left:5px; margin-right:0px;");
                    builder.OpenElement(18, "img");
                    builder.AddAttribute(19, "style", "object-fit: contain; object-position: center; align-content: center; display: block; width: auto; height: 65%; padding:0px; margin-top: 5px");
                    builder.AddAttribute(20, "src", FileBrowser.ThumbnailURL(item));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(21, "<div style=\"display:flex;justify-content:center;align-items:center; font-weight:100;color:#4285F4\"><i class=\"far fa-lg fa-folder\"></i></div>");
                }

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "filename-thumbmode");
                builder.AddAttribute(24, "style", FileBrowser.GetThumbFolderItemStyle(item));
                // In edit mode the name becomes a contenteditable div. Keyup and click propagation
                // are stopped so that typing or clicking inside the name does not reach the tile's
                // onclick, which would change the selection or open the item.
                if (item.EditMode)
                {
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "contenteditable", "true");
                    // FileNameRefs[item] is read when the event fires, not while rendering, so it
                    // picks up the reference captured by AddElementReferenceCapture after this
                    // render.
                    builder.AddAttribute(27, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => FileBrowser.OnRenameKeyUp(args, item, FileBrowser.FileNameRefs[item])));
                    builder.AddEventStopPropagationAttribute(28, "onkeyup", true);
                    builder.AddAttribute(29, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, args => FileBrowser.OnRenameBlur(args, item, FileBrowser.FileNameRefs[item])));
                    builder.AddEventStopPropagationAttribute(30, "onclick", true);
                    builder.AddAttribute(31, "style", "margin:0px; width:100%; height:100%;");
                    builder.AddElementReferenceCapture(32, reference => FileBrowser.FileNameRefs[item] = reference);
                    builder.AddContent(33, item.Name);
                    builder.CloseElement();
                }
                else
                {
                    // In normal mode the reference is still captured, so FileNameRefs already
                    // holds this item's entry before edit mode is turned on. user-select:none
                    // stops clicks from highlighting the name text.
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "style", "margin:0px;user-select:none");
                    builder.AddElementReferenceCapture(36, reference => FileBrowser.FileNameRefs[item] = reference);
                    builder.AddContent(37, item.Name);
                    builder.CloseElement();
                }
                // These three closes end, in order, the name strip, the icon container and the
                // tile.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The spacer is added only when at least one folder exists. Its width of 100% fills
            // the row, so the file tiles start on a new line below the folders instead of
            // following them on the same line.
            if (FileBrowser.orderedSubFiles != null && FileBrowser.orderedSubFiles.Where(x => x.IsDirectory).Count() > 0)
            {
                builder.AddMarkupContent(38, "<div style=\"word-wrap:break-word; overflow-wrap:break-word;width:100%\"></div>\r\n        <br>");
            }

            // File tiles can start a drag and take clicks, but they have no drop handlers, so a
            // drop onto a file is not handled here.
            foreach (var file in FileBrowser.orderedSubFiles.Where(x => !x.IsDirectory))
            {
                var item = file;
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "id", item.ID);
                builder.AddAttribute(41, "class", "thumbnail");
                builder.AddAttribute(42, "title", GetTitle(item));
                builder.AddAttribute(43, "style", "display:inline-block; position:relative;text-align:left; border:thin; border-color: rgba(0, 0, 0, 0.125); border-style:solid; margin-left: 10px; margin-top: 0px; overflow:hidden");
                builder.AddAttribute(44, "draggable", "true");
                builder.AddAttribute(45, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, args => FileBrowser.HandleDragStart(args, item)));
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, args => OnTileClicked(args, item)));

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "style", FileBrowser.GetThumbFileStyle(item));
                // Items with a preview show an image from PreviewURL. Its height of calc(100% -
                // 40px) leaves room for the 40px name strip pinned to the tile bottom. The image
                // reference is stored in ThumbnailRefs under this item.
                if (item.HasPreview)
                {
                    builder.OpenElement(48, "img");
                    builder.AddAttribute(49, "style", "object-fit: contain; object-position: center; align-content: center; display: block; width: auto; min-width: " + MinImageWidth + "; height: calc(100% - 40px);");
                    builder.AddAttribute(50, "src", FileBrowser.PreviewURL(item));
                    builder.AddElementReferenceCapture(51, reference => FileBrowser.ThumbnailRefs[item] = reference);
                    builder.CloseElement();
                }
                else
                {
                    // Items without a preview show a Font Awesome icon whose class comes from
                    // item.IconName, with fa-fw keeping icons at one width.
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "style", FileBrowser.GetThumbFAStyle(item));
                    builder.OpenElement(54, "i");
                    builder.AddAttribute(55, "class", "far fa-fw " + item.IconName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "filename-thumbmode");
                // The name strip is absolutely positioned across the tile bottom, and long names
                // are cut off with an ellipsis on a single line.
                builder.AddAttribute(58, "style", "overflow:hidden; text-overflow:ellipsis; white-space:nowrap; height:40px; position:absolute; left:0; right:0; bottom:0px");
                // Rename works the same way as for folders: propagation is stopped, and the
                // handlers read the captured FileNameRefs entry when the event fires.
                if (item.EditMode)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "contenteditable", "true");
                    builder.AddAttribute(61, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => FileBrowser.OnRenameKeyUp(args, item, FileBrowser.FileNameRefs[item])));
                    builder.AddEventStopPropagationAttribute(62, "onkeyup", true);
                    builder.AddAttribute(63, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, args => FileBrowser.OnRenameBlur(args, item, FileBrowser.FileNameRefs[item])));
                    builder.AddEventStopPropagationAttribute(64, "onclick", true);
                    builder.AddAttribute(65, "style", "margin:0px; width:100%; height:100%;");
                    builder.AddElementReferenceCapture(66, reference => FileBrowser.FileNameRefs[item] = reference);
                    builder.AddContent(67, item.Name);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "style", "margin:0px;user-select:none");
                    builder.AddElementReferenceCapture(70, reference => FileBrowser.FileNameRefs[item] = reference);
                    builder.AddContent(71, item.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the outer row div opened at the start, after both loops.
            builder.CloseElement();
        }

        /// <summary>
        /// As in the detail view: a Ctrl- or Shift-click changes the selection, a plain click goes
        /// to OnFileClicked.
        /// </summary>
        private async Task OnTileClicked(MouseEventArgs args, SelectableItemBase item)
        {
            // Either modifier takes this branch, and both flags are passed on unchanged, so a
            // Ctrl+Shift click reaches FileNameSelected with both set.
            if (args.CtrlKey || args.ShiftKey)
                await FileBrowser.FileNameSelected(args.CtrlKey, args.ShiftKey, item, true);
            else
                await FileBrowser.OnFileClicked(item);
        }
    }
}
