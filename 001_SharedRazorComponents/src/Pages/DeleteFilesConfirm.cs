/*
 * Shows the body of a Blazored modal that confirms a file deletion and hands the user's choice
 * back through the cascaded modal instance. When the parent passes canPermanentlyDelete as true, a
 * checkbox bound to permanentlyDelete appears, and checking it adds a warning line. Delete closes
 * the modal with ModalResult.Ok carrying the checkbox value. Cancel cancels the modal instead, so
 * the caller gets a cancelled result with no bool. Every visible string goes through the injected
 * localizer L.
 */
#pragma warning disable 1591

namespace SharedRazorComponents.Pages
{
    using Blazored.Modal;
    using Blazored.Modal.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Localization;
    
    public class DeleteFilesConfirm : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Starts false and is changed only by the checkbox, so when the checkbox is hidden, Delete
        /// always returns false.
        /// </summary>
        private bool permanentlyDelete;

        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "font-size: small");
            // The whole permanent-delete block, checkbox and warning alike, is left out unless the
            // parent sets canPermanentlyDelete.
            if (canPermanentlyDelete)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "style", "color:red");
                __builder.OpenElement(4, "input");
                __builder.AddAttribute(5, "type", "checkbox");
                __builder.AddAttribute(6, "id", "checkbox-logoutclfs");
                // Two-way binding: the bool is formatted into the attribute, and the onchange
                // binder writes the parsed value back into permanentlyDelete, which triggers the
                // re-render that shows or hides the warning below.
                __builder.AddAttribute(7, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(permanentlyDelete));
                __builder.AddAttribute(8, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => permanentlyDelete = __value, permanentlyDelete));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n            ");
                __builder.OpenElement(10, "label");
                __builder.AddAttribute(11, "for", "checkbox-logoutclfs");
                __builder.AddContent(12, L["Permanently Delete"]);
                __builder.CloseElement();
                // Checked again on each render, so the warning follows the checkbox after every
                // change.
                if (permanentlyDelete)
                {
                    __builder.OpenElement(13, "div");
                    __builder.AddContent(14, L["Warning: Permanently deleted files can not be recovered from recycle bin."]);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "style", "margin-top: 20px");
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "style", "float: right");
            __builder.AddAttribute(19, "class", "btn btn-info btn-sm");
            // Both buttons float right in source order, so Cancel ends up rightmost and Delete
            // sits to its left.
            __builder.AddAttribute(20, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnCancelClicked()));
            __builder.AddContent(21, L["Cancel"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n        ");
            __builder.OpenElement(23, "button");
            __builder.AddAttribute(24, "style", "float: right; margin-right:10px");
            __builder.AddAttribute(25, "class", "btn btn-danger btn-sm");
            __builder.AddAttribute(26, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnConfirmClicked()));
            __builder.AddContent(27, L["Delete"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998

    /// <summary>
    /// Supplied by Blazored.Modal when this component is shown as modal content; both handlers
    /// below depend on it.
    /// </summary>
    [CascadingParameter] BlazoredModalInstance modal { get; set; }
    [Parameter] public bool canPermanentlyDelete { get; set; } = false;
    async Task OnConfirmClicked()
    {
        // The modal result carries the checkbox state, so a ticked box closes with Ok(true) and an
        // unticked one with Ok(false).
        await modal.CloseAsync(ModalResult.Ok<bool>(permanentlyDelete));
    }
    async Task OnCancelClicked()
    {
        await modal.CancelAsync();
    }
    /// <summary>
    /// The lookup keys are the English texts themselves, as in L["Delete"].
    /// </summary>
    [Inject] IStringLocalizer<DeleteFilesConfirm> L { get; set; }
    }
}
#pragma warning restore 1591
