/*
 * Renders a login form as a hand-built render tree. It has two modes: when CloudDriveSystem
 * already reports a login, it asks only for the password and checks it with PasswordIsValid;
 * otherwise it sends email and password to Login. The full form also offers a cloud-sync checkbox
 * and, when the platform has drive letters and nothing is mounted yet, mount options. Those
 * options write through the property setters into the shared mountInfo and push it to MountData on
 * every change. On success the entered email is handed to OnLoginSuccess, and the inputs get focus
 * after the first render.
 */
using Blazored;
using Blazored.FluentValidation;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    [Route("/login")]
    public class Login : ComponentBase
    {
        /// <summary>
        /// Set from CloudDriveSystem.IsLogin in OnInitialized. When true, the email row and the
        /// cloud-sync and mount block are left out of the render tree, and submit only re-verifies
        /// the password.
        /// </summary>
        private bool isCloudFSLogin = false;
        private LoginData loginData = new LoginData();
        /// <summary>
        /// Always shown through the localizer, so the value doubles as a lookup key, including
        /// error text returned by CloudDriveSystem.Login.
        /// </summary>
        private string errMsg = "";
        /// <summary>
        /// The three backing fields are written directly by OnInitializedAsync, which bypasses the
        /// setters and so does not call SetMountInfo while loading.
        /// </summary>
        private char _selectedDriveLetter;
        private bool _autoMount;
        private MountDriveType _driveType;
        /// <summary>
        /// Stays null until OnInitializedAsync fetches it, and is only fetched when the mount
        /// options will be shown; BuildMountOptions treats null as an empty list.
        /// </summary>
        List<char> availableDriveLetters = null;
        /// <summary>
        /// Null until loaded. The disabled attributes use ?. on it, so a null result yields a null
        /// attribute value.
        /// </summary>
        private MountResult mountResult = null;
        /// <summary>
        /// True only when drive letters exist and the stored mount result reports nothing mounted.
        /// </summary>
        private bool showMountOptions = false;

        private bool hasDriveLetters = false;

        [Parameter]
        public CloudDriveSystemBase CloudDriveSystem { get; set; }

        [Parameter]
        public EventCallback<string> OnLoginSuccess { get; set; }
        [Inject]
        private IStringLocalizer<Login> L { get; set; }

        [Parameter]
        public ServerDataBase ServerData { get; set; }

        [Parameter]
        public MountDataBase MountData { get; set; }

        /// <summary>
        /// Shared by all three setters and by HandleValidSubmit. OnInitializedAsync may replace it
        /// with mountResult.MountInfo, after which the setters change that object.
        /// </summary>
        MountInfo mountInfo = new MountInfo();

        /// <summary>
        /// Choosing 'E', for example, sets MountPoint to "E:" and passes the whole mountInfo to
        /// MountData, if MountData is set.
        /// </summary>
        private char SelectedDriveLetter
        {
            get => _selectedDriveLetter;
            set
            {
                _selectedDriveLetter = value;
                mountInfo.MountPoint = $"{SelectedDriveLetter}:";
                MountData?.SetMountInfo(mountInfo);
            }
        }

        private bool AutoMount
        {
            get => _autoMount;
            set
            {
                _autoMount = value;
                mountInfo.AutoMount = value;
                MountData?.SetMountInfo(mountInfo);

            }
        }
        private MountDriveType DriveType
        {
            get => _driveType;
            set
            {
                _driveType = value;
                mountInfo.DriveType = value;
                MountData?.SetMountInfo(mountInfo);

            }
        }

        [Inject]
        ILocalStorageService localStorage { get; set; }

        /// <summary>
        /// The ChildContent lambda ignores its EditContext and renders BuildFormContent.
        /// HandleValidSubmit runs only after the form's validators accept loginData.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", loginData);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(3, "style", "font-size: small");
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Runs the FluentValidation validator for loginData with assembly scanning disabled;
            // ValidationSummary lists any failures above the fields.
            builder.OpenComponent<FluentValidationValidator>(10);
            builder.AddAttribute(11, "DisableAssemblyScanning", true);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(12);
            builder.CloseComponent();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row");
            builder.AddAttribute(22, "style", "margin-bottom:25px");
            // The email row is skipped in password-only mode, but its outer row div opened above
            // is still emitted and closed after this block.
            if (!isCloudFSLogin)
            {
                builder.AddMarkupContent(23, "<div class=\"col-md-4 align-items-center d-flex\">Email</div>");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "col-md-8");
                builder.OpenComponent<InputText>(27);
                builder.AddAttribute(28, "Value", loginData.Email);
                builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { loginData.Email = value; }));
                builder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => loginData.Email));
                // Captured so OnAfterRenderAsync can move focus to this input.
                builder.AddComponentReferenceCapture(31, reference => { emailInputRef = (InputText)reference; });
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row");
            builder.AddAttribute(42, "style", "margin-bottom:25px");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col-md-4 align-items-center d-flex");
            builder.AddContent(45, (string)L["Password"]);
            builder.CloseElement();
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-md-8");
            builder.OpenComponent<InputText>(49);
            builder.AddAttribute(50, "type", "password");
            builder.AddAttribute(51, "Value", loginData.Password);
            builder.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { loginData.Password = value; }));
            builder.AddAttribute(53, "ValueExpression", (Expression<Func<string>>)(() => loginData.Password));
            builder.AddComponentReferenceCapture(54, reference => { passwordInputRef = (InputText)reference; });
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            if (!isCloudFSLogin)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "col");
                builder.AddAttribute(62, "style", "margin-bottom:25px");
                builder.OpenElement(63, "input");
                builder.AddAttribute(64, "type", "checkbox");
                // Binds two-way to ServerData.SaveDataToCloud, so ServerData must be set whenever
                // the full form is rendered.
                builder.AddAttribute(65, "checked", BindConverter.FormatValue(ServerData.SaveDataToCloud));
                builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => { ServerData.SaveDataToCloud = value; }, ServerData.SaveDataToCloud));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddContent(67, " ");
                builder.AddContent(68, (string)L["Sync user data to Cloud"]);
                // The mount options are rendered inside the same column div as the sync checkbox.
                if (showMountOptions)
                {
                    BuildMountOptions(builder);
                }
                builder.CloseElement();
            }

            builder.OpenElement(120, "p");
            builder.AddContent(121, (string)L[errMsg]);
            builder.CloseElement();
            builder.OpenElement(122, "button");
            builder.AddAttribute(123, "class", "btn btn-primary");
            builder.AddAttribute(124, "type", "submit");
            builder.AddContent(125, (string)L["Login"]);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers 70 to 99, which fall between the caller's 68 and 120, so the
        /// caller's source order stays ascending. The three controls are disabled once mountResult
        /// reports a mount.
        /// </summary>
        private void BuildMountOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style", "font-size: small;");
            builder.OpenElement(72, "span");
            builder.AddContent(73, (string)L["Auto Mount"]);
            builder.AddMarkupContent(74, ": ");
            builder.OpenElement(75, "input");
            builder.AddAttribute(76, "type", "checkbox");
            builder.AddAttribute(77, "disabled", mountResult?.IsMounted);
            builder.AddAttribute(78, "checked", BindConverter.FormatValue(AutoMount));
            builder.AddAttribute(79, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => { AutoMount = value; }, AutoMount));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();

            builder.AddMarkupContent(80, " ");
            builder.AddContent(81, (string)L["Drive Type"]);
            builder.AddMarkupContent(82, ": ");
            builder.OpenElement(83, "select");
            builder.AddAttribute(84, "disabled", mountResult?.IsMounted);
            builder.AddAttribute(85, "value", BindConverter.FormatValue<MountDriveType>(DriveType));
            builder.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder<MountDriveType>(this, value => { DriveType = value; }, DriveType));
            builder.SetUpdatesAttributeName("value");
            // Each MountDriveType value becomes an option whose label is localized by the enum
            // name.
            foreach (object driveType in Enum.GetValues(typeof(MountDriveType)))
            {
                builder.OpenElement(87, "option");
                builder.AddAttribute(88, "value", driveType);
                builder.AddContent(89, (string)L[driveType.ToString()]);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(90, " ");
            builder.AddContent(91, (string)L["Select Drive"]);
            builder.AddMarkupContent(92, ": ");
            builder.OpenElement(93, "select");
            builder.AddAttribute(94, "disabled", mountResult?.IsMounted);
            builder.AddAttribute(95, "value", BindConverter.FormatValue<char>(SelectedDriveLetter));
            builder.AddAttribute(96, "onchange", EventCallback.Factory.CreateBinder<char>(this, value => { SelectedDriveLetter = value; }, SelectedDriveLetter));
            builder.SetUpdatesAttributeName("value");
            // A null list renders an empty select.
            foreach (char letter in availableDriveLetters ?? new List<char>())
            {
                builder.OpenElement(97, "option");
                builder.AddAttribute(98, "value", letter);
                builder.AddContent(99, letter);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A failed check stores an error key in errMsg, which shows on the re-render after the
        /// handler finishes. In password-only mode the email sent to OnLoginSuccess is the UserName
        /// copied in OnInitialized.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            bool success = false;
            if (isCloudFSLogin)
            {
                if (await CloudDriveSystem.PasswordIsValid(loginData.Password))
                {
                    success = true;
                }
                else
                {
                    errMsg = "Wrong password";
                }
            }
            else
            {
                var result = await CloudDriveSystem.Login(loginData.Email, loginData.Password);
                if (result.Success)
                {
                    success = true;                    
                    // Mounts only when the mount options were offered and auto mount is checked.
                    // MountPoint is rebuilt from the selected letter here because a letter set
                    // during initialization never went through the setter.
                    if (showMountOptions && AutoMount)
                    {
                        mountInfo.MountPoint = $"{SelectedDriveLetter}:";
                        await MountData.Mount(mountInfo);
                    }
                }
                else
                {
                    errMsg = result.ErrorMessage;
                }
            }
            if (success)
            {
                await OnLoginSuccess.InvokeAsync(loginData.Email);
            }
            return;

        }

        /// <summary>
        /// Runs before OnInitializedAsync, so the mode is known before mount state loads.
        /// CloudDriveSystem must be set.
        /// </summary>
        protected override void OnInitialized()
        {
            isCloudFSLogin = CloudDriveSystem.IsLogin;
            if (isCloudFSLogin)
            {
                loginData.Email = CloudDriveSystem.UserName;
            }
        }
        protected override async Task OnInitializedAsync()
        {
            // Without drive letters nothing more is loaded: mountInfo keeps its default instance
            // and the mount options stay hidden.
            hasDriveLetters = MountData.HasDriveLetters();
            if (hasDriveLetters)
            {
                mountResult = await MountData.GetMountResult();
                // An existing mount hides the options, so its settings are not loaded into the
                // form.
                showMountOptions = !mountResult.IsMounted;
                if (showMountOptions)
                {
                    mountInfo = mountResult.MountInfo;
                    availableDriveLetters = await MountData.GetAvailableDriveLetters();
                    if (!string.IsNullOrEmpty(mountInfo.MountPoint))
                    {
                        // A saved "E:" gives 'E'. With no saved mount point, the first available
                        // letter is used, or a space if the list is empty.
                        _selectedDriveLetter = mountInfo.MountPoint[0];
                    }
                    else
                    {
                        _selectedDriveLetter = availableDriveLetters.Count > 0 ? availableDriveLetters[0] : ' ';
                    }

                    _autoMount = mountInfo.AutoMount;
                    _driveType = mountInfo.DriveType;
                }              
            }
        }

        /// <summary>
        /// Filled by reference capture during render. The email reference stays null in
        /// password-only mode because that input is never rendered.
        /// </summary>
        InputText emailInputRef;
        InputText passwordInputRef;

        /// <summary>
        /// The inputs' element references are set only after rendering, so focus waits for the
        /// first render. In password-only mode the email input is never rendered, so only the
        /// password reference is used.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (isCloudFSLogin)
                {
                    await passwordInputRef.Element!.Value.FocusAsync();
                }
                else
                {
                    await emailInputRef.Element!.Value.FocusAsync();                    
                }
            }
        }
    }
}
