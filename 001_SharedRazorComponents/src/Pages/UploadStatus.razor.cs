/*
 * Renders a Blazor view of upload tasks. It shows a header with total and filtered counts, a
 * filter box, bulk action buttons, and a paged table with a pager above and below it. GetData is
 * the only load path. It asks UploadManager for one page of tasks that match the filter, stores
 * the totals and the page's list, and wraps them in the PagedResult that the table and pagers
 * render. GetData runs on initialisation, on each filter keystroke, on a page change and through
 * the public Refresh. The bulk buttons call the manager directly, and Clear and Cancel All first
 * ask for confirmation in a modal.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using BlazorPagination;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    public class UploadStatus : ComponentBase
    {
        [CascadingParameter] public IModalService modal { get; set; }
        [Parameter] public CloudDriveFileUploadManagerBase UploadManager { get; set; }
        [Inject] private IStringLocalizer<UploadStatus> L { get; set; }
        /// <summary>
        /// Both counts start at -1 to mean "not loaded yet", and the header shows no numbers while
        /// count is below 0. After a load, totalCount holds all tasks and count holds the tasks
        /// that match the filter.
        /// </summary>
        int count = -1;
        int totalCount = -1;

        /// <summary>
        /// This and the flags below read uploadTasks, which holds only the current page, so they
        /// reflect the visible tasks. Clear shows when any status contains "FatalError", which is a
        /// case-sensitive match.
        /// </summary>
        private bool showClear
        {
            get
            {
                if (uploadTasks != null)
                {
                    return uploadTasks.Where(x => x.Status.Contains("FatalError")).Count() > 0;
                }
                return false;
            }
        }

        private bool showCancelAll
        {
            get
            {
                return uploadTasks != null && uploadTasks.Count > 0;
            }
        }

        /// <summary>
        /// Pause All shows when any task's status is not exactly "Pause".
        /// </summary>
        private bool showPauseAll
        {
            get
            {
                if (uploadTasks != null)
                {
                    return uploadTasks.Where(x => x.Status != "Pause").Count() > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Resume All shows when at least one task's status is exactly "Pause".
        /// </summary>
        private bool showResumeAll
        {
            get
            {
                if (uploadTasks != null)
                {
                    return uploadTasks.Where(x => x.Status == "Pause").Count() > 0;
                }
                return false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "span");
            builder.AddContent(2, (string)L["Total/Filtered: "]);
            builder.CloseElement();
            if (count >= 0)
            {
                // With 120 tasks and 30 matching the filter, the header reads "120/30". When no
                // filter narrows the list, it shows just 120.
                if (count == totalCount)
                {
                    builder.AddContent(3, totalCount);
                }
                else
                {
                    builder.AddContent(4, $"{totalCount}/{count}");
                }
            }
            builder.OpenElement(5, "span");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "placeholder", "Filter");
            // oninput updates the filter and reloads the list on each keystroke, and onchange
            // binds it again on blur.
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async ui => { filter = (string)ui.Value; await GetData(); }));
            builder.AddAttribute(9, "value", BindConverter.FormatValue(filter));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => filter = value), filter));
            // This marks value as updated by the browser, as @bind does, so the renderer's diffing
            // allows for what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // Each button gets its own sequence number from 11 to 14, and AddToolButton wraps its
            // content in a region so that its inner numbering can restart at 0 without clashing.
            AddToolButton(builder, 11, showClear, (string)L["Clear"], EventCallback.Factory.Create<MouseEventArgs>(this, OnClearFatalClicked));
            AddToolButton(builder, 12, showCancelAll, (string)L["Cancel All"], EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelAllTasksClicked));
            AddToolButton(builder, 13, showPauseAll, (string)L["Pause All"], EventCallback.Factory.Create<MouseEventArgs>(this, OnPauseAllTasksClicked));
            AddToolButton(builder, 14, showResumeAll, (string)L["Resume All"], EventCallback.Factory.Create<MouseEventArgs>(this, OnResumeAllTasksClicked));
            builder.CloseElement();

            // Until a load succeeds, _data is null and AddPager adds no pager.
            AddPager(builder, 15);

            builder.OpenElement(16, "table");
            builder.AddAttribute(17, "class", "table");
            builder.OpenElement(18, "thead");
            builder.OpenElement(19, "tr");
            // Each loop pass reuses the same sequence numbers, as Blazor expects for a single
            // position in the source. The same holds for the rows below.
            foreach (var title in new[] { "File", "Size", "Uploaded", "Status", "Message" })
            {
                builder.OpenElement(20, "th");
                builder.AddContent(21, (string)L[title]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // The body rows appear only once a load has succeeded. Until then the table shows
            // headers only.
            if (_data != null)
            {
                builder.OpenElement(22, "tbody");
                foreach (var task in _data.Results)
                {
                    builder.OpenElement(23, "tr");
                    builder.OpenElement(24, "td");
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "title", task.FullPathName);
                    // The cell shows only the file name, and the full path is in the tooltip.
                    builder.AddContent(27, Path.GetFileName(task.FullPathName));
                    builder.CloseElement();
                    builder.CloseElement();
                    AddSizeCell(builder, 28, task.Size);
                    AddSizeCell(builder, 29, task.TransferedBytes);
                    builder.OpenElement(30, "td");
                    builder.AddContent(31, task.Status);
                    builder.CloseElement();
                    builder.OpenElement(32, "td");
                    builder.AddContent(33, task.ErrorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // A second pager with the same state sits below the table.
            AddPager(builder, 34);
        }

        private static void AddToolButton(RenderTreeBuilder builder, int sequence, bool visible, string title, EventCallback<MouseEventArgs> onclick)
        {
            // A hidden button adds nothing to the tree, not even an empty region.
            if (!visible)
            {
                return;
            }
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "onclick", onclick);
            builder.AddContent(3, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void AddSizeCell(RenderTreeBuilder builder, int sequence, long bytes)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.OpenElement(1, "span");
            // The tooltip shows the exact byte count, so 1234567 shows as "1,234,567 Bytes" under
            // a culture that uses commas. The cell text comes from FormatterTools.ToHString.
            builder.AddAttribute(2, "title", bytes.ToString("#,#0") + " Bytes");
            builder.AddContent(3, FormatterTools.ToHString(bytes, "B"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddPager(RenderTreeBuilder builder, int sequence)
        {
            if (_data == null)
            {
                return;
            }
            builder.OpenRegion(sequence);
            builder.OpenComponent<BlazorPager>(0);
            builder.AddAttribute(1, "CurrentPage", _data.CurrentPage);
            builder.AddAttribute(2, "PageCount", _data.PageCount);
            builder.AddAttribute(3, "VisiblePages", 10);
            builder.AddAttribute(4, "ShowFirstLast", true);
            builder.AddAttribute(5, "ShowPageNumbers", true);
            builder.AddAttribute(6, "FirstText", "«");
            builder.AddAttribute(7, "LastText", "»");
            builder.AddAttribute(8, "NextText", "›");
            builder.AddAttribute(9, "PreviousText", "‹");
            // A page change stores the new 1-based page and then reloads, so GetData always
            // fetches the page the pager reports.
            builder.AddAttribute(10, "OnPageChanged", (Func<int, Task>)(async e =>
            {
                _page = e;
                await GetData();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The first load happens before the first render, so the first render normally shows
            // data.
            await GetData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
        }


        /// <summary>
        /// This is the current page's tasks as the manager returned them. The table reads the same
        /// tasks through _data.
        /// </summary>
        private List<CloudDriveFileUploadInfo> uploadTasks;
        /// <summary>
        /// _data stays null until GetData succeeds, and both the pagers and the table body check
        /// it.
        /// </summary>
        private PagedResult<CloudDriveFileUploadInfo> _data;

        private async Task GetData()
        {
            // Any exception from the manager is swallowed here, so the previous counts, page and
            // data stay in place.
            try
            {
                (totalCount, count, uploadTasks) = UploadManager.GetUploadTasks(_pageSize, _page - 1, filter);
                // With 101 matching tasks and 50 per page, Ceiling(2.02) gives 3 pages. A count of
                // 0 gives 0 pages.
                var pc = (int)(Math.Ceiling(count / (double)_pageSize));
                // If the filter shrinks the result, the current page is clamped to the last page,
                // and to page 1 when there are 0 pages.
                if (pc < _page) _page = Math.Max(pc, 1);
                _data = new PagedResult<CloudDriveFileUploadInfo>()
                {
                    CurrentPage = _page,
                    PageSize = _pageSize,
                    RowCount = count,
                    PageCount = pc,
                    Results = uploadTasks.ToArray()
                };
                // This is the method's only await, and it finishes at once.
                await Task.CompletedTask;
            }
            catch { }
        }

        /// <summary>
        /// _page starts on the first page, and each page holds 50 rows. The filter starts empty and
        /// is passed to the manager as typed.
        /// </summary>
        private int _page = 1;
        private int _pageSize = 50;
        private string filter = "";


        /// <summary>
        /// Public so the host can reload the list, for example on a timer or after a task changes.
        /// It reloads and renders on the renderer's context, whatever thread calls it.
        /// </summary>
        public async Task Refresh()
        {
            // StateHasChanged is needed because a call from outside an event handler would not
            // re-render the component on its own.
            await InvokeAsync(async () => { await GetData(); StateHasChanged(); });
        }

        private async Task OnClearFatalClicked()
        {
            // The modal service comes from a cascading parameter. ClearFatalTasks runs only when
            // the user confirms.
            ModalParameters p = new ModalParameters();
            p.Add("Content", L["Confirm to clear fatal errored task(s)?"].ToString());
            p.Add("ConfirmButtonTitle", L["Clear"].ToString());
            p.Add("CancelButtonTitle", L["No"].ToString());
            var dlg = modal.Show<ConfirmPrompt>(L["Confirm to clear"].ToString(), p, BlazoredModalData.GetModalOptions(false));
            var result = await dlg.Result;
            if (!result.Cancelled)
            {
                UploadManager.ClearFatalTasks();
            }
        }
        private async Task OnCancelAllTasksClicked()
        {
            // Same confirmation flow as Clear. CancelAllTasks runs only if the dialog is not
            // cancelled.
            ModalParameters p = new ModalParameters();
            p.Add("Content", L["Confirm to cancel all tasks?"].ToString());
            p.Add("ConfirmButtonTitle", L["Confirm"].ToString());
            p.Add("CancelButtonTitle", L["No"].ToString());
            var dlg = modal.Show<ConfirmPrompt>(L["Confirm to cancel"].ToString(), p, BlazoredModalData.GetModalOptions(false));
            var result = await dlg.Result;
            if (!result.Cancelled)
            {
                UploadManager.CancelAllTasks();
            }
        }

        /// <summary>
        /// Pause All and Resume All act at once, with no confirmation.
        /// </summary>
        private void OnPauseAllTasksClicked()
        {
            UploadManager.PauseAllTasks();
        }
        private void OnResumeAllTasksClicked()
        {
            UploadManager.ResumeAllTasks();
        }
    }
}
