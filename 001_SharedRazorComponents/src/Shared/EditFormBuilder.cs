using Blazored.FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared
{
    /// <summary>
    /// The form layout of Login, shared by the register, password change and cloud login forms: an
    /// EditForm checked by the model's registered FluentValidation validator, one labelled row per
    /// input, a message line and a submit button.
    /// </summary>
    internal static class EditFormBuilder
    {
        /// <summary>
        /// onValidSubmit runs only when the validator passes. The region gives the form its own
        /// sequence space.
        /// </summary>
        public static void AddForm(RenderTreeBuilder builder, int sequence, object receiver, object model, Func<Task> onValidSubmit, RenderFragment rows, string message, string submitTitle)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", model);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(receiver, onValidSubmit));
            builder.AddAttribute(3, "style", "font-size: small");
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<FluentValidationValidator>(0);
                form.AddAttribute(1, "DisableAssemblyScanning", true);
                form.CloseComponent();
                form.OpenComponent<ValidationSummary>(2);
                form.CloseComponent();
                form.AddContent(3, rows);
                form.OpenElement(4, "p");
                form.AddContent(5, message);
                form.CloseElement();
                form.OpenElement(6, "button");
                form.AddAttribute(7, "class", "btn btn-primary");
                form.AddAttribute(8, "type", "submit");
                form.AddContent(9, submitTitle);
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// One label and one InputText. field names the model property, so the validator's
        /// messages attach to it.
        /// </summary>
        public static void AddInputRow(RenderTreeBuilder builder, int sequence, object receiver, string label, string value, Action<string> setValue, Expression<Func<string>> field, bool password = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-bottom:25px");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-4 align-items-center d-flex");
            builder.AddContent(5, label);
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-8");
            builder.OpenComponent<InputText>(8);
            builder.AddAttribute(9, "type", password ? "password" : "text");
            builder.AddAttribute(10, "Value", value);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create(receiver, setValue));
            builder.AddAttribute(12, "ValueExpression", field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
