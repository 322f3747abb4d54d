// Stand-in for the Blazored.Modal package (not served by the NuGet registry here): the modal
// service, its options, parameters and results, written from the calls this program makes.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Collections;

namespace Blazored.Modal
{
    public class ModalOptions
    {
        public string Class { get; set; }
        public bool? DisableBackgroundCancel { get; set; }
        public bool? HideCloseButton { get; set; }
    }

    public class ModalParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void Add(string parameterName, object value) => parameters[parameterName] = value;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => parameters.GetEnumerator();
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
        {
            return services.AddScoped<IModalService, ModalService>();
        }
    }
}

namespace Blazored.Modal.Services
{
    public class ModalResult
    {
        public object Data { get; }
        public Type DataType { get; }
        public bool Cancelled { get; }

        private ModalResult(object data, Type dataType, bool cancelled)
        {
            Data = data;
            DataType = dataType;
            Cancelled = cancelled;
        }

        public static ModalResult Ok<T>(T result) => new ModalResult(result, typeof(T), false);

        public static ModalResult Cancel() => new ModalResult(null, null, true);
    }

    public interface IModalReference
    {
        Task<ModalResult> Result { get; }
        void Close();
    }

    public interface IModalService
    {
        IModalReference Show<T>(string title) where T : IComponent;
        IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent;
        IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent;
    }

    /// <summary>
    /// One open dialog: what to render and the task that its close or cancel completes.
    /// </summary>
    public class ModalReference : IModalReference
    {
        private readonly TaskCompletionSource<ModalResult> resultSource = new TaskCompletionSource<ModalResult>();
        private readonly ModalService service;

        internal ModalReference(ModalService service, string title, Type componentType, ModalParameters parameters, ModalOptions options)
        {
            this.service = service;
            Title = title;
            ComponentType = componentType;
            Parameters = parameters ?? new ModalParameters();
            Options = options ?? new ModalOptions();
        }

        public string Title { get; }
        public Type ComponentType { get; }
        public ModalParameters Parameters { get; }
        public ModalOptions Options { get; }
        public Task<ModalResult> Result => resultSource.Task;

        public void Close() => Dismiss(ModalResult.Cancel());

        internal void Dismiss(ModalResult result)
        {
            service.Remove(this);
            resultSource.TrySetResult(result);
        }
    }

    public class ModalService : IModalService
    {
        private readonly List<ModalReference> modals = new List<ModalReference>();

        public IReadOnlyList<ModalReference> Modals => modals;

        /// <summary>
        /// Raised whenever a dialog opens or closes, so the container re-renders.
        /// </summary>
        public event Action Changed;

        public IModalReference Show<T>(string title) where T : IComponent => Show<T>(title, null, null);

        public IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent => Show<T>(title, parameters, null);

        public IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent
        {
            var reference = new ModalReference(this, title, typeof(T), parameters, options);
            modals.Add(reference);
            Changed?.Invoke();
            return reference;
        }

        internal void Remove(ModalReference reference)
        {
            if (modals.Remove(reference))
                Changed?.Invoke();
        }
    }
}
