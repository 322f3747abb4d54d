/*
 * Renders a dropdown made of a button and a content panel. The button shows ButtonName and holds a
 * span whose icon class depends on ShowDownButton. The panel holds the caller's ChildContent. Each
 * parameter goes straight into an attribute or into content; only the icon class is computed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedRazorComponents.Shared
{
    public class DropDownItem : ComponentBase
    {
        [Parameter]
        public string ButtonClass { get; set; }
        [Parameter]
        public string ButtonStyle { get; set; }
        [Parameter]
        public string ButtonName { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public bool ShowDownButton { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dropdown");
            builder.AddAttribute(2, "b-9pg6zi63y8");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", ButtonClass);
            builder.AddAttribute(5, "style", ButtonStyle);
            builder.AddAttribute(6, "b-9pg6zi63y8");
            builder.AddContent(7, ButtonName);
            // The span is always rendered. When ShowDownButton is false it gets an empty class, so
            // no icon shows but the element stays in the markup.
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", GetDownButtonClass());
            builder.AddAttribute(10, "b-9pg6zi63y8");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "dropdown-content");
            builder.AddAttribute(14, "b-9pg6zi63y8");
            builder.AddContent(15, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Maps the ShowDownButton flag to the icon's class string. The default of true gives the
        /// sort-down icon.
        /// </summary>
        private string GetDownButtonClass()
        {
            if (ShowDownButton)
            {
                return "fa fa-sort-down";
            }

            return "";
        }

    }
}
