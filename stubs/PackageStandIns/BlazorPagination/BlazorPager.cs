// Stand-in for the BlazorPagination package (not served by the NuGet registry here): a pager of
// page links and the page of results it walks through.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorPagination
{
    public class PagedResult<T> where T : class
    {
        public int CurrentPage { get; set; }
        public int PageCount { get; set; }
        public int PageSize { get; set; }
        public int RowCount { get; set; }
        public T[] Results { get; set; }
    }

    /// <summary>
    /// Pages are numbered from 1. Shows up to VisiblePages numbers around the current page.
    /// </summary>
    public class BlazorPager : ComponentBase
    {
        [Parameter] public int CurrentPage { get; set; }
        [Parameter] public int PageCount { get; set; }
        [Parameter] public int VisiblePages { get; set; } = 5;
        [Parameter] public bool ShowFirstLast { get; set; }
        [Parameter] public bool ShowPageNumbers { get; set; } = true;
        [Parameter] public string FirstText { get; set; } = "First";
        [Parameter] public string LastText { get; set; } = "Last";
        [Parameter] public string NextText { get; set; } = "Next";
        [Parameter] public string PreviousText { get; set; } = "Previous";
        [Parameter] public Func<int, Task> OnPageChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (PageCount <= 0)
                return;
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "pagination");
            if (ShowFirstLast)
                AddLink(builder, 2, FirstText, 1, CurrentPage > 1);
            AddLink(builder, 3, PreviousText, CurrentPage - 1, CurrentPage > 1);
            if (ShowPageNumbers)
            {
                int first = Math.Max(1, CurrentPage - VisiblePages / 2);
                int last = Math.Min(PageCount, first + VisiblePages - 1);
                first = Math.Max(1, last - VisiblePages + 1);
                for (int page = first; page <= last; page++)
                    AddLink(builder, 4, page.ToString(), page, page != CurrentPage, page == CurrentPage);
            }
            AddLink(builder, 5, NextText, CurrentPage + 1, CurrentPage < PageCount);
            if (ShowFirstLast)
                AddLink(builder, 6, LastText, PageCount, CurrentPage < PageCount);
            builder.CloseElement();
        }

        private void AddLink(RenderTreeBuilder builder, int sequence, string text, int page, bool enabled, bool active = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "page-item" + (active ? " active" : "") + (!enabled && !active ? " disabled" : ""));
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "page-link");
            builder.AddAttribute(4, "href", "javascript:void(0)");
            if (enabled)
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPageChanged?.Invoke(page) ?? Task.CompletedTask));
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
