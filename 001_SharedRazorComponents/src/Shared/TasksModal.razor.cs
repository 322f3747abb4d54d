/*
 * Shows a tabbed modal for system tasks, downloads and uploads. Each tab button is labelled with a
 * localized string formatted with the matching manager's Count. Only the active tab's child
 * component is rendered, and a reference to it is captured. After the first render, a loop
 * refreshes that active child about once per second and re-renders the modal until Dispose clears
 * the refresh flag. currentTabName alone drives the button styling, which child is rendered and
 * which child the loop refreshes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;

namespace SharedRazorComponents.Shared
{
    public class TasksModal : ComponentBase, IDisposable
    {
        [Inject]
        private IStringLocalizer<TasksModal> L { get; set; }
        [Parameter]
        public CloudDriveSystemTaskManagerBase CloudTaskManager { get; set; }
        [Parameter]
        public CloudDriveFileDownloadManagerBase CloudDownloadManager { get; set; }
        [Parameter]
        public CloudDriveFileUploadManagerBase CloudUploadManager { get; set; }
        /// <summary>
        /// Must equal one of the three switch labels. Any other value renders no child and makes
        /// the loop refresh nothing, though it still re-renders.
        /// </summary>
        private string currentTabName = "SystemTasks";
        /// <summary>
        /// These three fields are filled by component reference capture when their tab's child is
        /// rendered. The loop calls only the one matching currentTabName.
        /// </summary>
        private SystemTasks systemTasks;
        private DownloadStatus downloadStatus;
        private UploadStatus uploadStatus;
        /// <summary>
        /// This flag is checked only at the top of each loop pass. A pass already in progress,
        /// including its delay, finishes after Dispose.
        /// </summary>
        private bool refresh = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:70vw;max-width:100%; height:70vh; overflow:auto");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tab");

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", GetButtonClass("SystemTasks"));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked("SystemTasks")));
            // The localizer indexer with an argument formats the resource string with the count.
            // For example, a Count of 3 is passed as the format argument for the "SystemTasks"
            // entry.
            builder.AddContent(7, L["SystemTasks", CloudTaskManager.Count].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", GetButtonClass("DownloadStatus"));
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked("DownloadStatus")));
            builder.AddContent(12, L["Downloads", CloudDownloadManager.Count].Value);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", GetButtonClass("UploadStatus"));
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked("UploadStatus")));
            builder.AddContent(17, L["Uploads", CloudUploadManager.Count].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n    ");

            builder.OpenElement(19, "div");
            // Each case uses its own block of sequence numbers, so switching tabs replaces the
            // child component rather than reusing it.
            switch (currentTabName)
            {
                case "SystemTasks":
                    builder.OpenComponent<SystemTasks>(20);
                    builder.AddAttribute(21, "TaskManager", CloudTaskManager);
                    builder.AddComponentReferenceCapture(22, value => systemTasks = (SystemTasks)value);
                    builder.CloseComponent();
                    break;
                case "DownloadStatus":
                    builder.OpenComponent<DownloadStatus>(23);
                    builder.AddAttribute(24, "DownloadManager", CloudDownloadManager);
                    builder.AddComponentReferenceCapture(25, value => downloadStatus = (DownloadStatus)value);
                    builder.CloseComponent();
                    break;
                case "UploadStatus":
                    builder.OpenComponent<UploadStatus>(26);
                    builder.AddAttribute(27, "UploadManager", CloudUploadManager);
                    builder.AddComponentReferenceCapture(28, value => uploadStatus = (UploadStatus)value);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // The loop is started only once. The returned task is not awaited, so OnAfterRender
            // returns while the loop keeps running.
            if (!firstRender)
            {
                return;
            }

            RefreshStatus();
        }

        private string GetButtonClass(string name)
        {
            if (name == currentTabName)
            {
                return "tablinks active";
            }

            return "tablinks";
        }

        /// <summary>
        /// Only the tab name changes here. The event callback re-renders the component afterward,
        /// which swaps the child and the active button class.
        /// </summary>
        private void ButtonClicked(string name)
        {
            currentTabName = name;
        }

        public void Dispose()
        {
            refresh = false;
        }

        /// <summary>
        /// Each pass awaits the active child's Refresh, then re-renders so the tab counts update.
        /// It then waits 1000 ms, so the interval is one second plus the time Refresh takes.
        /// </summary>
        protected async Task RefreshStatus()
        {
            while (refresh)
            {
                switch (currentTabName)
                {
                    case "SystemTasks":
                        await systemTasks.Refresh();
                        break;
                    case "DownloadStatus":
                        await downloadStatus.Refresh();
                        break;
                    case "UploadStatus":
                        await uploadStatus.Refresh();
                        break;
                }

                // Re-rendering here updates the counts in the tab labels, which the children's own
                // refresh does not redraw.
                StateHasChanged();
                await Task.Delay(1000);
            }
        }
    }
}
