/*
 * Browses a tree of SelectableItemBase items. It keeps the open folder, its sorted listing and the
 * selection, which is held on each item's IsSelected, and renders a toolbar, path links, a folder
 * tree, a thumbnail or detail view and a properties panel. Opening a folder goes through
 * ChangeDirectory to RefreshSubFiles, which fetches the listing, sorts it through SetSubFiles,
 * restores the selection by path and then updates the tree and the properties panel. Each file
 * action makes its call through Run, which turns an exception into an alert, and most then list
 * the folder again with a forced refresh. Listings and searches that finish after another folder
 * was opened are dropped.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// The file browser: a toolbar, the folder tree, the current folder in thumbnail or detail
    /// view, and the properties panel. It cascades itself to the views, FileProperties and
    /// PhotoSwipe. Actions that change files are left out when the root or the current folder is
    /// shared or read-only, and each action that needs a manager is left out while it is null.
    /// </summary>
    public partial class FileBrowser : ComponentBase
    {
        /// <summary>
        /// The browser reloads from scratch only when a different Root object is passed; see
        /// OnParametersSetAsync.
        /// </summary>
        [Parameter] public SelectableItemBase Root { get; set; }
        [Parameter] public CloudDriveCloudAPIManagerBase APIManager { get; set; }
        [Parameter] public ShareInfoManagerBase SharedInfoManager { get; set; }
        [Parameter] public MountDataBase MountDataManager { get; set; }
        [Parameter] public LocalFileManagerBase LocalFileManager { get; set; }
        /// <summary>
        /// The escaped path by which the server's file endpoint finds an item; by default its
        /// FullPathName, for a host whose items' paths are relative to some root.
        /// </summary>
        [Parameter] public Func<SelectableItemBase, string> FilePath { get; set; } = item => Uri.EscapeDataString(item.FullPathName);

        /// <summary>
        /// Cascaded by Blazored.Modal. Every dialog and alert goes through it, and ShowError shows
        /// nothing while it is null.
        /// </summary>
        [CascadingParameter] public IModalService modal { get; set; }
        [Inject] BrowserService browserService { get; set; }
        [Inject] NavigationManager navman { get; set; }
        [Inject] IStringLocalizer<FileBrowser> L { get; set; }

        /// <summary>
        /// The open folder. It is null until OnParametersSetAsync receives a Root, and
        /// RenderBrowser shows Loading until both this and orderedSubFiles are set.
        /// </summary>
        public SelectableItemBase currentDir;
        /// <summary>
        /// The current folder's items (or the search hits), folders first, in the current folder's
        /// SortOption. Null until the first listing has loaded.
        /// </summary>
        public List<SelectableItemBase> orderedSubFiles;
        /// <summary>
        /// The item clicked last: the properties panel shows it and a shift-click extends the
        /// selection from it.
        /// </summary>
        public SelectableItemBase lastSelected;
        /// <summary>
        /// Index in orderedSubFiles of the item the gallery opens on.
        /// </summary>
        public int currentPlayingIndex;
        /// <summary>
        /// Element references keyed by item. SetSubFiles clears both dictionaries whenever the
        /// listing is replaced, and OnAfterRenderAsync looks up the name element to focus here.
        /// </summary>
        public Dictionary<SelectableItemBase, ElementReference> FileNameRefs = new Dictionary<SelectableItemBase, ElementReference>();
        public Dictionary<SelectableItemBase, ElementReference> ThumbnailRefs = new Dictionary<SelectableItemBase, ElementReference>();
        /// <summary>
        /// Thumbnail height in pixels, from which the thumbnail styles derive. At 150 a file tile
        /// is at least 75px wide and its icon font is 50px.
        /// </summary>
        public int ThumbHeight = 150;

        /// <summary>
        /// These read the listing on every access. On null they give 0 or an empty list, folder
        /// sizes are left out of the totals, and SelectedItems builds a new list on each call.
        /// </summary>
        public int TotalItems => orderedSubFiles?.Count ?? 0;
        public long TotalSize => orderedSubFiles?.Where(x => !x.IsDirectory).Sum(x => x.Size) ?? 0L;
        public List<SelectableItemBase> SelectedItems => orderedSubFiles?.Where(x => x.IsSelected).ToList() ?? new List<SelectableItemBase>();
        public int TotalSelected => SelectedItems.Count;
        public long TotalSelectedSize => SelectedItems.Where(x => !x.IsDirectory).Sum(x => x.Size);

        /// <summary>
        /// The Root last loaded, compared by reference so that passing the same Root again does not
        /// reset the browser.
        /// </summary>
        private SelectableItemBase shownRoot;
        private bool thumbMode = true;
        /// <summary>
        /// True while orderedSubFiles holds search hits. OnSearch sets it, RefreshSubFiles clears
        /// it, and while it is set CanModify is false.
        /// </summary>
        private bool searching;
        private bool previewing;
        private bool showOffline;
        private string searchText = "";
        private string offlineUrls = "";
        private string status = "";
        /// <summary>
        /// Set by HandleDragStart and taken, then set back to null, by MoveDraggedItemsToFolder, so
        /// the items of a drag are used by one drop at most.
        /// </summary>
        private List<SelectableItemBase> draggedItems;
        /// <summary>
        /// Item whose name element gets the focus after a render, once its element reference has
        /// been captured.
        /// </summary>
        private SelectableItemBase pendingFocus;
        private FileTree fileTree;
        private FileProperties fileProperties;

        /// <summary>
        /// Files can be changed only outside a search, and only when neither the root nor the
        /// current folder is shared or read-only.
        /// </summary>
        private bool CanModify => !searching && currentDir != null && Root != null
            && !(Root.IsShared || Root.ReadOnly || currentDir.IsShared || currentDir.ReadOnly);

        /// <summary>
        /// The only selected item, or null when none or several are selected.
        /// </summary>
        private SelectableItemBase SingleSelected
        {
            get
            {
                // SelectedItems is read once, so the count and the item come from the same list.
                var selected = SelectedItems;
                return selected.Count == 1 ? selected[0] : null;
            }
        }

        /// <summary>
        /// Implemented in FileBrowser.AddCloud.cs.
        /// </summary>
        partial void RenderAddCloud(RenderTreeBuilder builder);

        /// <summary>
        /// Wrapping everything in a CascadingValue lets any child component take this instance. The
        /// views and the gallery below get no attributes of their own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<FileBrowser>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderBrowser);
            builder.CloseComponent();
        }

        private void RenderBrowser(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; height:100%; width:100%");
            // The first render comes before the first listing, so everything past this point may
            // assume both are set.
            if (currentDir == null || orderedSubFiles == null)
            {
                builder.AddContent(2, L["Loading"].Value);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex align-items-center");
            builder.AddAttribute(5, "style", "flex-wrap:wrap; padding:5px; border-bottom:thin solid rgba(0,0,0,0.125)");
            RenderToolbar(builder);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "padding:0px 5px");
            RenderPath(builder);
            builder.CloseElement();

            if (showOffline)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "d-flex align-items-center");
                builder.AddAttribute(10, "style", "padding:5px");
                builder.OpenElement(11, "textarea");
                builder.AddAttribute(12, "style", "flex:1; height:80px");
                builder.AddAttribute(13, "placeholder", L["One URL a line"].Value);
                // The value attribute, the onchange binder and SetUpdatesAttributeName together
                // form a two-way binding: offlineUrls takes the text when the textarea has changed
                // and loses the focus.
                builder.AddAttribute(14, "value", BindConverter.FormatValue(offlineUrls));
                builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, value => offlineUrls = value, offlineUrls));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                RenderButton(builder, 16, "fa-check", L["Add"].Value, OnAddOfflineFiles);
                builder.CloseElement();
            }

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "style", "display:flex; flex:1; min-height:0");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "treeview-standalone");
            builder.AddAttribute(21, "style", "width:250px; min-width:150px; overflow:auto");
            builder.OpenComponent<FileTree>(22);
            // Keying the tree on Root gives a new FileTree instance for a new Root instead of
            // updating the old one in place.
            builder.SetKey(Root);
            builder.AddAttribute(23, "SelectedItemChanged", EventCallback.Factory.Create<SelectableItemBase>(this, OnTreeItemChanged));
            builder.AddAttribute(24, "FileBrowser", this);
            builder.AddAttribute(25, "Root", Root);
            // The captured tree lets ChangeDirectory and RefreshSubFiles move the tree's selection
            // and reload its children.
            builder.AddComponentReferenceCapture(26, value => fileTree = (FileTree)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "style", "flex:1; overflow:auto; padding-top:5px");
            // A new listing gets a new view, so that every name and thumbnail element is captured
            // again for the new items.
            if (thumbMode)
            {
                builder.OpenComponent<ThumbViewFileBrowser>(29);
                builder.SetKey(orderedSubFiles);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DetailViewFileBrowser>(30);
                builder.SetKey(orderedSubFiles);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "style", "width:300px; min-width:200px; overflow:auto");
            builder.OpenComponent<FileProperties>(33);
            // Only the first item is passed as a parameter. Later changes reach the panel through
            // UpdateProperties, which calls SetCurrentItem on the captured reference.
            builder.AddAttribute(34, "InitialItem", lastSelected ?? currentDir);
            builder.AddComponentReferenceCapture(35, value => fileProperties = (FileProperties)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // OnFileClicked sets previewing and QuitPreview clears it.
            if (previewing)
            {
                builder.OpenComponent<PhotoSwipe>(36);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void RenderToolbar(RenderTreeBuilder builder)
        {
            // Computed once per render, as each of these properties scans the listing.
            var single = SingleSelected;
            var selectedCount = TotalSelected;
            RenderButton(builder, 0, "fa-sync-alt", L["Refresh"].Value, () => RefreshSubFiles(true, true));
            RenderButton(builder, 1, thumbMode ? "fa-list" : "fa-th", thumbMode ? L["Details"].Value : L["Thumbnails"].Value, OnSwitchView);
            RenderSortButton(builder, 2, "name", L["Name"].Value);
            RenderSortButton(builder, 3, "size", L["Size"].Value);
            RenderSortButton(builder, 4, "time", L["Time"].Value);

            if (single != null && !single.IsDirectory)
            {
                // A single selected file gets a link that saves it under its own name and a link
                // that opens it in a new tab.
                RenderLink(builder, 5, "fa-download", L["Download"].Value, DownloadFileURL(single), single.Name);
                RenderLink(builder, 6, "fa-external-link-alt", L["Open"].Value, PreviewFileURL(single), null);
            }

            if (CanModify)
            {
                RenderButton(builder, 7, "fa-folder-plus", L["New Folder"].Value, OnCreateFolder);
                // The label wraps a hidden InputFile, so a click on the label opens the file
                // picker. The multiple attribute lets several files be chosen at once.
                builder.OpenElement(8, "label");
                builder.AddAttribute(9, "class", "btn btn-sm btn-light");
                builder.AddAttribute(10, "style", "margin:0px 2px");
                builder.AddMarkupContent(11, "<i class=\"fa fa-fw fa-upload\"></i> ");
                builder.AddContent(12, L["Upload"].Value);
                builder.OpenComponent<InputFile>(13);
                builder.AddAttribute(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnUploadFiles));
                builder.AddAttribute(15, "multiple", true);
                builder.AddAttribute(16, "style", "display:none");
                builder.CloseComponent();
                builder.CloseElement();
                if (single != null)
                    RenderButton(builder, 17, "fa-i-cursor", L["Rename"].Value, OnStartRename);
                if (selectedCount > 0)
                {
                    RenderButton(builder, 18, "fa-trash-alt", L["Delete"].Value, OnDelete);
                    RenderButton(builder, 19, "fa-file-export", L["Move"].Value, OnMove);
                    if (SharedInfoManager != null)
                        RenderButton(builder, 20, "fa-share-alt", L["Share"].Value, OnShare);
                }
                if (single != null && single.CanMount)
                    RenderButton(builder, 21, "fa-compact-disc", L["Mount"].Value, () => OnMount(single));
                // The selected item is preferred. With no unmountable item selected, the open
                // folder itself offers Unmount, as when browsing inside a mounted image.
                var unmountable = single != null && single.CanUnmount ? single : currentDir.CanUnmount ? currentDir : null;
                if (unmountable != null)
                    RenderButton(builder, 22, "fa-eject", L["Unmount"].Value, () => OnUnmount(unmountable));
                if (currentDir.CanOfflineDownload)
                    RenderButton(builder, 23, "fa-cloud-download-alt", L["Offline Download"].Value, OnToggleOffline);
                if (MountDataManager != null && LocalFileManager != null)
                    RenderButton(builder, 24, "fa-plug", L["Add Mount Point"].Value, OnAddMountPoint);
                // Local folders and clouds can be managed only while the root is open and an
                // APIManager is given.
                if (currentDir.IsRoot && APIManager != null)
                {
                    if (LocalFileManager != null)
                        RenderButton(builder, 25, "fa-hdd", L["Add Local Folder"].Value, OnAddLocalFolder);
                    if (single != null && single.IsLocalFolder)
                        RenderButton(builder, 26, "fa-minus-circle", L["Remove Local Folder"].Value, () => OnRemoveLocalFolder(single));
                    if (single != null && single.IsCloudRoot && single.CloudAPI != null)
                        RenderButton(builder, 27, "fa-minus-circle", L["Remove Cloud"].Value, () => OnRemoveCloud(single));
                    // The region gives RenderAddCloud a sequence numbering of its own.
                    builder.OpenRegion(28);
                    RenderAddCloud(builder);
                    builder.CloseRegion();
                }
            }

            if (currentDir.CanSearch || searching)
            {
                builder.OpenElement(29, "input");
                builder.AddAttribute(30, "style", "width:150px; margin-left:5px");
                builder.AddAttribute(31, "placeholder", L["Search"].Value);
                builder.AddAttribute(32, "value", BindConverter.FormatValue(searchText));
                builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, value => searchText = value, searchText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                RenderButton(builder, 34, "fa-search", L["Search"].Value, OnSearch);
            }

            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "style", "margin-left:10px");
            builder.AddContent(37, status);
            builder.CloseElement();
        }

        /// <summary>
        /// The region scopes the inner sequence numbers 0 to 7, so every button can reuse them and
        /// only the caller's sequence tells the buttons apart. The callback's receiver is this
        /// browser, so the browser re-renders after the handler's task completes.
        /// </summary>
        private void RenderButton(RenderTreeBuilder builder, int sequence, string icon, string text, Func<Task> onclick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-sm btn-light");
            builder.AddAttribute(2, "style", "margin:0px 2px");
            builder.AddAttribute(3, "title", text);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onclick));
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", "fa fa-fw " + icon);
            builder.CloseElement();
            builder.AddContent(7, " " + text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// With a downloadName the browser saves the target under that name; without one it opens
        /// the target in a new tab. The two branches use different sequence numbers because they
        /// add different attributes.
        /// </summary>
        private void RenderLink(RenderTreeBuilder builder, int sequence, string icon, string text, string url, string downloadName)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "btn btn-sm btn-light");
            builder.AddAttribute(2, "style", "margin:0px 2px");
            builder.AddAttribute(3, "href", url);
            if (downloadName != null)
                builder.AddAttribute(4, "download", downloadName);
            else
                builder.AddAttribute(5, "target", "_blank");
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", "fa fa-fw " + icon);
            builder.CloseElement();
            builder.AddContent(8, " " + text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderSortButton(RenderTreeBuilder builder, int sequence, string sortId, string text)
        {
            var option = currentDir.SortOption;
            // A key not in use shows the neutral sort icon. The key in use shows the up icon when
            // ascending and the down icon when descending.
            string icon = option.SortID != sortId ? "fa-sort" : option.IsAscending ? "fa-sort-up" : "fa-sort-down";
            RenderButton(builder, sequence, icon, text, () => SetSortOption(sortId));
        }

        /// <summary>
        /// One link per folder of the current path, the root first.
        /// </summary>
        private void RenderPath(RenderTreeBuilder builder)
        {
            // The loop starts at -1 for the home link to "/". For "/a/b" the links go to "/", "/a"
            // and "/a/b", labelled home, a and b.
            var names = currentDir.FullPathName.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = -1; i < names.Length; i++)
            {
                string path = "/" + string.Join("/", names.Take(i + 1));
                builder.OpenElement(0, "button");
                builder.AddAttribute(1, "class", "btn btn-sm btn-link");
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeLocation(path, null)));
                if (i < 0)
                    builder.AddMarkupContent(3, "<i class=\"fa fa-home\"></i>");
                else
                    builder.AddContent(4, names[i]);
                builder.CloseElement();
                builder.AddContent(5, "/");
            }
            if (searching)
                builder.AddContent(6, " " + L["Search results for {0}", searchText].Value);
        }

        protected override async Task OnParametersSetAsync()
        {
            // currentDir is set to null first, so ChangeDirectory does not carry the old folder's
            // sort order over to the new root.
            if (Root != null && !ReferenceEquals(Root, shownRoot))
            {
                shownRoot = Root;
                currentDir = null;
                await ChangeDirectory(Root);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The name element exists only after the view has rendered with EditMode set.
            // pendingFocus is cleared before the await so that a render during the await does not
            // focus again, and it stays set while no reference has been captured yet.
            if (pendingFocus != null && FileNameRefs.TryGetValue(pendingFocus, out var element))
            {
                pendingFocus = null;
                await browserService.SetFocusAndSelectAll(element);
            }
        }

        /// <summary>
        /// Opens a folder; it takes on the sort order of the folder left.
        /// </summary>
        public async Task ChangeDirectory(SelectableItemBase dir)
        {
            // Example: if the open folder is sorted by size descending, the folder opened next is
            // sorted the same way.
            if (currentDir != null)
                dir.SortOption = currentDir.SortOption;
            currentDir = dir;
            lastSelected = null;
            await RefreshSubFiles(false, false);
            // The tree's selection is moved to match only after the listing has loaded.
            if (fileTree != null)
                await fileTree.ChangeSelected(dir);
        }

        /// <summary>
        /// Opens the folder at directory (a path from the root) and selects its item named itemName
        /// when given.
        /// </summary>
        public async Task ChangeLocation(string directory, string itemName)
        {
            // An empty path or "/" means the root. A path that FindFileByPath cannot resolve shows
            // an alert and leaves the browser where it was. itemName must match a name in the new
            // listing exactly.
            var dir = string.IsNullOrEmpty(directory) || directory == "/" ? Root : await Root.FindFileByPath(directory);
            if (dir == null)
            {
                ShowError(L["Not found: {0}", directory].Value);
                return;
            }
            await ChangeDirectory(dir);
            var item = itemName == null ? null : orderedSubFiles.FirstOrDefault(x => x.Name == itemName);
            if (item != null)
                await FileNameSelected(false, false, item, true);
        }

        /// <summary>
        /// Lists the current folder again. keepSelection selects again the items whose paths were
        /// selected; forceRefresh asks the folder to list itself anew instead of from its cache.
        /// </summary>
        public async Task RefreshSubFiles(bool keepSelection, bool forceRefresh)
        {
            var dir = currentDir;
            // The selection is remembered by FullPathName, not by object, so it survives a listing
            // that returns new item objects.
            var selectedPaths = keepSelection ? SelectedItems.Select(x => x.FullPathName).ToHashSet() : new HashSet<string>();
            var lastPath = keepSelection ? lastSelected?.FullPathName : null;
            List<SelectableItemBase> files = null;
            // If the listing fails, Run shows the error, files stays null and an empty listing is
            // shown.
            await Run(async () => files = await dir.GetSubFiles(CancellationToken.None, forceRefresh));
            // Another folder was opened while this one was listed.
            if (!ReferenceEquals(dir, currentDir))
                return;
            // Any refresh ends search mode, so the view shows the folder again rather than the
            // search hits.
            searching = false;
            SetSubFiles(files ?? new List<SelectableItemBase>());
            foreach (var item in orderedSubFiles)
                item.IsSelected = selectedPaths.Contains(item.FullPathName);
            lastSelected = lastPath == null ? null : orderedSubFiles.FirstOrDefault(x => x.FullPathName == lastPath);
            // The tree's children are reloaded only when its selected node is the open folder,
            // keeping it in step after files were added or removed.
            if (fileTree?.GetSelected()?.Item == currentDir)
                await fileTree.RefreshSelectedChildren();
            UpdateProperties();
            // An explicit render is needed because this runs from lifecycle methods and can be
            // called from other components, not only from this browser's event callbacks.
            StateHasChanged();
        }

        private void SetSubFiles(IEnumerable<SelectableItemBase> files)
        {
            // The views are keyed on orderedSubFiles, so a new list gives new views that capture
            // their elements again. The old references would point at elements that are gone.
            FileNameRefs.Clear();
            ThumbnailRefs.Clear();
            orderedSubFiles = Sort(files, currentDir.SortOption);
        }

        /// <summary>
        /// Folders first, then by name (natural order: "2" before "10"), size or write time, as
        /// option says; equal sizes or times fall back to the name.
        /// </summary>
        public static List<SelectableItemBase> Sort(IEnumerable<SelectableItemBase> items, SortOptions option)
        {
            // Ordering on !IsDirectory puts folders first, because false sorts before true.
            var folderFirst = items.OrderBy(x => !x.IsDirectory);
            IOrderedEnumerable<SelectableItemBase> ordered;
            switch (option.SortID)
            {
                case "size":
                    // Example: two files of equal size named b and a come out as a, b whether the
                    // size order is ascending or descending, because the tie-break by name is
                    // always ascending.
                    ordered = option.IsAscending ? folderFirst.ThenBy(x => x.Size) : folderFirst.ThenByDescending(x => x.Size);
                    break;
                case "time":
                    ordered = option.IsAscending ? folderFirst.ThenBy(x => x.WriteTime) : folderFirst.ThenByDescending(x => x.WriteTime);
                    break;
                // Any SortID other than size and time, including name, sorts by name. Only here
                // does the name order follow IsAscending.
                default:
                    return folderFirst.ThenBy(x => x.Name, new NaturalSortComparer<string>(option.IsAscending)).ToList();
            }
            return ordered.ThenBy(x => x.Name, new NaturalSortComparer<string>(true)).ToList();
        }

        /// <summary>
        /// A second click on the key in use turns its direction round.
        /// </summary>
        private Task SetSortOption(string sortId)
        {
            var option = currentDir.SortOption;
            // Example: when sorted by name ascending, clicking Name gives name descending.
            // Clicking Size after that gives size ascending.
            option.IsAscending = option.SortID != sortId || !option.IsAscending;
            option.SortID = sortId;
            currentDir.SortOption = option;
            // Re-sorts the listing in memory without fetching it again. The new list also gives
            // new views.
            SetSubFiles(orderedSubFiles);
            return Task.CompletedTask;
        }

        private Task OnSwitchView()
        {
            thumbMode = !thumbMode;
            return Task.CompletedTask;
        }

        private void UpdateProperties()
        {
            // The null check covers the time before the panel has rendered and been captured. With
            // nothing clicked, the panel shows the open folder.
            fileProperties?.SetCurrentItem(lastSelected ?? currentDir);
        }

        private async Task OnTreeItemChanged(SelectableItemBase item)
        {
            // A report of no folder, or of the folder already open, does nothing, so that folder
            // is not listed twice.
            if (item != null && !ReferenceEquals(item, currentDir))
                await ChangeDirectory(item);
        }

        /// <summary>
        /// A click opens a folder, opens a playable file in the gallery and selects any other file.
        /// </summary>
        public async Task OnFileClicked(SelectableItemBase item)
        {
            if (item.IsDirectory)
            {
                await ChangeDirectory(item);
            }
            else if (item.IsPlayable)
            {
                // The gallery opens on this index of the full listing, which also holds folders
                // and files that are not playable.
                currentPlayingIndex = orderedSubFiles.IndexOf(item);
                previewing = true;
                StateHasChanged();
            }
            else
            {
                await FileNameSelected(false, false, item, true);
            }
        }

        /// <summary>
        /// A plain click selects only item; ctrl toggles item; shift selects the range from the last
        /// clicked item to item, which ctrl adds to the selection instead of replacing it.
        /// updateState re-renders the browser.
        /// </summary>
        public Task FileNameSelected(bool ctrl, bool shift, SelectableItemBase item, bool updateState)
        {
            // from is -1 when nothing was clicked or the last clicked item is no longer listed,
            // and shift then acts like a plain or ctrl click. Example: with the last click at
            // index 2, a shift-click at 5 selects 2 to 5 and clears the rest; with ctrl held the
            // rest stay selected.
            int from = lastSelected == null ? -1 : orderedSubFiles.IndexOf(lastSelected);
            if (shift && from >= 0)
            {
                int to = orderedSubFiles.IndexOf(item);
                if (!ctrl)
                    ClearSelection();
                for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
                    orderedSubFiles[i].IsSelected = true;
            }
            else
            {
                if (ctrl)
                {
                    item.IsSelected = !item.IsSelected;
                }
                else
                {
                    ClearSelection();
                    item.IsSelected = true;
                }
                // Shift-clicks leave lastSelected as it is, so successive shift-clicks extend from
                // the same anchor.
                lastSelected = item;
            }
            UpdateProperties();
            if (updateState)
                StateHasChanged();
            return Task.CompletedTask;
        }

        private void ClearSelection()
        {
            // Only IsSelected changes during the loop, so the list itself is not modified while it
            // is enumerated.
            foreach (var selected in orderedSubFiles.Where(x => x.IsSelected))
                selected.IsSelected = false;
        }

        public async Task QuitPreview(SelectableItemBase item)
        {
            previewing = false;
            // The item the gallery was showing becomes the selected one if it is still listed.
            if (item != null && orderedSubFiles.Contains(item))
                await FileNameSelected(false, false, item, false);
            // InvokeAsync runs the render on the component's dispatcher, because callers may be
            // outside this browser's own event handling.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The picture shown for an item: its own preview, the file itself for an image, else the
        /// icon of its kind.
        /// </summary>
        public string PreviewURL(SelectableItemBase item)
        {
            if (!string.IsNullOrEmpty(item.PreviewURL))
                return item.PreviewURL;
            // An image serves as its own picture, through the static endpoint in preview mode.
            return item.IsImage ? StaticURL(item, true) : ImageSource.GetFileImageSource(item);
        }

        /// <summary>
        /// Items without URLs of their own are opened through the static endpoint in preview mode
        /// and downloaded through it in download mode.
        /// </summary>
        public string PreviewFileURL(SelectableItemBase item) => item.PreviewFileURL ?? StaticURL(item, true);

        public string DownloadFileURL(SelectableItemBase item) => item.DownloadFileURL ?? StaticURL(item, false);

        public string ThumbnailURL(SelectableItemBase item) => string.IsNullOrEmpty(item.ThumbnailURL) ? ImageSource.GetListModeIcon(item) : item.ThumbnailURL;

        /// <summary>
        /// The server's file endpoint, /static/{scheme}/{host}/{preview}/{path}: the page's scheme
        /// and host (with port), True to show the file in the page or False to download it, and
        /// the path that FilePath gives as one escaped segment.
        /// </summary>
        private string StaticURL(SelectableItemBase item, bool preview)
        {
            var page = new Uri(navman.BaseUri);
            return $"{navman.BaseUri}static/{page.Scheme}/{page.Authority}/{preview}/{FilePath(item)}";
        }

        private static string Highlight(SelectableItemBase item)
        {
            // A selected item's highlight wins over the lighter drop-target highlight.
            if (item.IsSelected)
                return " background-color:#cce5ff;";
            return string.IsNullOrEmpty(item.DropClass) ? "" : " background-color:#e8f0fe;";
        }

        public string GetItemStyle(SelectableItemBase item) => Highlight(item);

        public string GetThumbFolderStyle(SelectableItemBase item) =>
            "display:flex; align-items:center; width:100%; height:100%; border-radius:4px; background-color:#f8f9fa;" + Highlight(item);

        public string GetThumbFolderItemStyle(SelectableItemBase item) =>
            "flex:1; margin-left:8px; margin-right:5px; overflow:hidden; text-overflow:ellipsis; white-space:nowrap; background:transparent;";

        public string GetThumbFileStyle(SelectableItemBase item) =>
            $"height:{ThumbHeight}px; min-width:{ThumbHeight / 2}px; display:flex; justify-content:center;" + Highlight(item);

        public string GetThumbFAStyle(SelectableItemBase item) =>
            $"display:flex; align-items:center; justify-content:center; width:{ThumbHeight}px; height:calc(100% - 40px); font-size:{ThumbHeight / 3}px; font-weight:100; color:#4285F4";

        /// <summary>
        /// The inline ondragover script of a drop target: only folders take drops, and only where
        /// files may be changed.
        /// </summary>
        public string DragOver(SelectableItemBase item) => CanModify && item.IsDirectory ? "event.preventDefault()" : "";

        /// <summary>
        /// Dragging a selected item drags the whole selection.
        /// </summary>
        public void HandleDragStart(DragEventArgs args, SelectableItemBase item)
        {
            // A drag that starts on an unselected item moves that item alone and leaves the
            // selection as it is.
            draggedItems = item.IsSelected ? SelectedItems : new List<SelectableItemBase> { item };
        }

        public void OnDragEnter(DragEventArgs args, SelectableItemBase item)
        {
            // Only folders are marked as drop targets. Highlight shows the mark unless the folder
            // is selected.
            if (item.IsDirectory)
                item.DropClass = "drop-target";
        }

        public void OnDragLeave(DragEventArgs args, SelectableItemBase item)
        {
            item.DropClass = "";
        }

        public async Task HandleDrop(DragEventArgs args, SelectableItemBase item)
        {
            // The mark is cleared on every drop, even a drop onto a file.
            item.DropClass = "";
            if (!item.IsDirectory)
                return;
            await MoveDraggedItemsToFolder(item);
            // The listing is fetched again whether or not the move ran.
            await RefreshSubFiles(false, true);
        }

        /// <summary>
        /// Moves the dragged items into folder, unless folder is one of them, lies inside one, or
        /// already holds one.
        /// </summary>
        public async Task MoveDraggedItemsToFolder(SelectableItemBase folder)
        {
            // The items are taken and the field cleared at once, so a second drop without a new
            // drag moves nothing.
            var items = draggedItems;
            draggedItems = null;
            if (items == null || !CanModify || !CanMoveTo(items, folder))
                return;
            await Run(() => folder.MoveToMe(items, CancellationToken.None));
        }

        /// <summary>
        /// Example: moving /a/b into /a/b/c is refused, because "/a/b/c/" starts with "/a/b/", and
        /// the added slashes keep /a/bc from counting as inside /a/b. Moving /a/b/x.txt into /a/b
        /// is refused because its parent is already /a/b. Any backslashes that GetDirectoryName
        /// returns are turned into slashes before the comparison.
        /// </summary>
        public static bool CanMoveTo(IEnumerable<SelectableItemBase> items, SelectableItemBase folder) =>
            !items.Any(x => (folder.FullPathName + "/").StartsWith(x.FullPathName + "/")
                || folder.FullPathName == System.IO.Path.GetDirectoryName(x.FullPathName)?.Replace('\\', '/'));

        private async Task OnCreateFolder()
        {
            string name = L["New Folder"].Value;
            string candidate = name;
            // Names are compared ignoring case. If New Folder is taken the folder is named New
            // Folder (1), and if that is taken too, New Folder (2).
            for (int i = 1; orderedSubFiles.Any(x => string.Equals(x.Name, candidate, StringComparison.OrdinalIgnoreCase)); i++)
                candidate = $"{name} ({i})";
            SelectableItemBase created = null;
            await Run(async () => created = await currentDir.CreateFolder(candidate));
            // A null result, as after a failure that Run has already reported, stops here.
            if (created == null)
                return;
            await RefreshSubFiles(false, true);
            // The new folder is found by path in the fresh listing, selected and put straight into
            // rename mode.
            var item = orderedSubFiles.FirstOrDefault(x => x.FullPathName == created.FullPathName);
            if (item != null)
            {
                await FileNameSelected(false, false, item, false);
                await OnStartRename();
            }
        }

        private Task OnStartRename()
        {
            var item = SingleSelected;
            if (item != null)
            {
                // pendingFocus makes OnAfterRenderAsync focus the name and select all of it once
                // the view has rendered in edit mode.
                item.EditMode = true;
                pendingFocus = item;
                StateHasChanged();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Enter renames the item to the edited text, Escape puts its name back.
        /// </summary>
        public async Task OnRenameKeyUp(KeyboardEventArgs args, SelectableItemBase item, ElementReference element)
        {
            if (args.Key == "Enter")
            {
                // Newlines are removed and the text is trimmed, because the Enter key may have put
                // a line break into the edited text.
                string text = (await browserService.GetInnerText(element)).Replace("\n", string.Empty).Trim();
                // EditMode is cleared before UnFocus, so the blur this causes finds the edit over
                // and does not rename a second time.
                item.EditMode = false;
                await browserService.SetInnerText(element, text);
                await browserService.UnFocus(element);
                await Rename(item, text);
            }
            else if (args.Key == "Escape")
            {
                // The view renders again at the first await: the edited element must still be
                // there to take the name back and lose the focus.
                await browserService.SetInnerText(element, item.Name);
                // Cleared before UnFocus for the same reason as with Enter: OnRenameBlur then
                // returns at once.
                item.EditMode = false;
                await browserService.UnFocus(element);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Leaving the name while it is edited renames the item to the text there.
        /// </summary>
        public async Task OnRenameBlur(FocusEventArgs args, SelectableItemBase item, ElementReference element)
        {
            // Enter and Escape clear EditMode before they remove the focus, so this renames only
            // when the focus leaves the name some other way.
            if (!item.EditMode)
                return;
            item.EditMode = false;
            string text = (await browserService.GetInnerText(element)).Replace("\n", string.Empty).Trim();
            await Rename(item, text);
        }

        private async Task Rename(SelectableItemBase item, string newName)
        {
            // An empty or unchanged name skips the rename but still refreshes the listing.
            if (!string.IsNullOrEmpty(newName) && newName != item.Name)
                await Run(() => item.Rename(newName));
            await RefreshSubFiles(false, true);
            // The item is found again by its new name. If no item has that name, the selection
            // stays cleared after the refresh.
            var renamed = orderedSubFiles.FirstOrDefault(x => x.Name == newName);
            if (renamed != null)
                await FileNameSelected(false, false, renamed, true);
        }

        private async Task OnDelete()
        {
            // The selection is taken before the dialog opens.
            var items = SelectedItems;
            var parameters = new ModalParameters();
            // The dialog is told whether the open folder supports permanent deletion.
            parameters.Add(nameof(DeleteFilesConfirm.canPermanentlyDelete), currentDir.CanPermanentlyDelete);
            var result = await modal.Show<DeleteFilesConfirm>(L["Delete {0} items", items.Count].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
            if (result.Cancelled)
                return;
            // The dialog answers whether to delete permanently instead of to the recycle bin.
            bool permanently = result.Data is bool b && b;
            // Data that is missing or not true counts as not permanently.
            await Run(() => currentDir.DeleteChildren(items, !permanently));
            await RefreshSubFiles(false, true);
        }

        private async Task OnMove()
        {
            var items = SelectedItems;
            var parameters = new ModalParameters();
            parameters.Add(nameof(SelectMoveFolder.FileBrowser), this);
            parameters.Add(nameof(SelectMoveFolder.Root), Root);
            parameters.Add(nameof(SelectMoveFolder.Sources), items);
            var result = await modal.Show<SelectMoveFolder>(L["Move to"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
            // The dialog returns the destination folder as its data, and any other data is handled
            // like a cancel.
            if (result.Cancelled || result.Data is not SelectableItemBase dest)
                return;
            await Run(() => dest.MoveToMe(items, CancellationToken.None));
            await RefreshSubFiles(false, true);
        }

        private async Task OnUploadFiles(InputFileChangeEventArgs args)
        {
            var dir = currentDir;
            // int.MaxValue lifts the cap on the number of files, and long.MaxValue in
            // OpenReadStream lifts the default size limit on each one.
            var files = args.GetMultipleFiles(int.MaxValue);
            // Files are uploaded one at a time into the folder that was open when they were
            // chosen, even if another folder is opened in the meantime. The status shows progress
            // such as Uploading a.jpg (2/5).
            for (int i = 0; i < files.Count; i++)
            {
                var file = files[i];
                status = L["Uploading {0} ({1}/{2})", file.Name, i + 1, files.Count].Value;
                StateHasChanged();
                // A file that fails shows its alert, and the loop goes on with the next file.
                await Run(async () =>
                {
                    await using var stream = file.OpenReadStream(long.MaxValue);
                    await dir.UploadFileStream(file.Name, stream);
                });
            }
            status = "";
            // The selection is kept while the new files are listed.
            await RefreshSubFiles(true, true);
        }

        private async Task OnSearch()
        {
            // A blank search text returns to the folder's own listing.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                await RefreshSubFiles(false, false);
                return;
            }
            var dir = currentDir;
            status = L["Searching"].Value;
            StateHasChanged();
            List<SelectableItemBase> found = null;
            await Run(async () => found = await dir.GetSearchResult(CancellationToken.None, searchText));
            status = "";
            // The results are dropped if the search failed or another folder was opened while it
            // ran.
            if (found == null || !ReferenceEquals(dir, currentDir))
                return;
            searching = true;
            lastSelected = null;
            // The hits replace the listing and are sorted the same way as the folder.
            SetSubFiles(found);
            UpdateProperties();
        }

        private async Task OnMount(SelectableItemBase item)
        {
            await Run(() => item.MountFileToCurrent());
            await RefreshSubFiles(true, true);
        }

        /// <summary>
        /// Unmounting the folder shown opens its parent folder.
        /// </summary>
        private async Task OnUnmount(SelectableItemBase item)
        {
            await Run(() => item.UnmountArchive());
            // Example: unmounting the open folder /a/disc.iso opens /a and selects disc.iso there.
            if (ReferenceEquals(item, currentDir))
                await ChangeLocation(System.IO.Path.GetDirectoryName(item.FullPathName)?.Replace('\\', '/'), item.Name);
            else
                await RefreshSubFiles(true, true);
        }

        private Task OnToggleOffline()
        {
            showOffline = !showOffline;
            return Task.CompletedTask;
        }

        private async Task OnAddOfflineFiles()
        {
            if (string.IsNullOrWhiteSpace(offlineUrls))
                return;
            var dir = currentDir;
            // The URLs are cleared and the box is closed only when the call succeeded, so failed
            // input stays for another try.
            if (await Run(() => dir.AddOfflineFilesToMe(offlineUrls)))
            {
                offlineUrls = "";
                showOffline = false;
            }
            await RefreshSubFiles(true, true);
        }

        private async Task OnShare()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(AddShare.SharedInfoManager), SharedInfoManager);
            parameters.Add(nameof(AddShare.Items), SelectedItems);
            // The dialog's result is not read, and the listing stays as it was.
            await modal.Show<AddShare>(L["Share"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
        }

        private async Task OnAddMountPoint()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(AddMountPointModal.MountDataManager), MountDataManager);
            parameters.Add(nameof(AddMountPointModal.CurrentDir), currentDir);
            parameters.Add(nameof(AddMountPointModal.LocalFileManager), LocalFileManager);
            await modal.Show<AddMountPointModal>(L["Add Mount Point"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
        }

        private async Task OnAddLocalFolder()
        {
            var parameters = new ModalParameters();
            // The picker starts at the root "/" of the local file manager.
            parameters.Add(nameof(SelectLocalFolder.Root), new LocalFolderTreeItem(LocalFileManager, "/"));
            var result = await modal.Show<SelectLocalFolder>(L["Select folder"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
            if (result.Cancelled || result.Data is not LocalFolderTreeItem folder)
                return;
            bool added = false;
            // A false answer from AddLocalFolder shows a Can not add alert with the folder's path.
            await Run(async () => added = await APIManager.AddLocalFolder(folder.FullPath));
            if (!added)
                ShowError(L["Can not add {0}", folder.FullPath].Value);
            await RefreshSubFiles(true, true);
        }

        private async Task OnRemoveLocalFolder(SelectableItemBase item)
        {
            if (!await Confirm(L["Remove {0} from the root? Its files stay on the disk.", item.Name].Value))
                return;
            // APIManager identifies the local folder by the item's name.
            await Run(() => APIManager.RemoveLocalFolder(item.Name));
            await RefreshSubFiles(false, true);
        }

        private async Task OnRemoveCloud(SelectableItemBase item)
        {
            if (!await Confirm(L["Remove the account {0} of {1}?", item.CloudAPI.UserName, item.CloudAPI.Name].Value))
                return;
            // The account is identified by its cloud name together with its user name.
            await Run(() => APIManager.RemoveCloudAPI(item.CloudAPI.Name, item.CloudAPI.UserName));
            await RefreshSubFiles(false, true);
        }

        private async Task<bool> Confirm(string question)
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmPrompt.Content), question);
            parameters.Add(nameof(ConfirmPrompt.CancelButtonTitle), L["Cancel"].Value);
            parameters.Add(nameof(ConfirmPrompt.ConfirmButtonTitle), L["Confirm"].Value);
            var result = await modal.Show<ConfirmPrompt>(L["Confirm"].Value, parameters, BlazoredModalData.GetModalOptions()).Result;
            // Any way of closing the dialog other than confirming counts as no.
            return !result.Cancelled;
        }

        /// <summary>
        /// Runs an action and shows its failure in an AlertModal; false when it failed.
        /// </summary>
        private async Task<bool> Run(Func<Task> action)
        {
            // Every exception is caught, and only its message reaches the alert.
            try
            {
                await action();
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                return false;
            }
        }

        private void ShowError(string message)
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(AlertModal.Content), message);
            // The alert is shown without waiting for its result, so the caller goes on at once.
            // With no modal service, nothing is shown.
            modal?.Show<AlertModal>(L["Error"].Value, parameters, BlazoredModalData.GetModalOptions());
        }
    }
}
