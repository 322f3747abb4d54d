/*
 * Renders the logout confirmation directly with a RenderTreeBuilder: a checkbox bound to
 * logoutCloudFS, then Cancel and Logout buttons. The checkbox state lives only in this component
 * and is read at the moment Logout is clicked, so the returned bool is whatever the box shows
 * then. The component must be opened through the modal service so that the BlazoredModalInstance
 * it closes cascades in.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CloudDriveService.ModalPages
{
    /// <summary>
    /// Asks to confirm the logout. It closes with Ok(bool), where the bool says whether the
    /// account's session on the service ends too, or cancels the modal.
    /// </summary>
    public class Logout : ComponentBase
    {
        /// <summary>
        /// False until the user ticks the box, so clicking Logout without touching it returns
        /// Ok(false).
        /// </summary>
        private bool logoutCloudFS;

        [CascadingParameter] BlazoredModalInstance modal { get; set; }
        [Inject] IStringLocalizer<Logout> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "font-size: small");
            builder.OpenElement(2, "div");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "id", "checkbox-logoutclfs");
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(logoutCloudFS));
            // CreateBinder writes the checkbox's new value back into logoutCloudFS on change.
            // Together with SetUpdatesAttributeName("checked") it forms the two-way binding that
            // @bind on a checkbox compiles to.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, value => logoutCloudFS = value, logoutCloudFS));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(8, " ");
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "for", "checkbox-logoutclfs");
            builder.AddContent(11, L["Also log out of the account service"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "margin-top: 20px");
            builder.OpenElement(14, "button");
            // Both buttons float right, so the first one, Cancel, sits at the far right and Logout
            // lands to its left, 10px apart.
            builder.AddAttribute(15, "style", "float: right");
            builder.AddAttribute(16, "class", "btn btn-info btn-sm");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modal.CancelAsync()));
            builder.AddContent(18, L["Cancel"]);
            builder.CloseElement();
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "style", "float: right; margin-right:10px");
            builder.AddAttribute(21, "class", "btn btn-danger btn-sm");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modal.CloseAsync(ModalResult.Ok<bool>(logoutCloudFS))));
            builder.AddContent(23, L["Logout"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
