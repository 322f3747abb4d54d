/*
 * Single-button alert for a Blazored modal. It renders Content and a confirm button, passing both
 * texts through the localizer, and clicking the button closes the modal with an Ok result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.Modal;
using Blazored.Modal.Services;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    public class AlertModal:ComponentBase
    {
        [CascadingParameter] BlazoredModalInstance modal { get; set; }
        [Parameter] public string Content { get; set; } = "Alert!";
        [Parameter] public string ConfirmButtonTitle { get; set; } = "Confirm";

        [Inject] IStringLocalizer<AlertModal> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // message text
            builder.OpenElement(0, "p");
            // Content is used as a resource key. IStringLocalizer returns the key itself when no
            // translation exists, so plain text also displays.
            builder.AddContent(1, L[Content].Value);
            builder.CloseElement();

            // confirm button
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "style", "float: right; margin-right:10px");
            builder.AddAttribute(5, "class", "btn btn-danger btn-sm");
            // The event callback targets this component, so the component re-renders after the
            // handler runs.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClicked));
            builder.AddContent(7, L[ConfirmButtonTitle].Value);
            builder.CloseElement();
        }

        private async Task OnConfirmClicked()
        {
            // The Ok payload is the LocalizedString for "Confirmed", not a plain string.
            await modal.CloseAsync(ModalResult.Ok(L["Confirmed"]));
        }


    }
}
