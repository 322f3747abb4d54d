// Stand-in for the Blazored.Modal package (not served by the NuGet registry here): the container
// that cascades the modal service and shows each open dialog, and the per-dialog instance that the
// dialog's component receives to close itself.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazored.Modal
{
    /// <summary>
    /// Wraps the app: its content gets IModalService as a cascading value, and the open dialogs
    /// are drawn over it.
    /// </summary>
    public class CascadingBlazoredModal : ComponentBase, IDisposable
    {
        [Inject] private IModalService ModalService { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void OnInitialized()
        {
            ((ModalService)ModalService).Changed += OnChanged;
        }

        private void OnChanged() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<IModalService>>(0);
            builder.AddAttribute(1, "Value", ModalService);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(4, ChildContent);
                // The dialogs sit inside the cascade too, so a dialog can open another one.
                foreach (var reference in ((ModalService)ModalService).Modals.ToList())
                {
                    content.OpenComponent<BlazoredModalInstance>(5);
                    content.SetKey(reference);
                    content.AddAttribute(6, "Reference", reference);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        public void Dispose()
        {
            ((ModalService)ModalService).Changed -= OnChanged;
        }
    }

    /// <summary>
    /// One dialog: an overlay, a title bar with a close button, and the component with its
    /// parameters. The component reaches this instance as a cascading parameter.
    /// </summary>
    public class BlazoredModalInstance : ComponentBase
    {
        [Parameter] public ModalReference Reference { get; set; }

        public Task CloseAsync() => CloseAsync(ModalResult.Ok<object>(null));

        public Task CloseAsync(ModalResult modalResult)
        {
            Reference.Dismiss(modalResult);
            return Task.CompletedTask;
        }

        public Task CancelAsync()
        {
            Reference.Dismiss(ModalResult.Cancel());
            return Task.CompletedTask;
        }

        private Task OnBackgroundClicked()
        {
            return Reference.Options.DisableBackgroundCancel == true ? Task.CompletedTask : CancelAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "blazored-modal-container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "blazored-modal-overlay");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackgroundClicked));
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "blazored-modal " + Reference.Options.Class);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "blazored-modal-header");
            builder.OpenElement(9, "h3");
            builder.AddAttribute(10, "class", "blazored-modal-title");
            builder.AddContent(11, Reference.Title);
            builder.CloseElement();
            if (Reference.Options.HideCloseButton != true)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "blazored-modal-close");
                builder.AddAttribute(14, "aria-label", "close");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                builder.AddContent(16, "×");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "blazored-modal-content");
            builder.OpenComponent<CascadingValue<BlazoredModalInstance>>(19);
            builder.AddAttribute(20, "Value", this);
            builder.AddAttribute(21, "IsFixed", true);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent(0, Reference.ComponentType);
                foreach (var parameter in Reference.Parameters)
                    content.AddAttribute(1, parameter.Key, parameter.Value);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
