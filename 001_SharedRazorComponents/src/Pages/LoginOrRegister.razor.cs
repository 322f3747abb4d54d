using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// Two tabs for a user who is not logged in: the Login form, or a registration that logs in
    /// with the new account at once. Either way LoginComplete receives the user name.
    /// </summary>
    public class LoginOrRegister : ComponentBase
    {
        [Parameter] public EventCallback<string> LoginComplete { get; set; }
        [Parameter] public CloudDriveSystemBase CloudDriveSystem { get; set; }
        [Parameter] public ServerDataBase ServerData { get; set; }
        [Parameter] public MountDataBase MountData { get; set; }

        [Inject] private IStringLocalizer<LoginOrRegister> L { get; set; }

        /// <summary>
        /// "Login" or "Register", as used by the tab buttons.
        /// </summary>
        private string currentTabName = "Login";
        private RegisterData registerData = new RegisterData();
        private string errMsg = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", GetButtonClass("Login"));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => currentTabName = "Login"));
            builder.AddContent(5, L["Login"].Value);
            builder.CloseElement();
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", GetButtonClass("Register"));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => currentTabName = "Register"));
            builder.AddContent(9, L["Register"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "width:100%; padding-top:15px");
            if (currentTabName == "Login")
            {
                builder.OpenComponent<Login>(12);
                // Login's success is forwarded as it is: it carries the email it logged in with.
                builder.AddAttribute(13, "OnLoginSuccess", EventCallback.Factory.Create<string>(this, LoginComplete));
                builder.AddAttribute(14, "CloudDriveSystem", CloudDriveSystem);
                builder.AddAttribute(15, "ServerData", ServerData);
                builder.AddAttribute(16, "MountData", MountData);
                builder.CloseComponent();
            }
            else
            {
                EditFormBuilder.AddForm(builder, 17, this, registerData, HandleValidRegister, rows =>
                {
                    EditFormBuilder.AddInputRow(rows, 0, this, "Email", registerData.Email, v => registerData.Email = v, () => registerData.Email);
                    EditFormBuilder.AddInputRow(rows, 1, this, L["Password"], registerData.Password, v => registerData.Password = v, () => registerData.Password, true);
                    EditFormBuilder.AddInputRow(rows, 2, this, L["Password again"], registerData.PasswordAgain, v => registerData.PasswordAgain = v, () => registerData.PasswordAgain, true);
                }, L[errMsg], L["Register"]);
            }
            builder.CloseElement();
        }

        private string GetButtonClass(string name) => name == currentTabName ? "tablinks active" : "tablinks";

        /// <summary>
        /// Registers, then logs in with the same email and password. A failure of either step
        /// shows its message, used as a localizer key like Login's.
        /// </summary>
        private async Task HandleValidRegister()
        {
            var result = await CloudDriveSystem.Register(registerData.Email, registerData.Password);
            if (result.Success)
            {
                result = await CloudDriveSystem.Login(registerData.Email, registerData.Password);
            }
            if (result.Success)
            {
                await LoginComplete.InvokeAsync(registerData.Email);
            }
            else
            {
                errMsg = result.ErrorMessage ?? "";
            }
        }
    }
}
