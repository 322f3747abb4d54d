/*
 * Registers the library's services in one call: a scoped BrowserService, the Blazored modal and
 * local-storage services, and one FluentValidation validator per form data type. Components can
 * then inject IValidator<T> for the register, login, WebDAV login and change-password forms.
 */
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Blazored.Modal;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents.Data;


namespace SharedRazorComponents
{

    public static class ServiceExtensions
    {
        public static void AddServiceExtensions(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddScoped<BrowserService>();
            serviceCollection.AddBlazoredModal();
            serviceCollection.AddBlazoredLocalStorage();

            // Transient, so each resolution gets a new validator instance.
            serviceCollection.AddTransient<IValidator<RegisterData>, RegisterDataValidator>();

            serviceCollection.AddTransient<IValidator<LoginData>, LoginDataValidator>();

            serviceCollection.AddTransient<IValidator<UserNameLoginData>, UserNameLoginDataValidator>();
            serviceCollection.AddTransient<IValidator<WebDavLoginData>, WebDavLoginDataValidator>();

            serviceCollection.AddTransient<IValidator<ChangePasswordData>, ChangePasswordDataValidator>();
        }
    }
}
