/*
 * Form models for registration, e-mail login, password change, user-name login and WebDav login,
 * each paired with a FluentValidation validator. Every validator takes
 * IStringLocalizer<RegisterData>, so all messages and field names come from the one resource set
 * for RegisterData.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;

namespace SharedRazorComponents.Data
{
    public class RegisterData
    {

        public string Email { get; set; }
        public string Password { get; set; }
        public string PasswordAgain { get; set; }
    }


    public class RegisterDataValidator : AbstractValidator<RegisterData>
    {
        public RegisterDataValidator(IStringLocalizer<RegisterData> L)
        {
            // Net4xRegex checks the whole address against a regular expression, which is stricter
            // than FluentValidation's default mode, where only an @ that is neither first nor last
            // is required.
            RuleFor(r => r.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.Net4xRegex)
                .WithMessage(L["Need a valid Email address"]);
            // WithName puts the localized label into the default NotEmpty message; NotEmpty
            // rejects null, empty and whitespace-only text.
            RuleFor(r => r.Password).NotEmpty().WithName(L["Password"]);
            // Compares against Password on the same object, with no NotEmpty of its own, so when
            // both are empty this rule passes and only Password's rule fails.
            RuleFor(r => r.PasswordAgain).Equal(x => x.Password).WithMessage(L["Two passwords not identical"]);
        }
    }


    public class LoginData
    {
        public string Email { get; set; }
        public string Password { get; set; }

    }

    public class LoginDataValidator : AbstractValidator<LoginData>
    {
        public LoginDataValidator(IStringLocalizer<RegisterData> L)
        {
            RuleFor(l => l.Email).EmailAddress(FluentValidation.Validators.EmailValidationMode.Net4xRegex)
                .WithMessage(L["Need a valid Email address"]);
            RuleFor(l => l.Password).NotEmpty().WithName(L["Password"]);
        }
    }


    public class ChangePasswordData
    {
        public string OldPassword { get; set; }

        public string NewPassword { get; set; }

        public string NewPasswordAgain { get; set; }
    }

    public class ChangePasswordDataValidator : AbstractValidator<ChangePasswordData>
    {
        public ChangePasswordDataValidator(IStringLocalizer<RegisterData> L)
        {
            RuleFor(c => c.OldPassword).NotEmpty().WithName(L["Old Password"]);
            RuleFor(c => c.NewPassword).NotEmpty().WithName(L["New Password"]);
            // Must equal NewPassword on the same object, and a mismatch is reported with the same
            // localized text as in registration.
            RuleFor(c => c.NewPasswordAgain).Equal(x => x.NewPassword).WithName(L["New Password again"]).WithMessage(L["Two passwords not identical"]);
        }
    }

    public class UserNameLoginData
    {
        public string UserName { get; set; }
        public string Password { get; set; } 
    }

    public class UserNameLoginDataValidator : AbstractValidator<UserNameLoginData>
    {
        public UserNameLoginDataValidator(IStringLocalizer<RegisterData> L)
        {
            // UserName and Password must each be non-null and contain more than whitespace.
            RuleFor(c => c.UserName).NotEmpty().WithName(L["User Name"]);
            RuleFor(c => c.Password).NotEmpty().WithName(L["Password"]);
        }
    }

    public class WebDavLoginData
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class WebDavLoginDataValidator : AbstractValidator<WebDavLoginData>
    {
        public WebDavLoginDataValidator(IStringLocalizer<RegisterData> L)
        {
            // All three fields are required the same way; Host is checked only for content, not
            // for form.
            RuleFor(c => c.Host).NotEmpty().WithName(L["Host"]);
            RuleFor(c => c.UserName).NotEmpty().WithName(L["User Name"]);
            RuleFor(c => c.Password).NotEmpty().WithName(L["Password"]);
        }
    }

}
