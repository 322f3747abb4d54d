/*
 * Shows a table of the handler's product, version, OS and runtime details, followed by the CPU,
 * memory and uptime from the last running-state read, and buttons that check for an update,
 * install it and restart the service. OnInitializedAsync reads the state once and then starts a
 * loop. The loop re-reads the state on each three-second tick and re-renders, until Dispose
 * disposes the timer. Every button goes through Run, which keeps the buttons disabled while the
 * action runs and turns any exception into the message line. Restart first asks for confirmation
 * in a modal from the cascading modal service.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// Product, versions, OS and runtime, the running state (re-read every few seconds while
    /// shown), and the update and restart actions of SystemStatusHandler.
    /// </summary>
    public class SystemStatus : ComponentBase, IDisposable
    {
        /// <summary>
        /// OnRestartClicked uses this to ask for confirmation; App supplies it through
        /// CascadingBlazoredModal.
        /// </summary>
        [CascadingParameter] public IModalService modal { get; set; }
        /// <summary>
        /// This must be set: BuildRenderTree, OnInitializedAsync and the handlers all read it
        /// without a null check.
        /// </summary>
        [Parameter] public SystemStatusBase SystemStatusHandler { get; set; }
        [Inject] private IStringLocalizer<SystemStatus> L { get; set; }

        /// <summary>
        /// WaitForNextTickAsync returns false once this timer is disposed, and that is how Dispose
        /// ends RefreshRunningState.
        /// </summary>
        private readonly PeriodicTimer refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(3));
        /// <summary>
        /// This is null until the first read in OnInitializedAsync completes. The first render
        /// comes before that, so the CPU, memory and uptime rows are left out of it.
        /// </summary>
        private RunState runState;
        /// <summary>
        /// Set when the last check succeeded, so "no update" is said only after a successful check.
        /// </summary>
        private bool updateChecked = false;
        /// <summary>
        /// AddButton passes this as the disabled attribute of every button, so no second action can
        /// be started from here while one runs.
        /// </summary>
        private bool busy = false;
        private string msg = "";

        /// <summary>
        /// The sequence numbers are fixed per call site so the diff can match frames across
        /// renders. AddRow and AddButton open a region at their number, so their inner numbers can
        /// restart at 0 without clashing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table");
            builder.OpenElement(2, "tbody");
            AddRow(builder, 3, "Product", SystemStatusHandler.Product);
            AddRow(builder, 4, "Version", SystemStatusHandler.ProductVersion);
            AddRow(builder, 5, "CloudAPI Version", SystemStatusHandler.CloudAPIVersion);
            AddRow(builder, 6, "OS", SystemStatusHandler.OSInfo);
            AddRow(builder, 7, "Runtime", SystemStatusHandler.RuntimeVersion);
            if (runState != null)
            {
                // The "0.##" format keeps at most two decimals: 12.5 shows as "12.5%" and 7 shows
                // as "7%".
                AddRow(builder, 8, "CPU", $"{runState.CPUUsage:0.##}%");
                AddRow(builder, 9, "Memory", FormatterTools.ToHString(runState.MemUsage, "B"));
                // The dot and colons are escaped because TimeSpan custom formats need literals
                // escaped. One day, 2 hours, 3 minutes and 4 seconds shows as "1.02:03:04".
                AddRow(builder, 10, "Uptime", runState.Uptime.ToString(@"d\.hh\:mm\:ss"));
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "p");
            // HasUpdate is tested first, so a found update always shows its version. "No update
            // available" appears only after a check that threw nothing.
            if (SystemStatusHandler.HasUpdate)
            {
                builder.AddContent(12, L["New version available: {0}", SystemStatusHandler.NewVersion].Value);
            }
            else if (updateChecked)
            {
                builder.AddContent(13, L["No update available"].Value);
            }
            builder.CloseElement();
            builder.OpenElement(14, "p");
            builder.AddContent(15, msg);
            builder.CloseElement();

            AddButton(builder, 16, "btn btn-primary btn-sm", L["Check Update"], OnCheckUpdateClicked);
            if (SystemStatusHandler.HasUpdate)
            {
                AddButton(builder, 17, "btn btn-success btn-sm", L["Update Now"], OnUpdateClicked);
            }
            AddButton(builder, 18, "btn btn-danger btn-sm", L["Restart"], OnRestartClicked);
        }

        private void AddRow(RenderTreeBuilder builder, int sequence, string title, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "th");
            builder.AddContent(2, L[title].Value);
            builder.CloseElement();
            builder.OpenElement(3, "td");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, Func<Task> onclick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "style", "margin-right:10px");
            builder.AddAttribute(3, "disabled", busy);
            // The receiver is this, so the component re-renders after the handler, and that is how
            // changes to busy and msg reach the page.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onclick));
            builder.AddContent(5, title);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The first read completes before the loop starts, so the loop's first read comes about
        /// three seconds later.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            runState = await SystemStatusHandler.GetRunningState();
            // Not awaited: the loop re-reads the state until Dispose stops the timer.
            _ = RefreshRunningState();
        }

        private async Task RefreshRunningState()
        {
            while (await refreshTimer.WaitForNextTickAsync())
            {
                runState = await SystemStatusHandler.GetRunningState();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Without this the loop would keep reading and re-rendering after the component is gone.
        /// </summary>
        public void Dispose()
        {
            refreshTimer.Dispose();
        }

        /// <summary>
        /// Runs one action with the buttons disabled. A failure, such as an unreachable update
        /// server, is shown as its message.
        /// </summary>
        private async Task Run(Func<Task> action)
        {
            // msg is cleared before the action runs, so an empty msg afterwards means the action
            // threw nothing.
            busy = true;
            msg = "";
            try
            {
                await action();
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            finally
            {
                // The buttons are enabled again whether the action returned or threw.
                busy = false;
            }
        }

        private async Task OnCheckUpdateClicked()
        {
            await Run(SystemStatusHandler.CheckUpdate);
            // A failed check sets this false, so it hides "No update available" even when an
            // earlier check succeeded.
            updateChecked = msg == "";
        }

        private async Task OnUpdateClicked()
        {
            await Run(SystemStatusHandler.DoUpdate);
        }

        /// <summary>
        /// Restarts only after the user confirms in the modal.
        /// </summary>
        private async Task OnRestartClicked()
        {
            // Blazored.Modal matches these keys to ConfirmPrompt's parameters by name.
            ModalParameters p = new ModalParameters();
            p.Add("Content", L["Confirm to restart the service?"].ToString());
            p.Add("ConfirmButtonTitle", L["Restart"].ToString());
            p.Add("CancelButtonTitle", L["No"].ToString());
            var dlg = modal.Show<ConfirmPrompt>(L["Confirm to restart"].ToString(), p, BlazoredModalData.GetModalOptions(false));
            // This waits until the modal closes. Cancelled marks a refusal, and the service is
            // then left running.
            var result = await dlg.Result;
            if (!result.Cancelled)
            {
                await Run(SystemStatusHandler.RestartService);
            }
        }
    }
}
