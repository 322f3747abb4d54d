// Stand-in for the Blazored.FluentValidation package (not served by the NuGet registry here): runs
// the IValidator<T> registered for the EditForm's model and shows its messages.
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation
{
    public class FluentValidationValidator : ComponentBase, IDisposable
    {
        [CascadingParameter] private EditContext CurrentEditContext { get; set; }
        [Inject] private IServiceProvider ServiceProvider { get; set; }
        /// <summary>
        /// This stand-in never scans assemblies: the validator always comes from the services.
        /// </summary>
        [Parameter] public bool DisableAssemblyScanning { get; set; }

        private ValidationMessageStore messages;
        private EditContext subscribed;

        protected override void OnParametersSet()
        {
            if (CurrentEditContext == null)
                throw new InvalidOperationException($"{nameof(FluentValidationValidator)} must be placed inside an EditForm.");
            if (subscribed == CurrentEditContext)
                return;
            Unsubscribe();
            subscribed = CurrentEditContext;
            messages = new ValidationMessageStore(subscribed);
            subscribed.OnValidationRequested += OnValidationRequested;
            subscribed.OnFieldChanged += OnFieldChanged;
        }

        private void OnValidationRequested(object sender, ValidationRequestedEventArgs e)
        {
            messages.Clear();
            foreach (var failure in Validate())
                messages.Add(subscribed.Field(failure.PropertyName), failure.ErrorMessage);
            subscribed.NotifyValidationStateChanged();
        }

        private void OnFieldChanged(object sender, FieldChangedEventArgs e)
        {
            messages.Clear(e.FieldIdentifier);
            foreach (var failure in Validate().Where(f => f.PropertyName == e.FieldIdentifier.FieldName))
                messages.Add(e.FieldIdentifier, failure.ErrorMessage);
            subscribed.NotifyValidationStateChanged();
        }

        private IEnumerable<global::FluentValidation.Results.ValidationFailure> Validate()
        {
            var model = subscribed.Model;
            var validatorType = typeof(IValidator<>).MakeGenericType(model.GetType());
            if (ServiceProvider.GetService(validatorType) is not IValidator validator)
                throw new InvalidOperationException($"No validator is registered for {model.GetType().Name}.");
            return validator.Validate(new ValidationContext<object>(model)).Errors;
        }

        private void Unsubscribe()
        {
            if (subscribed == null)
                return;
            subscribed.OnValidationRequested -= OnValidationRequested;
            subscribed.OnFieldChanged -= OnFieldChanged;
        }

        public void Dispose() => Unsubscribe();
    }
}
