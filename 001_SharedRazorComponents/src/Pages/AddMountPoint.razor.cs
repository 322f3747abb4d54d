/*
 * Builds a form for creating a mount entry tied to the current folder, and below it a table of the
 * entries already stored for that folder, each with its own edit, mount/unmount and delete
 * controls. Rendering is written by hand in BuildRenderTree, and it reads three pieces of state:
 * newMountInfo, errMsg and mountInfos. mountInfos stays null until OnAfterRenderAsync fills it
 * after the first render, so that first render shows only the form. The add, mount/unmount and
 * delete handlers rebuild mountInfos from MountDataManager, while the row editors change an entry
 * in place and persist it by key. MountDataManager.HasDriveLetters picks the layout: a drive-type
 * select, or Uid, Gid and Permissions inputs.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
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
    /// <summary>
    /// The parent must set MountDataManager, CurrentDir and LocalFileManager, and IModalService
    /// must be cascaded. MountDataManager is read during the very first render, and CurrentDir
    /// right after it.
    /// </summary>
    public class AddMountPoint : ComponentBase
    {
        [Parameter]
        public MountDataBase MountDataManager { get; set; }
        [Parameter]
        public SelectableItemBase CurrentDir { get; set; }
        [Parameter]
        public LocalFileManagerBase LocalFileManager { get; set; }
        /// <summary>
        /// Invoked with the mount point string of the entry that AddMountInfo has just accepted.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnAddMountPointSuccess { get; set; }
        /// <summary>
        /// Holds the entry being edited in the form and is passed as is to AddMountInfo. It is
        /// never replaced, so after a successful add the form still shows the same values.
        /// </summary>
        MountInfo newMountInfo = new MountInfo();
        /// <summary>
        /// Text shown next to the Mount button. It holds validation messages, the add failure
        /// reason, or a loading notice while the folder picker is open.
        /// </summary>
        string errMsg = "";
        [CascadingParameter]
        public Blazored.Modal.Services.IModalService modal { get; set; }
        [Inject] IStringLocalizer<AddMountPoint> L { get; set; }
        /// <summary>
        /// Maps the integer key used by MountDataManager to its entry. Row handlers pass that key
        /// back to UpdateMountInfo, so the dictionary has to keep the manager's keys.
        /// </summary>
        Dictionary<int, MountInfo>? mountInfos;
        string mountPointStyle => string.IsNullOrEmpty(newMountInfo.MountPoint) ? "color:red" : "";

        /// <summary>
        /// Each sequence number belongs to one fixed place in this method, so Blazor's diff can
        /// match elements across renders. Loop bodies reuse the same numbers on every pass. When
        /// editing, keep each number tied to its code location and increasing through the method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");

            builder.OpenElement(1, "table");
            builder.AddAttribute(2, "class", "table");

            // The header row is rendered but hidden. The table only lays out label/value pairs.
            builder.OpenElement(3, "thead");
            builder.AddAttribute(4, "hidden");
            builder.OpenElement(5, "tr");
            builder.OpenElement(6, "th");
            builder.AddContent(7, L["Name"]);
            builder.CloseElement();
            builder.OpenElement(9, "th");
            builder.AddContent(10, L["Value"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "tbody");

            builder.OpenElement(13, "tr");
            builder.OpenElement(14, "td");
            builder.AddContent(15, L["Name(folder or volume name)"]);
            builder.CloseElement();
            builder.OpenElement(17, "td");
            // This input uses a plain change handler instead of a binder, because a new name must
            // also clear the chosen mount point (see OnNameChanged).
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "value", newMountInfo.Name);
            builder.AddAttribute(20, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNameChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "tr");
            builder.OpenElement(23, "td");
            builder.AddContent(24, L["MountPoint"]);
            builder.CloseElement();
            builder.OpenElement(26, "td");
            builder.OpenElement(27, "span");
            builder.AddContent(28, newMountInfo.MountPoint);
            builder.CloseElement();
            // Opens the folder picker. The mount point is shown as plain text and can only be set
            // through this button.
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectMountPointClicked));
            builder.AddContent(32, L["Select"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "tr");
            builder.OpenElement(35, "td");
            builder.AddContent(36, L["AutoMount"]);
            builder.CloseElement();
            builder.OpenElement(38, "td");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "checkbox");
            builder.AddAttribute(41, "id", "checkbox-automount");
            // Disabled while IsMounted is true. The same rule locks the matching fields in the
            // table below.
            builder.AddAttribute(42, "disabled", newMountInfo.IsMounted);
            builder.AddAttribute(43, "checked", BindConverter.FormatValue(newMountInfo.AutoMount));
            // CreateBinder together with SetUpdatesAttributeName("checked") gives two-way binding
            // like @bind. The browser's change sets AutoMount, and the attribute is kept in step
            // with that value.
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => newMountInfo.AutoMount = value, newMountInfo.AutoMount));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "tr");
            builder.OpenElement(47, "td");
            builder.AddContent(48, L["ReadOnly"]);
            builder.CloseElement();
            builder.OpenElement(50, "td");
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "type", "checkbox");
            builder.AddAttribute(53, "id", "checkbox-readonly");
            builder.AddAttribute(54, "disabled", newMountInfo.IsMounted);
            builder.AddAttribute(55, "checked", BindConverter.FormatValue(newMountInfo.ReadOnly));
            builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => newMountInfo.ReadOnly = value, newMountInfo.ReadOnly));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // True selects the drive-letter layout, with a drive-type select. False selects the
            // Uid, Gid and Permissions inputs. The existing-entries table makes the same choice.
            if (MountDataManager.HasDriveLetters())
            {
                builder.OpenElement(57, "tr");
                builder.OpenElement(58, "td");
                builder.AddContent(59, L["MountDriveType"]);
                builder.CloseElement();
                builder.OpenElement(61, "td");
                builder.OpenElement(62, "select");
                builder.AddAttribute(63, "id", "select-drive-type");
                // Stays disabled until a mount point has been chosen. Choosing a non-drive-letter
                // path also forces DriveType to Local (see OnSelectMountPointClicked).
                builder.AddAttribute(64, "disabled", newMountInfo.IsMounted || string.IsNullOrEmpty(newMountInfo.MountPoint));
                builder.AddAttribute(65, "value", BindConverter.FormatValue<MountDriveType>(newMountInfo.DriveType));
                builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder<MountDriveType>(this, (MountDriveType value) => newMountInfo.DriveType = value, newMountInfo.DriveType));
                builder.SetUpdatesAttributeName("value");
                // One option per MountDriveType value. The option value is the enum value itself,
                // and its text is the localized enum name.
                foreach (object driveType in Enum.GetValues(typeof(MountDriveType)))
                {
                    builder.OpenElement(67, "option");
                    builder.AddAttribute(68, "value", driveType);
                    builder.AddContent(69, L[driveType.ToString()]);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(70, "tr");
                builder.OpenElement(71, "td");
                builder.AddContent(72, L["Mount Options"]);
                builder.CloseElement();
                builder.OpenElement(74, "td");
                builder.AddContent(75, L["Uid"]);
                builder.AddContent(76, ": ");
                builder.OpenElement(77, "input");
                builder.AddAttribute(78, "style", "width:50px");
                builder.AddAttribute(79, "value", BindConverter.FormatValue(newMountInfo.Uid));
                // The binder converts the typed text to long before assigning Uid. Gid below works
                // the same way.
                builder.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => newMountInfo.Uid = value, newMountInfo.Uid));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddContent(82, L["Gid"]);
                builder.AddContent(83, ": ");
                builder.OpenElement(84, "input");
                builder.AddAttribute(85, "style", "width:50px");
                builder.AddAttribute(86, "value", BindConverter.FormatValue(newMountInfo.Gid));
                builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => newMountInfo.Gid = value, newMountInfo.Gid));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddContent(89, L["Permissions"]);
                builder.AddContent(90, ": ");
                builder.OpenElement(91, "input");
                builder.AddAttribute(92, "style", "width:50px");
                builder.AddAttribute(93, "value", BindConverter.FormatValue(newMountInfo.Permissions));
                // Permissions is bound as a raw string and not checked here.
                builder.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => newMountInfo.Permissions = value, newMountInfo.Permissions));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes tbody and then the form table.
            builder.CloseElement();
            builder.CloseElement();

            // The Mount button and the error span sit side by side, so errMsg shows up next to the
            // action that produced it.
            builder.OpenElement(96, "span");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddMountClicked));
            builder.AddContent(99, L["Mount"]);
            builder.CloseElement();
            builder.OpenElement(101, "span");
            builder.AddContent(102, errMsg);
            builder.CloseElement();
            builder.CloseElement();

            // The list is hidden while mountInfos is null, which is the case before the first
            // OnAfterRenderAsync, and also while it is empty.
            if (mountInfos != null && mountInfos.Count > 0)
            {
                builder.OpenElement(103, "div");
                builder.AddContent(104, L["Already mounted:"]);
                builder.CloseElement();

                builder.OpenElement(106, "table");
                builder.AddAttribute(107, "class", "table");

                builder.OpenElement(108, "thead");
                builder.OpenElement(109, "tr");
                builder.OpenElement(110, "th");
                builder.AddContent(111, L["MountPoint"]);
                builder.CloseElement();
                builder.OpenElement(113, "th");
                builder.AddContent(114, L["NetworkPath"]);
                builder.CloseElement();
                // The headers must match the cells emitted per row below: either one drive-type
                // column, or the three Uid/Gid/Permissions columns.
                if (MountDataManager.HasDriveLetters())
                {
                    builder.OpenElement(115, "th");
                    builder.AddContent(116, L["MountDriveType"]);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(117, "th");
                    builder.AddContent(118, L["Uid"]);
                    builder.CloseElement();
                    builder.OpenElement(120, "th");
                    builder.AddContent(121, L["Gid"]);
                    builder.CloseElement();
                    builder.OpenElement(123, "th");
                    builder.AddContent(124, L["Permissions"]);
                    builder.CloseElement();
                }
                builder.OpenElement(125, "th");
                builder.AddContent(126, L["ReadOnly"]);
                builder.CloseElement();
                builder.OpenElement(128, "th");
                builder.AddContent(129, L["AutoMount"]);
                builder.CloseElement();
                builder.AddMarkupContent(130, "<th></th>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(132, "tbody");
                // The loop variable mi is captured by the lambdas below. Each pass gets its own
                // variable, so every row's handlers act on that row's entry and key.
                foreach (var mi in mountInfos ?? new Dictionary<int, MountInfo>())
                {
                    builder.OpenElement(133, "tr");
                    builder.OpenElement(134, "td");
                    builder.AddContent(135, mi.Value.MountPoint);
                    builder.CloseElement();
                    builder.OpenElement(137, "td");
                    builder.AddContent(138, mi.Value.RootPath);
                    builder.CloseElement();
                    if (MountDataManager.HasDriveLetters())
                    {
                        builder.OpenElement(139, "td");
                        builder.OpenElement(140, "select");
                        // The row's drive type can be changed only for an unmounted entry whose
                        // mount point ends in ':'. For example, "Z:" enables the select, while a
                        // folder path or a null mount point disables it.
                        builder.AddAttribute(141, "disabled", mi.Value.IsMounted || mi.Value.MountPoint == null || !mi.Value.MountPoint.EndsWith(':'));
                        builder.AddAttribute(142, "value", BindConverter.FormatValue<MountDriveType>(mi.Value.DriveType));
                        // The binder only assigns DriveType on this row's MountInfo instance.
                        builder.AddAttribute(143, "onchange", EventCallback.Factory.CreateBinder<MountDriveType>(this, (MountDriveType value) => mi.Value.DriveType = value, mi.Value.DriveType));
                        builder.SetUpdatesAttributeName("value");
                        foreach (object driveType in Enum.GetValues(typeof(MountDriveType)))
                        {
                            builder.OpenElement(144, "option");
                            builder.AddAttribute(145, "value", driveType);
                            builder.AddContent(146, L[driveType.ToString()]);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(147, "td");
                        builder.OpenElement(148, "input");
                        builder.AddAttribute(149, "style", "width:50px");
                        // These row inputs use plain change handlers instead of binders, so each
                        // one can parse the text and then call UpdateMountInfo with the row's key.
                        builder.AddAttribute(150, "value", mi.Value.Uid);
                        builder.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnUIDChanged(args, mi)));
                        builder.AddAttribute(152, "disabled", mi.Value.IsMounted);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(154, "td");
                        builder.OpenElement(155, "input");
                        builder.AddAttribute(156, "style", "width:50px");
                        builder.AddAttribute(157, "value", mi.Value.Gid);
                        builder.AddAttribute(158, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnGIDChanged(args, mi)));
                        builder.AddAttribute(159, "disabled", mi.Value.IsMounted);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(161, "td");
                        builder.OpenElement(162, "input");
                        builder.AddAttribute(163, "style", "width:50px");
                        builder.AddAttribute(164, "value", mi.Value.Permissions);
                        builder.AddAttribute(165, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnPermissionChanged(args, mi)));
                        builder.AddAttribute(166, "disabled", mi.Value.IsMounted);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(167, "td");
                    builder.OpenElement(168, "input");
                    builder.AddAttribute(169, "type", "checkbox");
                    // checked is set from the raw bool, and the change arrives as a bool in
                    // args.Value, which OnReadOnlyChanged casts directly.
                    builder.AddAttribute(170, "checked", mi.Value.ReadOnly);
                    builder.AddAttribute(171, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnReadOnlyChanged(args, mi)));
                    builder.AddAttribute(172, "disabled", mi.Value.IsMounted);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(174, "td");
                    builder.OpenElement(175, "input");
                    builder.AddAttribute(176, "type", "checkbox");
                    builder.AddAttribute(177, "checked", mi.Value.AutoMount);
                    builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnAutoMountChanged(args, mi)));
                    builder.AddAttribute(179, "disabled", mi.Value.IsMounted);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(181, "td");
                    builder.OpenElement(182, "button");
                    // One button both mounts and unmounts. Its label follows IsMounted through
                    // MountButtonName.
                    builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMountButtonClicked(mi.Value)));
                    builder.AddContent(184, MountButtonName(mi.Value));
                    builder.CloseElement();
                    builder.OpenElement(186, "button");
                    builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteButtonClicked(mi.Value)));
                    // Delete is disabled while the entry is mounted, so an entry has to be
                    // unmounted before it can be removed.
                    builder.AddAttribute(188, "disabled", mi.Value.IsMounted);
                    builder.AddContent(189, L["Delete"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// firstRender is true only once per component instance, so the folder filter is applied
        /// once here and then again only by the handlers that rebuild the list.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // This runs once, after the first render. The new entry is tied to the current
                // folder, and the list is limited to entries already made for that folder; the
                // render that follows shows it.
                newMountInfo.RootPath = CurrentDir.FullPathName;
                mountInfos = new Dictionary<int, MountInfo>(MountDataManager.GetMountInfos().Where(x => x.Value.RootPath == CurrentDir.FullPathName).Select(x => KeyValuePair.Create(x.Key, x.Value)));
                // Changing state inside OnAfterRenderAsync does not schedule a render by itself.
                // Without this call the list would stay hidden until the next UI event.
                StateHasChanged();
            }
        }

        /// <summary>
        /// The checkbox delivers a bool in args.Value. The entry is changed in place and then
        /// stored under its original key.
        /// </summary>
        private async Task OnReadOnlyChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
        {
            kp.Value.ReadOnly = (bool)args.Value;
            await MountDataManager.UpdateMountInfo(kp.Key, kp.Value);
        }

        private async Task OnAutoMountChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
        {
            kp.Value.AutoMount = (bool)args.Value;
            await MountDataManager.UpdateMountInfo(kp.Key, kp.Value);
        }

        /// <summary>
        /// Only numeric text is applied. "1000" sets Uid to 1000 and persists it, while "abc" fails
        /// TryParse and leaves both the entry and the stored data unchanged.
        /// </summary>
        private async Task OnUIDChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
        {
            if (long.TryParse((string)args.Value, out long value))
            {
                kp.Value.Uid = value;
                await MountDataManager.UpdateMountInfo(kp.Key, kp.Value);
            }
        }

        /// <summary>
        /// The same parse-then-persist rule as OnUIDChanged, applied to Gid.
        /// </summary>
        private async Task OnGIDChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
        {
            if (long.TryParse((string)args.Value, out long value))
            {
                kp.Value.Gid = value;
                await MountDataManager.UpdateMountInfo(kp.Key, kp.Value);
            }
        }

        /// <summary>
        /// The text is stored as typed, with no parsing or validation, and persisted right away.
        /// </summary>
        private async Task OnPermissionChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
        {
            kp.Value.Permissions = (string)args.Value;
            await MountDataManager.UpdateMountInfo(kp.Key, kp.Value);
        }

        private string MountButtonName(MountInfo mi) => mi.IsMounted ? L["Unmount"] : L["Mount"];

        /// <summary>
        /// Validation runs in order: first the name, then the mount point. The first failure sets
        /// errMsg and stops. Only after both checks pass does AddMountInfo run.
        /// </summary>
        private async Task OnAddMountClicked()
        {
            if (string.IsNullOrEmpty(newMountInfo.Name))
            {
                errMsg = L["Name is empty"];
                return;
            }
            if(string.IsNullOrEmpty(newMountInfo.MountPoint))
            {
                errMsg = L["Please select MountPoint"];
                return;
            }
            // On success the list is rebuilt, so the new entry shows up if its RootPath matches
            // the current folder, and then the parent is notified.
            if(await MountDataManager.AddMountInfo(newMountInfo) == true)
            {
                mountInfos = new Dictionary<int, MountInfo>(MountDataManager.GetMountInfos().Where(x => x.Value.RootPath == CurrentDir.FullPathName).Select(x => KeyValuePair.Create(x.Key, x.Value)));
                await OnAddMountPointSuccess.InvokeAsync(newMountInfo.MountPoint);
            }
            else
            {
                // The localized prefix is joined with MountFailedReason read from newMountInfo
                // after the call, so the reason comes from the same instance that was passed in.
                errMsg = L["Mount failed:"] + newMountInfo.MountFailedReason;
            }
        }

        /// <summary>
        /// Sets a loading notice and asks for a render before the modal is awaited, so the notice
        /// is visible while the picker loads. errMsg is cleared again at the end, whether or not a
        /// folder was picked.
        /// </summary>
        private async Task OnSelectMountPointClicked()
        {
            errMsg = "Loading local folders...";
            await InvokeAsync(() => { StateHasChanged(); });

            Blazored.Modal.ModalParameters parameters = new ModalParameters();
            // The picker starts from a local folder tree rooted at "/", includes unavailable drive
            // letters, hides its create button, and receives the entry name as NoChildName.
            parameters.Add("Root", new LocalFolderTreeItem(LocalFileManager, "/"));
            parameters.Add("LoadUnavailableDriveLetters", true);
            parameters.Add("NoChildName", newMountInfo.Name);
            parameters.Add("ShowCreateButton", false);
            var results = await modal.Show<SelectLocalFolder>(L["Select folder"], parameters, BlazoredModalData.GetModalOptions()).Result;
            // When the picker returns no data, the mount point stays as it was.
            if (results.Data != null)
            {
                string mp = ((LocalFolderTreeItem)results.Data).FullPath;
                // A drive letter is used as is, while a folder gets the entry name appended. For
                // example, with Name "share", "Z:" stays "Z:" but "/mnt" becomes "/mnt/share",
                // joined with the platform's separator.
                if(!mp.EndsWith(':'))
                    mp = System.IO.Path.Combine(mp, newMountInfo.Name);
                newMountInfo.MountPoint = mp;
                // RootPath is set again here, so the entry stays tied to the folder this component
                // was opened for.
                newMountInfo.RootPath = CurrentDir.FullPathName;
                // Any mount point that is not a drive letter is forced to the Local drive type. A
                // drive letter keeps whatever DriveType was already selected.
                if (!newMountInfo.MountPoint.EndsWith(':'))
                    newMountInfo.DriveType = MountDriveType.Local;
            }
            errMsg = "";
        }

        /// <summary>
        /// Toggles the entry's mount state. Mount is awaited, and either way the list is then
        /// rebuilt from the manager, so the button labels and disabled states reflect the new
        /// IsMounted values.
        /// </summary>
        private async Task OnMountButtonClicked(MountInfo mi)
        {
            if(mi.IsMounted)
            {
                MountDataManager.UnMount(mi);
            }
            else
            {
                await MountDataManager.Mount(mi);
            }
            mountInfos = new Dictionary<int, MountInfo>(MountDataManager.GetMountInfos().Where(x => x.Value.RootPath == CurrentDir.FullPathName).Select(x => KeyValuePair.Create(x.Key, x.Value)));
        }

        /// <summary>
        /// Removes the entry and rebuilds the filtered list, so its row disappears on the next
        /// render.
        /// </summary>
        private void OnDeleteButtonClicked(MountInfo mi)
        {
            MountDataManager.RemoveMountInfo(mi);
            mountInfos = new Dictionary<int, MountInfo>(MountDataManager.GetMountInfos().Where(x => x.Value.RootPath == CurrentDir.FullPathName).Select(x => KeyValuePair.Create(x.Key, x.Value)));
        }

        /// <summary>
        /// A non-string value leaves Name null. The mount point is cleared because a folder mount
        /// point was built by appending the old name, so it must be picked again. Until then the
        /// drive-type select is disabled and OnAddMountClicked rejects the add.
        /// </summary>
        private void OnNameChanged(ChangeEventArgs args)
        {
            newMountInfo.Name = args.Value as string;
            newMountInfo.MountPoint = "";
        }
    }
}
