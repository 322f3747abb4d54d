/*
 * Shows a download manager's live figures as a summary line and a table with one row per open
 * file. OnInitializedAsync asks the manager to update its figures once. After that they change
 * only when the host calls Refresh, which updates them and re-renders. BuildRenderTree only reads
 * the manager's properties, so the values shown are those of the last UpdateStatus.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// The download tab of the Tasks dialog: CPU, memory and global speed, and the open files with
    /// their length, buffer in use and download threads. The host calls Refresh to update them.
    /// </summary>
    public class DownloadStatus : ComponentBase
    {
        /// <summary>
        /// Required: BuildRenderTree and both update methods use it without a null check.
        /// </summary>
        [Parameter] public CloudDriveFileDownloadManagerBase DownloadManager { get; set; }
        [Inject] private IStringLocalizer<DownloadStatus> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The format string is the localizer key and the arguments fill it. {0:0.##} gives at
            // most two decimals, so a CPUUsage of 12.345 shows as 12.35 and 7 shows as 7.
            builder.AddContent(1, L["CPU: {0:0.##}%  Memory: {1}  Speed: {2}", DownloadManager.CPUUsage,
                FormatterTools.ToHString(DownloadManager.TotalMemoryUsed, "B"), FormatterTools.ToHString(DownloadManager.GlobalBPS, "B/s")].Value);
            builder.CloseElement();

            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "table");
            builder.OpenElement(4, "thead");
            builder.OpenElement(5, "tr");
            // The header titles are English keys, each translated by the localizer.
            foreach (var title in new[] { "File", "Size", "Buffer", "Threads" })
            {
                builder.OpenElement(6, "th");
                builder.AddContent(7, L[title].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(8, "tbody");
            // Sequence numbers repeat for every row, which the render tree diff accepts for
            // elements built in a loop.
            foreach (var file in DownloadManager.FileList)
            {
                builder.OpenElement(9, "tr");
                builder.OpenElement(10, "td");
                builder.AddContent(11, file.FilePath);
                builder.CloseElement();
                builder.OpenElement(12, "td");
                builder.AddContent(13, FormatterTools.ToHString(file.FileLength, "B"));
                builder.CloseElement();
                builder.OpenElement(14, "td");
                builder.AddContent(15, FormatterTools.ToHString(file.TotalBufferUsed, "B"));
                builder.CloseElement();
                builder.OpenElement(16, "td");
                builder.AddContent(17, file.DownloadThreadCount);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await DownloadManager.UpdateStatus();
        }

        public async Task Refresh()
        {
            await DownloadManager.UpdateStatus();
            // Refresh is called by the host, not by one of this component's event handlers, so
            // nothing else would re-render it.
            StateHasChanged();
        }
    }
}
