/*
 * Yes/no prompt shown inside a Blazored modal. It renders Content with a cancel button and a
 * confirm button, whose captions are parameters and are shown without localization. The choice
 * goes back through the modal instance: confirm closes it with Ok("Confirmed"), and cancel cancels
 * it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.Modal;
using Blazored.Modal.Services;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    public class ConfirmPrompt : ComponentBase
    {
        [CascadingParameter] BlazoredModalInstance modal { get; set; }
        [Parameter] public string Title { get; set; } = "Confirm";
        [Parameter] public string Content { get; set; } = "Confirm?";
        [Parameter] public string CancelButtonTitle { get; set; } = "Cancel";
        [Parameter] public string ConfirmButtonTitle { get; set; } = "Confirm";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // question text
            builder.OpenElement(0, "p");
            builder.AddContent(1, Content);
            builder.CloseElement();

            // cancel button
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "style", "float: right");
            builder.AddAttribute(5, "class", "btn btn-info btn-sm");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
            builder.AddContent(7, CancelButtonTitle);
            builder.CloseElement();

            // confirm button
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "style", "float: right; margin-right:10px");
            builder.AddAttribute(11, "class", "btn btn-danger btn-sm");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClicked));
            builder.AddContent(13, ConfirmButtonTitle);
            builder.CloseElement();
        }

        /// <summary>
        /// Callers awaiting the modal result see data "Confirmed" and no cancellation flag.
        /// </summary>
        private async Task OnConfirmClicked()
        {
            await modal.CloseAsync(ModalResult.Ok("Confirmed"));
        }

        /// <summary>
        /// Ends the modal as cancelled, so callers see the Cancelled flag rather than Ok data.
        /// </summary>
        private async Task OnCancelClicked()
        {
            await modal.CancelAsync();
        }

    }
}
