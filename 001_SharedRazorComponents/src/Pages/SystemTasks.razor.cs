/*
 * Lists TaskManager's tasks in a table, each row with its title, last log and last error and with
 * Stop, Logs and Errors buttons, under a Clear Completed button. The list is read in
 * OnInitialized, again after each stop or clear, and whenever the host calls Refresh; nothing else
 * updates it. Logs and Errors fetch that task's entries into shownTitle and shownLogs, which
 * render as a list under the table until Close sets both to null. Every handler is synchronous, so
 * the re-render that follows a click already shows the result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// The system task table of the Tasks dialog: each task's title, last log and last error, with
    /// stop, logs and errors buttons, and a clear-completed button. The host calls Refresh to
    /// re-read the list.
    /// </summary>
    public class SystemTasks : ComponentBase
    {
        /// <summary>
        /// This must be set: OnInitialized, the handlers and the button lambdas all read it without
        /// a null check.
        /// </summary>
        [Parameter] public CloudDriveSystemTaskManagerBase TaskManager { get; set; }
        [Inject] private IStringLocalizer<SystemTasks> L { get; set; }

        private List<CloudDriveSystemTask> tasks = new List<CloudDriveSystemTask>();
        /// <summary>
        /// The logs or errors of one task, read when its button was clicked and listed below the
        /// table under shownTitle; null shows none.
        /// </summary>
        private string shownTitle;
        /// <summary>
        /// Only shownLogs is tested; while it is null, shownTitle is not shown either.
        /// </summary>
        private List<TaskLog> shownLogs;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-sm btn-secondary");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearCompletedClicked));
            builder.AddContent(3, L["Clear Completed"].Value);
            builder.CloseElement();

            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table");
            builder.OpenElement(6, "thead");
            builder.OpenElement(7, "tr");
            // The last header is empty, heads the button column, and is not passed to the
            // localizer.
            foreach (var title in new[] { "Task", "Last Log", "Last Error", "" })
            {
                builder.OpenElement(8, "th");
                builder.AddContent(9, title == "" ? "" : L[title].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "tbody");
            // Each row reuses sequence numbers 11 to 19 with no key, so the diff matches rows by
            // position in the list.
            foreach (var task in tasks)
            {
                builder.OpenElement(11, "tr");
                builder.OpenElement(12, "td");
                builder.AddContent(13, task.Title);
                builder.CloseElement();
                AddLogCell(builder, 14, task.LastLog);
                AddLogCell(builder, 15, task.LastError);
                builder.OpenElement(16, "td");
                // Each lambda captures its own row's task, because a foreach variable is a new
                // variable on each pass.
                AddButton(builder, 17, L["Stop"], () => OnStopClicked(task));
                // GetLogs and GetErrors run on the click, not at render, so the list shown is a
                // snapshot taken at the click. The title fills {0} with the task's title.
                AddButton(builder, 18, L["Logs"], () => ShowLogs(L["Logs of {0}", task.Title], TaskManager.GetLogs(task)));
                AddButton(builder, 19, L["Errors"], () => ShowLogs(L["Errors of {0}", task.Title], TaskManager.GetErrors(task)));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (shownLogs != null)
            {
                builder.OpenElement(20, "h6");
                builder.AddContent(21, shownTitle);
                builder.CloseElement();
                // Close passes null for both fields, which hides the title, this button and the
                // list.
                AddButton(builder, 22, L["Close"], () => ShowLogs(null, null));
                builder.OpenElement(23, "ul");
                foreach (var log in shownLogs)
                {
                    builder.OpenElement(24, "li");
                    // Each entry shows its date in the current culture's general "G" format,
                    // followed by its message.
                    builder.AddContent(25, $"{log.Date:G} {log.Message}");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// When log is null the cell is left empty so the columns stay aligned. Otherwise the full
        /// date appears as the hover title over the message.
        /// </summary>
        private static void AddLogCell(RenderTreeBuilder builder, int sequence, TaskLog log)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            if (log != null)
            {
                builder.OpenElement(1, "span");
                builder.AddAttribute(2, "title", log.Date.ToString("G"));
                builder.AddContent(3, log.Message);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The receiver is this, so the component re-renders after the plain Action returns.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string title, System.Action onclick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-sm btn-link");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onclick));
            builder.AddContent(3, title);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// This runs before the first render, so the table is never shown with the empty starting
        /// list.
        /// </summary>
        protected override void OnInitialized()
        {
            tasks = TaskManager.GetAllTasks();
        }

        /// <summary>
        /// No event of this component starts a render here, so StateHasChanged is called directly.
        /// The completed task lets the host await the call.
        /// </summary>
        public async Task Refresh()
        {
            tasks = TaskManager.GetAllTasks();
            StateHasChanged();
            await Task.CompletedTask;
        }

        private void ShowLogs(string title, List<TaskLog> logs)
        {
            shownTitle = title;
            shownLogs = logs;
        }

        private void OnStopClicked(CloudDriveSystemTask task)
        {
            // The list is read again at once, so the re-render after the click shows the task as
            // TaskManager now lists it.
            TaskManager.StopTask(task);
            tasks = TaskManager.GetAllTasks();
        }

        private void OnClearCompletedClicked()
        {
            // The list is read again so the table shows what ClearCompleted left.
            TaskManager.ClearCompleted();
            tasks = TaskManager.GetAllTasks();
        }
    }
}
