/*
 * Checks which form properties the validators reject, resolving each validator from a service
 * provider built the way the library registers its services. One provider is built once and shared
 * by the whole class. Rejected resolves IValidator<T> for the model's type, runs it, and reduces
 * the errors to distinct property names in rule order. Each test then asserts a valid model gives
 * no names and each broken field gives just its own.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents;
using SharedRazorComponents.Data;
using Xunit;

namespace Tests.Ui;

/// <summary>
/// The form validators as the library registers them (Data/UserLogin.cs, ServiceExtensions).
/// </summary>
public class UserLoginValidatorTests
{
    /// <summary>
    /// Static readonly, so the provider is built once and every test resolves its validators from
    /// it.
    /// </summary>
    private static readonly IServiceProvider services = BuildServices();

    private static IServiceProvider BuildServices()
    {
        var collection = new ServiceCollection();
        // Logging and localization are registered next to the library's own services, so the
        // provider also offers those services to its registrations.
        collection.AddLogging();
        collection.AddLocalization();
        collection.AddServiceExtensions();
        return collection.BuildServiceProvider();
    }

    /// <summary>
    /// The properties the registered validator rejects, in rule order.
    /// </summary>
    private static string[] Rejected<T>(T model) =>
        services.GetRequiredService<IValidator<T>>().Validate(model).Errors.Select(e => e.PropertyName).Distinct().ToArray();

    [Fact]
    public void RegisterData_NeedsAnEmailAPasswordAndTheSamePasswordAgain()
    {
        // "a.b.cd" has no '@', so only Email fails. Two empty passwords still equal each other, so
        // only Password fails and PasswordAgain does not.
        Assert.Empty(Rejected(new RegisterData { Email = "a@b.cd", Password = "p", PasswordAgain = "p" }));
        Assert.Equal(new[] { "Email" }, Rejected(new RegisterData { Email = "a.b.cd", Password = "p", PasswordAgain = "p" }));
        Assert.Equal(new[] { "Password" }, Rejected(new RegisterData { Email = "a@b.cd", Password = "", PasswordAgain = "" }));
        // "p" against "q" breaks only the match rule, so PasswordAgain alone is reported.
        Assert.Equal(new[] { "PasswordAgain" }, Rejected(new RegisterData { Email = "a@b.cd", Password = "p", PasswordAgain = "q" }));
    }

    [Fact]
    public void LoginData_NeedsAnEmailAndAPassword()
    {
        Assert.Empty(Rejected(new LoginData { Email = "a@b.cd", Password = "p" }));
        // "a" fails as an email and "" as a password, and both are reported, Email first.
        Assert.Equal(new[] { "Email", "Password" }, Rejected(new LoginData { Email = "a", Password = "" }));
    }

    [Fact]
    public void ChangePasswordData_NeedsBothPasswordsAndTheSameNewPasswordAgain()
    {
        Assert.Empty(Rejected(new ChangePasswordData { OldPassword = "o", NewPassword = "n", NewPasswordAgain = "n" }));
        // The empty new password equals its empty repeat, so only the first two properties fail.
        Assert.Equal(new[] { "OldPassword", "NewPassword" }, Rejected(new ChangePasswordData { OldPassword = "", NewPassword = "", NewPasswordAgain = "" }));
        Assert.Equal(new[] { "NewPasswordAgain" }, Rejected(new ChangePasswordData { OldPassword = "o", NewPassword = "n", NewPasswordAgain = "m" }));
    }

    [Fact]
    public void UserNameLoginData_NeedsAUserNameAndAPassword()
    {
        Assert.Empty(Rejected(new UserNameLoginData { UserName = "u", Password = "p" }));
        // Both an empty string and null count as missing.
        Assert.Equal(new[] { "UserName", "Password" }, Rejected(new UserNameLoginData { UserName = "", Password = null }));
    }

    [Fact]
    public void WebDavLoginData_NeedsAHostAUserNameAndAPassword()
    {
        Assert.Empty(Rejected(new WebDavLoginData { Host = "http://127.0.0.1:1", UserName = "u", Password = "p" }));
        // A default model leaves all three properties unset, and they are reported in Host,
        // UserName, Password order.
        Assert.Equal(new[] { "Host", "UserName", "Password" }, Rejected(new WebDavLoginData()));
    }
}
