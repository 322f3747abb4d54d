/*
 * Renders a properties card for the item selected in a surrounding FileBrowser. The card shows a
 * preview image, the name and folder totals taken from the browser. It then shows either cloud
 * account space or file size, dates and metadata, followed by cloud detail counts, a search-result
 * jump button and a GPS map. After the first render, OnAfterRenderAsync picks the item and calls
 * SetCurrentItem. SetCurrentItem starts unawaited background tasks for space info, metadata or
 * cloud properties; each stores its result on the item or in spaceInfo and then requests a
 * re-render through InvokeAsync. CurrentItem and spaceInfo are the state those tasks share with
 * BuildRenderTree, and the tasks compare against CurrentItem to notice that the selection moved
 * on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SharedRazorComponents.Data;
using System.Net.Http;
using System.Web;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.IO;
using SharedRazorComponents;

namespace SharedRazorComponents.Pages
{
    public partial class FileProperties : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor through a cascading value. BuildRenderTree reads its preview URL
        /// and totals, OnAfterRenderAsync reads its selection, and the Go to button navigates it.
        /// </summary>
        [CascadingParameter]
        FileBrowser FileBrowser { get; set; }

        /// <summary>
        /// OnAfterRenderAsync reads this only on the first render and only while CurrentItem is
        /// still null.
        /// </summary>
        [Parameter]
        public SelectableItemBase InitialItem { get; set; }


        /// <summary>
        /// Localizer for every label. The indexer with arguments formats them into the resource
        /// string, as with "{0} Items" below.
        /// </summary>
        [Inject]
        IStringLocalizer<FileProperties> L { get; set; }

        [Inject]
        BrowserService browserService { get; set; }

        /// <summary>
        /// The item being displayed, assigned in SetCurrentItem. The background loaders read it
        /// when they run and, in GetSpaceInfo, again after the await to see whether the selection
        /// changed.
        /// </summary>
        SelectableItemBase CurrentItem { get; set; }

        /// <summary>
        /// The tree is built by hand, so each builder call carries a fixed, distinct sequence
        /// number. Blazor's diff matches nodes between renders by these numbers, so they must stay
        /// constants in source order and never be computed at run time; a new element needs its own
        /// unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The early return leaves only sequence 0 in the tree; the card below starts at 1, so
            // the two shapes never share a number.
            if (CurrentItem == null)
            {
                // With no item yet, a placeholder is rendered; OnAfterRenderAsync picks the item
                // after the first render.
                builder.AddMarkupContent(0, "<p>Null</p>");
                return;
            }

            // The card fills its parent. The preview takes a quarter of its height and the
            // card-body below scrolls for the rest.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "card");
            builder.AddAttribute(3, "style", "width: 100%; height: 100%;");

            builder.OpenElement(4, "img");
            builder.AddAttribute(5, "class", "normal-image");
            builder.AddAttribute(6, "style", "height: 25%");
            // FileBrowser comes from a cascading parameter and is dereferenced without a check, so
            // this component must sit inside a FileBrowser.
            builder.AddAttribute(7, "src", FileBrowser.PreviewURL(CurrentItem));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");

            builder.OpenElement(9, "div");
            // The full path goes into the tooltip while the visible text is only the name.
            builder.AddAttribute(10, "title", CurrentItem.FullPathName);
            builder.AddContent(11, CurrentItem.Name);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n        ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-body");
            builder.AddAttribute(15, "style", "overflow-y: auto; padding-top:0px");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col property-field");
            builder.AddMarkupContent(18, "<hr style=\"padding:0px;margin-top:0px;margin-bottom:0px\">\r\n                ");

            builder.OpenElement(19, "table");
            builder.AddAttribute(20, "class", "table table-borderless");
            // The hidden header row fixes two half-width columns, so name and value cells line up
            // across all sections.
            builder.AddMarkupContent(21, "<thead style=\"display:none\"><tr><th width=\"50%\"></th><th width=\"50%\"></th></tr></thead>\r\n                    ");

            builder.OpenElement(22, "tbody");

            // Folder summary
            builder.OpenElement(23, "tr");
            builder.OpenElement(24, "td");
            // Section headings span both columns; data rows below use a name cell and a value
            // cell.
            builder.AddAttribute(25, "colspan", "2");
            builder.OpenElement(26, "b");
            builder.AddContent(27, L["Folder Properties"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                        ");

            builder.OpenElement(29, "tr");
            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "colspan", "2");
            builder.AddAttribute(32, "class", "value");
            builder.OpenElement(33, "span");
            // Folder counts come from the browser, not the current item, so they describe the open
            // folder even when a file is selected.
            builder.AddContent(34, L["{0} Items", FileBrowser.TotalItems]);
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                                ");
            builder.OpenElement(36, "span");
            // The non-breaking space keeps the spacing even when the total size is zero and
            // nothing else goes into the span.
            builder.AddContent(37, "\u00A0");
            if (FileBrowser.TotalSize > 0L)
            {
                // FormatterTools.ToHString formats the byte total with the "B" suffix passed in.
                // Unlike the selected size below, the folder total gets no exact-count tooltip.
                builder.AddContent(38, FormatterTools.ToHString(FileBrowser.TotalSize, "B"));
            }
            builder.CloseElement();
            // The selection part appears only when something is selected, and its size only when
            // that size is positive. A selection of empty files therefore shows a count with no
            // size.
            if (FileBrowser.TotalSelected > 0)
            {
                builder.OpenElement(39, "span");
                builder.AddContent(40, "\u00A0");
                builder.AddContent(41, L["{0} selected", FileBrowser.TotalSelected]);
                builder.CloseElement();
                if (FileBrowser.TotalSelectedSize > 0L)
                {
                    builder.OpenElement(42, "span");
                    // "#,#0" gives the exact byte count with group separators as a tooltip, e.g.
                    // 1234567 shows "1,234,567" beside the short form.
                    builder.AddAttribute(43, "title", FileBrowser.TotalSelectedSize.ToString("#,#0"));
                    builder.AddContent(44, "\u00A0");
                    builder.AddContent(45, FormatterTools.ToHString(FileBrowser.TotalSelectedSize, "B"));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // A cloud root shows account details instead of file dates and metadata; the two
            // branches are exclusive.
            if (CurrentItem.IsCloudRoot)
            {
                builder.OpenElement(46, "tr");
                builder.OpenElement(47, "td");
                builder.AddAttribute(48, "colspan", "2");
                builder.OpenElement(49, "b");
                builder.AddContent(50, L["Cloud Properties"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                            ");

                builder.OpenElement(52, "tr");
                builder.OpenElement(53, "td");
                builder.AddAttribute(54, "class", "name");
                builder.AddContent(55, L["UserName"]);
                builder.CloseElement();
                builder.OpenElement(56, "td");
                builder.AddAttribute(57, "class", "value");
                // CloudAPI is dereferenced directly, so a cloud root item must carry one.
                builder.AddContent(58, CurrentItem.CloudAPI.UserName);
                builder.CloseElement();
                builder.CloseElement();

                // spaceInfo is set asynchronously by GetSpaceInfo; until it arrives only the user
                // name row is shown.
                if (spaceInfo != null)
                {
                    builder.OpenElement(59, "tr");
                    builder.OpenElement(60, "td");
                    builder.AddAttribute(61, "class", "name");
                    builder.AddContent(62, L["TotalSpace"]);
                    builder.CloseElement();
                    builder.OpenElement(63, "td");
                    builder.AddAttribute(64, "class", "value");
                    // Each space row pairs the formatted value with the exact byte count in the
                    // title; for example, 1073741824 gives the tooltip "1,073,741,824".
                    builder.AddAttribute(65, "title", spaceInfo.TotalSpace.ToString("#,#0"));
                    builder.AddContent(66, FormatterTools.ToHString(spaceInfo.TotalSpace, "B"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\r\n                                ");

                    builder.OpenElement(68, "tr");
                    builder.OpenElement(69, "td");
                    builder.AddAttribute(70, "class", "name");
                    builder.AddContent(71, L["UsedSpace"]);
                    builder.CloseElement();
                    builder.OpenElement(72, "td");
                    builder.AddAttribute(73, "class", "value");
                    builder.AddAttribute(74, "title", spaceInfo.UsedSpace.ToString("#,#0"));
                    builder.AddContent(75, FormatterTools.ToHString(spaceInfo.UsedSpace, "B"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(76, "\r\n                                ");

                    builder.OpenElement(77, "tr");
                    builder.OpenElement(78, "td");
                    builder.AddAttribute(79, "class", "name");
                    builder.AddContent(80, L["FreeSpace"]);
                    builder.CloseElement();
                    builder.OpenElement(81, "td");
                    builder.AddAttribute(82, "class", "value");
                    builder.AddAttribute(83, "title", spaceInfo.FreeSpace.ToString("#,#0"));
                    builder.AddContent(84, FormatterTools.ToHString(spaceInfo.FreeSpace, "B"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(85, "tr");
                builder.OpenElement(86, "td");
                builder.AddAttribute(87, "colspan", "2");
                builder.OpenElement(88, "b");
                builder.AddContent(89, L["File Properties"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Folders get no Size row. The created, modified and accessed rows below appear
                // for both files and folders.
                if (!CurrentItem.IsDirectory)
                {
                    builder.OpenElement(90, "tr");
                    builder.OpenElement(91, "td");
                    builder.AddAttribute(92, "class", "name");
                    builder.AddContent(93, L["Size"]);
                    builder.CloseElement();
                    builder.OpenElement(94, "td");
                    builder.AddAttribute(95, "class", "value");
                    builder.AddAttribute(96, "title", CurrentItem.Size.ToString("#,#0") + " bytes");
                    builder.AddContent(97, FormatterTools.ToHString(CurrentItem.Size, "B"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(98, "tr");
                builder.OpenElement(99, "td");
                builder.AddAttribute(100, "class", "name");
                builder.AddContent(101, L["Created"]);
                builder.CloseElement();
                builder.OpenElement(102, "td");
                builder.AddAttribute(103, "class", "value");
                builder.AddContent(104, CurrentItem.CreateTime.ToString());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(105, "\r\n                            ");

                builder.OpenElement(106, "tr");
                builder.OpenElement(107, "td");
                builder.AddAttribute(108, "class", "name");
                builder.AddContent(109, L["Modified"]);
                builder.CloseElement();
                builder.OpenElement(110, "td");
                builder.AddAttribute(111, "class", "value");
                builder.AddContent(112, CurrentItem.WriteTime.ToString());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(113, "\r\n                            ");

                builder.OpenElement(114, "tr");
                builder.OpenElement(115, "td");
                builder.AddAttribute(116, "class", "name");
                builder.AddContent(117, L["Accessed"]);
                builder.CloseElement();
                builder.OpenElement(118, "td");
                builder.AddAttribute(119, "class", "value");
                builder.AddContent(120, CurrentItem.AccessTime.ToString());
                builder.CloseElement();
                builder.CloseElement();

                // HasMetaData says the item can carry metadata; MetaData itself stays null until
                // loading finishes, which gives the Loading row.
                if (CurrentItem.HasMetaData)
                {
                    builder.OpenElement(121, "tr");
                    builder.OpenElement(122, "td");
                    builder.AddAttribute(123, "colspan", "2");
                    builder.OpenElement(124, "b");
                    builder.AddContent(125, L["Metadata"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // MetaDataAvailable and GetMetaData each take the lock separately. The check
                    // and the snapshot are two distinct locked reads of MetaData.
                    if (!MetaDataAvailable())
                    {
                        builder.OpenElement(126, "tr");
                        builder.OpenElement(127, "td");
                        builder.AddAttribute(128, "class", "name");
                        builder.AddContent(129, L["Loading"]);
                        builder.CloseElement();
                        // The empty value cell keeps the Loading row two columns wide, like the
                        // tag rows that replace it.
                        builder.AddMarkupContent(130, "<td class=\"value\"></td>");
                        builder.CloseElement();
                    }
                    else
                    {
                        // GetMetaData returns a locked snapshot, so the loop is not disturbed if
                        // the background read finishes mid-render.
                        foreach (KeyValuePair<string, string> tag in GetMetaData())
                        {
                            builder.OpenElement(131, "tr");
                            builder.OpenElement(132, "td");
                            builder.AddAttribute(133, "class", "name");
                            // Tag names go through the localizer; a name with no translation
                            // resource comes out unchanged.
                            builder.AddContent(134, L[tag.Key]);
                            builder.CloseElement();
                            builder.AddMarkupContent(135, "\r\n                                            ");
                            builder.OpenElement(136, "td");
                            builder.AddAttribute(137, "class", "value");
                            builder.AddContent(138, tag.Value);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                }
            }

            // DetailProperties is filled by GetCloudProperties in the background, so this section
            // appears after a later re-render.
            if (CurrentItem.DetailProperties != null)
            {
                builder.OpenElement(139, "tr");
                builder.OpenElement(140, "td");
                builder.AddAttribute(141, "colspan", "2");
                builder.OpenElement(142, "b");
                builder.AddContent(143, L["Cloud Properties"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Detail counts are shown only for folders; for a file only the section heading is
                // rendered.
                if (CurrentItem.IsDirectory)
                {
                    builder.OpenElement(144, "tr");
                    builder.OpenElement(145, "td");
                    builder.AddAttribute(146, "class", "name");
                    builder.AddContent(147, L["Total Files"]);
                    builder.CloseElement();
                    builder.OpenElement(148, "td");
                    builder.AddAttribute(149, "class", "value");
                    // The counts are passed as objects and render through their default string
                    // form, without the byte formatting used for Total Size.
                    builder.AddContent(150, CurrentItem.DetailProperties.TotalFileCount);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(151, "\r\n                                ");

                    builder.OpenElement(152, "tr");
                    builder.OpenElement(153, "td");
                    builder.AddAttribute(154, "class", "name");
                    builder.AddContent(155, L["Total Folders"]);
                    builder.CloseElement();
                    builder.OpenElement(156, "td");
                    builder.AddAttribute(157, "class", "value");
                    builder.AddContent(158, CurrentItem.DetailProperties.TotalFolderCount);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(159, "\r\n                                ");

                    builder.OpenElement(160, "tr");
                    builder.OpenElement(161, "td");
                    builder.AddAttribute(162, "class", "name");
                    builder.AddContent(163, L["Total Size"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(164, "\r\n                                    ");
                    builder.OpenElement(165, "td");
                    builder.AddAttribute(166, "class", "value");
                    builder.AddAttribute(167, "title", CurrentItem.DetailProperties.TotalSize.ToString("#,#0") + " bytes");
                    builder.AddContent(168, FormatterTools.ToHString(CurrentItem.DetailProperties.TotalSize, "B"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // Search results get a button that opens the folder the match came from;
            // OnGotoOriginalPathClicked does the navigation.
            if (CurrentItem.IsSearchResult)
            {
                builder.OpenElement(169, "tr");
                builder.OpenElement(170, "td");
                builder.AddAttribute(171, "class", "name");
                builder.AddContent(172, L["Original Path"]);
                builder.CloseElement();
                builder.AddMarkupContent(173, "\r\n                                ");
                builder.OpenElement(174, "td");
                builder.AddAttribute(175, "class", "value");
                // originalPath is never assigned in this class, so the tooltip stays the empty
                // string.
                builder.AddAttribute(176, "title", originalPath);
                builder.OpenElement(177, "button");
                builder.AddAttribute(178, "class", "btn btn-sm btn-info");
                // Creating the callback with this as receiver makes Blazor re-render the component
                // after the handler's task completes.
                builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGotoOriginalPathClicked));
                builder.AddContent(180, L["Go to"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (CurrentItem.HasGPSInfo)
            {
                builder.OpenElement(181, "tr");
                // The row and the inner div both fix a height of 200px, so the map container has a
                // nonzero height when the script draws into it.
                builder.AddAttribute(182, "style", "height:200px");
                builder.OpenElement(183, "td");
                builder.AddAttribute(184, "colspan", "2");
                builder.OpenElement(185, "div");
                builder.AddAttribute(186, "style", "width:100%; height:200px");
                // The map script finds its container by this id, so LoadBaiduMap must run after
                // this div is in the DOM.
                builder.AddAttribute(187, "id", baiduMapElementId);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes tbody, table, the property-field div, card-body and card, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// JS interop is available only after rendering, which is why the item is chosen here and
        /// not in OnInitialized.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // SetCurrentItem calls StateHasChanged, so choosing the item here triggers a second
            // render that replaces the placeholder. firstRender is false on that pass, so the
            // choice is not made again.
            if (firstRender)
            {
                // An explicit InitialItem wins; otherwise the browser's last selection is used,
                // then its current folder.
                if (CurrentItem == null && InitialItem != null)
                {
                    SetCurrentItem(InitialItem);
                }
                else if (FileBrowser != null && (FileBrowser.currentDir != null || FileBrowser.lastSelected != null))
                {
                    if (FileBrowser.lastSelected != null)
                    {
                        SetCurrentItem(FileBrowser.lastSelected);
                    }
                    else
                    {
                        SetCurrentItem(FileBrowser.currentDir);
                    }
                }
            }
            // Runs after every render, not only the first, so the map is redrawn each time the
            // component re-renders.
            if (CurrentItem != null && CurrentItem.HasGPSInfo)
            {
                await LoadBaiduMap();
            }

        }

        /// <summary>
        /// Background loads start without being awaited; each ends by requesting a re-render
        /// through InvokeAsync.
        /// </summary>
        public void SetCurrentItem(SelectableItemBase item)
        {
            // Space figures belong to the item they were read for.
            if (item != CurrentItem)
                spaceInfo = null;
            // Assigned before any loader starts, because each task reads CurrentItem when it runs
            // and returns early if the item does not qualify.
            CurrentItem = item;
            if (CurrentItem.IsCloudRoot)
            {
                // A cloud root loads space info and skips metadata, matching the exclusive
                // branches in BuildRenderTree.
                _ = Task.Run(() => GetSpaceInfo());
            }
            else if (CurrentItem.HasMetaData && CurrentItem.MetaData == null)
            {
                // Metadata loads only when none is cached on the item, so selecting the same item
                // again reuses what ReadMetaData stored.
                _ = Task.Run(() => ReadMetaData());
            }

            // This check is separate from the branch above, so a cloud root or an item with
            // metadata can also load cloud properties.
            if (CurrentItem.HasCloudProperties)
            {
                _ = Task.Run(() => GetCloudProperties());
            }

            // Called directly, so callers must be on the renderer's synchronization context.
            StateHasChanged();
        }


        /// <summary>
        /// The result is stored on the item itself, so unlike spaceInfo nothing has to be discarded
        /// when the selection changes. The re-render shows whatever CurrentItem holds at that
        /// moment.
        /// </summary>
        private async Task GetCloudProperties()
        {
            // Checks CurrentItem again because it may have changed since the task was queued.
            if (CurrentItem == null || !CurrentItem.HasCloudProperties)
                return;

            // CancellationToken.None means that switching to another item does not stop this
            // request.
            await CurrentItem.GetCloudProperties(CancellationToken.None);
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        private async Task GetSpaceInfo()
        {
            // Captures the item once, so the identity check after the await compares against the
            // item the request was made for.
            var item = CurrentItem;
            if (item == null || !item.IsCloudRoot)
                return;

            var info = await item.GetSpaceInfo(CancellationToken.None);
            // An answer for an item no longer shown is dropped.
            if (item == CurrentItem)
                spaceInfo = info;
            // The re-render is requested even when the answer was dropped; the render then shows
            // the state of the current item.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }


        async private Task OnGotoOriginalPathClicked()
        {
            // The path is awaited before navigating. GetDirectoryName removes the last segment;
            // for example, "/docs/photos/a.jpg" gives "/docs/photos".
            string path = await CurrentItem.GetOriginalPath(CancellationToken.None);
            // The original path may use backslashes; the browser location expects forward slashes.
            string directory = System.IO.Path.GetDirectoryName(path).Replace('\\', '/');
            // Passing the item name lets the browser select the item after it opens the folder.
            await FileBrowser.ChangeLocation(directory, CurrentItem.Name);
        }
    }


}
