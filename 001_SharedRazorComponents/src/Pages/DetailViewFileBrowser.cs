/*
 * Renders the entries of the cascaded FileBrowser as a detail table, with one row per item in
 * orderedSubFiles showing a selection checkbox, an icon, the name, the size and the last write
 * time. Row double-click, drag start, drop and rename editing are passed on to FileBrowser
 * methods. The name elements are captured into FileBrowser.FileNameRefs, keyed by item, so the
 * rename handlers can reach the edited element. Selection is read from each item's IsSelected, and
 * this table changes it only through FileBrowser.FileNameSelected. A plain click on a name opens
 * the item, while a Ctrl or Shift click changes the selection instead.
 */
#pragma warning disable 1591

namespace SharedRazorComponents.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using SharedRazorComponents.Data;
    
    public class DetailViewFileBrowser : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "width: calc(100% - 10px); box-sizing:border-box; margin-left:10px");
            __builder.OpenElement(2, "table");
            __builder.AddAttribute(3, "class", "table table-borderless");
            __builder.AddAttribute(4, "style", "user-select: none");
            // The hidden header row only sets column widths: 5px for the checkbox and 60%, 20% and
            // 20% for name, size and date. Collapsed visibility keeps the widths but shows no
            // header.
            __builder.AddMarkupContent(5, "<thead style=\"visibility:collapse\"><tr><th width=\"5px\"></th>\r\n                <th width=\"60%\"></th>\r\n                <th width=\"20%\"></th>\r\n                <th width=\"20%\"></th></tr></thead>\r\n\r\n        ");
            __builder.OpenElement(6, "tbody");
            // When orderedSubFiles is null, the table and an empty tbody still render, with no
            // rows.
            if (this.FileBrowser.orderedSubFiles != null)
            {
                foreach (var f in this.FileBrowser.orderedSubFiles)
                {
                    __builder.OpenElement(7, "tr");
                    // Each row's style comes from the FileBrowser for that item, so row appearance
                    // is decided there and not here.
                    __builder.AddAttribute(8, "style", this.FileBrowser.GetItemStyle(f));
                    __builder.AddAttribute(9, "draggable", "true");
                    // A double-click anywhere in the row goes to OnFileClicked, the same call a
                    // plain single click on the name makes.
                    __builder.AddAttribute(10, "ondblclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, args => this.FileBrowser.OnFileClicked(f)));
                    // The inline preventDefault on dragover is what lets the browser accept a drop
                    // on this row. Without it, the ondrop handler below would not fire.
                    __builder.AddAttribute(11, "ondragover", "event.preventDefault()");
                    // The drop handler gets the row it landed on as the target, and drag start
                    // passes the row being dragged, so FileBrowser pairs the two.
                    __builder.AddAttribute(12, "ondrop", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, args => this.FileBrowser.HandleDrop(args, f)));
                    __builder.AddAttribute(13, "ondragstart", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, args => this.FileBrowser.HandleDragStart(args, f)));
                    __builder.OpenElement(14, "td");
                    __builder.OpenElement(15, "input");
                    __builder.AddAttribute(16, "id", "fileselect_checkbox");
                    __builder.AddAttribute(17, "style", "margin-right: 10px;");
                    __builder.AddAttribute(18, "type", "checkbox");
                    // The checkbox only shows f.IsSelected. Its onchange ignores the event value
                    // and goes through OnCheckboxValueChanged, so the box shows whatever state
                    // FileNameSelected leaves.
                    __builder.AddAttribute(19, "checked", f.IsSelected);
                    __builder.AddAttribute(20, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ChangeEventArgs>(this, () => OnCheckboxValueChanged(f)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(21, "\r\n                        ");
                    __builder.OpenElement(22, "td");
                    __builder.AddAttribute(23, "id", f.ID);
                    __builder.AddAttribute(24, "class", "row");
                    __builder.OpenElement(25, "span");
                    __builder.AddAttribute(26, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, args => OnFileNameClicked(args, f)));
                    __builder.AddEventPreventDefaultAttribute(27, "onclick", true);
                    __builder.AddAttribute(28, "style", "overflow-wrap: anywhere ");
                    __builder.OpenElement(29, "span");
                    __builder.AddAttribute(30, "style", "margin-right: 10px; margin-left: 10px");
                    // Cloud root entries show an image from ImageSource.GetListModeIcon. Every
                    // other item shows a Font Awesome icon whose class is "far fa-fw " followed by
                    // IconName.
                    if (f.IsCloudRoot)
                    {
                        __builder.OpenElement(31, "img");
                        __builder.AddAttribute(32, "style", "width: 24px");
                        __builder.AddAttribute(33, "src", ImageSource.GetListModeIcon(f));
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(34, "span");
                        __builder.AddAttribute(35, "style", "font-weight:100; color:#4285F4; font-size: 20px");
                        __builder.OpenElement(36, "i");
                        __builder.AddAttribute(37, "class", "far fa-fw " + f.IconName);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                                ");
                    __builder.OpenElement(39, "span");
                    __builder.AddAttribute(40, "class", "filename");
                    // In edit mode the name becomes a contenteditable span. Stopping keyup and
                    // click propagation keeps typing and clicks inside it from reaching the outer
                    // span's OnFileNameClicked and the row handlers.
                    if (f.EditMode)
                    {
                        __builder.OpenElement(41, "span");
                        __builder.AddAttribute(42, "contenteditable", "true");
                        // FileNameRefs[f] is read when the event fires, after the reference
                        // capture below has stored this span.
                        __builder.AddAttribute(43, "onkeyup", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<KeyboardEventArgs>(this, args => this.FileBrowser.OnRenameKeyUp(args, f, this.FileBrowser.FileNameRefs[f])));
                        __builder.AddEventStopPropagationAttribute(44, "onkeyup", true);
                        __builder.AddAttribute(45, "onblur", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<FocusEventArgs>(this, args => this.FileBrowser.OnRenameBlur(args, f, this.FileBrowser.FileNameRefs[f])));
                        __builder.AddEventStopPropagationAttribute(46, "onclick", true);
                        __builder.AddAttribute(47, "style", "margin:0px; width:100%; height:100%;");
                        // Both branches store into the same dictionary entry, so switching modes
                        // replaces FileNameRefs[f] with the span that is rendered now.
                        __builder.AddElementReferenceCapture(48, (__value) => {
                            this.FileBrowser.FileNameRefs[f] = __value;
                        }
                        );
                        __builder.AddContent(49, f.Name);
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(50, "span");
                        __builder.AddAttribute(51, "style", "margin:0px;user-select:none");
                        __builder.AddElementReferenceCapture(52, (__value) => {
                            this.FileBrowser.FileNameRefs[f] = __value;
                        }
                        );
                        __builder.AddContent(53, f.Name);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(54, "\r\n                        ");
                    __builder.OpenElement(55, "td");
                    // The size cell is left empty for directories. For files, the tooltip gives
                    // the exact byte count with group separators, for example 1234567 becomes
                    // "1,234,567 Bytes" in a culture that uses commas, and the cell shows
                    // FormatterTools.ToHString(f.Size, "B").
                    if (f.IsDirectory == false)
                    {
                        __builder.OpenElement(56, "span");
                        __builder.AddAttribute(57, "title", f.Size.ToString("#,0") + " Bytes");
                        __builder.AddContent(58, FormatterTools.ToHString(f.Size, "B"));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(59, "\r\n                        ");
                    __builder.OpenElement(60, "td");
                    __builder.OpenElement(61, "span");
                    // The tooltip includes seconds and the visible text stops at minutes. The "/"
                    // in the visible format is the culture's date separator, so it need not print
                    // as a slash.
                    __builder.AddAttribute(62, "title", f.WriteTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    __builder.AddContent(63, f.WriteTime.ToString("yyyy/MM/dd HH:mm"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998

    /// <summary>
    /// An ancestor FileBrowser cascades itself here. The row list and every handler in this table
    /// go through it.
    /// </summary>
    [CascadingParameter] FileBrowser FileBrowser { get; set; }
    async Task OnCheckboxValueChanged(SelectableItemBase f)
    {
        // Passes the same flags a Ctrl-only click on the name would pass (true, false), with the
        // final argument true.
        await FileBrowser.FileNameSelected(true, false, f, true);
    }
    async Task OnFileNameClicked(MouseEventArgs args, SelectableItemBase f)
    {
        // With Ctrl or Shift held, both modifier flags are passed on, so Shift alone gives (false,
        // true, f, true). Without either, the item is opened, just as a double-click on the row
        // does.
        if (args.CtrlKey || args.ShiftKey)
        {
            await FileBrowser.FileNameSelected(args.CtrlKey, args.ShiftKey, f, true);
        }
        else
        {
            await FileBrowser.OnFileClicked(f);
        }
    }
    }
}
#pragma warning restore 1591
