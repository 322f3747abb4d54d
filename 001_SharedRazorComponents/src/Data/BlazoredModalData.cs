/*
 * Builds the modal options used by dialogs, where one flag both stops background clicks from
 * cancelling and hides the close button.
 */
using Blazored.Modal;
using FluentValidation;

namespace SharedRazorComponents.Data
{
    public static class BlazoredModalData
    {
        public static ModalOptions GetModalOptions(bool disableCancel = false)
        {
            return new ModalOptions()
            {
                Class = "blazored-modal-default",
                DisableBackgroundCancel = disableCancel,
                HideCloseButton = disableCancel
            };
        }
    }
}
