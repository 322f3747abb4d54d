/*
 * Builds a settings page by reflection: for each name in settingGroups, AddSettingRow reads the
 * matching ServerDataBase property and renders an input chosen by that property's type. Each
 * input's change event goes to SetSetting, which converts the browser value and writes it straight
 * to ServerData, or records a message when conversion fails. Below the settings, a
 * ChangePasswordData form calls CloudDriveSystem.ChangePassword on valid submit and raises
 * PasswordChanged on success. Setting errors and password messages are kept in separate fields, so
 * one never replaces the other.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;

namespace SharedRazorComponents.Pages
{
    /// <summary>
    /// The system settings: every ServerDataBase setting, grouped by area, and the password change.
    /// A setting is saved as soon as its input changes, by setting its property on ServerData.
    /// </summary>
    public class SystemConfig : ComponentBase
    {
        [Parameter] public ServerDataBase ServerData { get; set; }
        [Parameter] public CloudDriveSystemBase CloudDriveSystem { get; set; }
        /// <summary>
        /// Set by SystemSettingsModal with the other services; no setting here needs them.
        /// </summary>
        [Parameter] public MountDataBase MountData { get; set; }
        [Parameter] public LocalFileManagerBase LocalFileManager { get; set; }
        /// <summary>
        /// Raised after CloudDriveSystem accepted a new password.
        /// </summary>
        [Parameter] public EventCallback PasswordChanged { get; set; }

        [Inject] private IStringLocalizer<SystemConfig> L { get; set; }

        /// <summary>
        /// Group title and the ServerDataBase properties shown under it. Each property's name is
        /// also its label key.
        /// </summary>
        private static readonly (string Group, string[] Settings)[] settingGroups =
        {
            ("General", new[] { nameof(ServerDataBase.TempFolder), nameof(ServerDataBase.AutoRefreshFolder), nameof(ServerDataBase.FolderRefreshTimeInSeconds),
                nameof(ServerDataBase.FileNameReplaceRules), nameof(ServerDataBase.AddShareFileDir), nameof(ServerDataBase.AddCompressFileDir),
                nameof(ServerDataBase.KeepOfficeFileHistory), nameof(ServerDataBase.LoadBaiduMap), nameof(ServerDataBase.SaveDataToCloud), nameof(ServerDataBase.UpdateChannel) }),
            ("Transfer and Buffer", new[] { nameof(ServerDataBase.MaxBufferPoolSize), nameof(ServerDataBase.ReadDataEventReadTimeoutInSeconds),
                nameof(ServerDataBase.MaxGlobalDownloadBytesPerSecond), nameof(ServerDataBase.MaxTransferTasks), nameof(ServerDataBase.MaxPreprocessTasks) }),
            ("Hash Files", new[] { nameof(ServerDataBase.EnableCloudFSFile), nameof(ServerDataBase.SaveHashFiles), nameof(ServerDataBase.HashFileMinSizeInMB),
                nameof(ServerDataBase.UploadImageFileAsHash) }),
            ("Memory", new[] { nameof(ServerDataBase.ForceGCOnCloseFile), nameof(ServerDataBase.GCIntervalInMiniSeconds) }),
            ("Cloud115", new[] { nameof(ServerDataBase.Cloud115AttachedFileNum), nameof(ServerDataBase.Cloud115DownloadThreadsPerHost),
                nameof(ServerDataBase.Cloud115ThreadReadLengthInKB), nameof(ServerDataBase.Cloud115TargetDownloadMBPS) }),
            ("Cloud189", new[] { nameof(ServerDataBase.Cloud189DownloadThreads), nameof(ServerDataBase.Cloud189ThreadReadLengthInKB) }),
            ("CloudAliyunDrive", new[] { nameof(ServerDataBase.CloudAliyunDriveDownloadThreads), nameof(ServerDataBase.CloudAliyunDriveThreadReadLengthInKB),
                nameof(ServerDataBase.CloudAliyunDriveKeepAlive) }),
        };

        /// <summary>
        /// Replaced with a new instance after a successful change, which empties the three password
        /// inputs.
        /// </summary>
        private ChangePasswordData changePasswordData = new ChangePasswordData();
        /// <summary>
        /// Shown only by the password form.
        /// </summary>
        private string passwordMsg = "";
        /// <summary>
        /// Shown in the paragraph below all setting groups; an empty string shows nothing.
        /// </summary>
        private string settingMsg = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "min-width:50vw; max-width:100%; max-height:70vh; overflow:auto");
            // Groups and their rows render in the array's order; the group name is also the
            // heading's localizer key.
            foreach (var (group, settings) in settingGroups)
            {
                builder.OpenElement(2, "h5");
                builder.AddContent(3, L[group].Value);
                builder.CloseElement();
                foreach (var name in settings)
                {
                    // Every row uses sequence 4. This is valid because each call is the same
                    // source position in a loop, and AddSettingRow wraps its own numbers in a
                    // region.
                    AddSettingRow(builder, 4, typeof(ServerDataBase).GetProperty(name));
                }
            }
            builder.OpenElement(5, "p");
            builder.AddContent(6, settingMsg);
            builder.CloseElement();

            builder.OpenElement(7, "h5");
            builder.AddContent(8, L["Change Password"].Value);
            builder.CloseElement();
            EditFormBuilder.AddForm(builder, 9, this, changePasswordData, HandleValidPasswordChange, rows =>
            {
                EditFormBuilder.AddInputRow(rows, 0, this, L["Old Password"], changePasswordData.OldPassword, v => changePasswordData.OldPassword = v, () => changePasswordData.OldPassword, true);
                EditFormBuilder.AddInputRow(rows, 1, this, L["New Password"], changePasswordData.NewPassword, v => changePasswordData.NewPassword = v, () => changePasswordData.NewPassword, true);
                EditFormBuilder.AddInputRow(rows, 2, this, L["New Password again"], changePasswordData.NewPasswordAgain, v => changePasswordData.NewPasswordAgain = v, () => changePasswordData.NewPasswordAgain, true);
            }, passwordMsg, L["Change Password"]);
            builder.CloseElement();
        }

        /// <summary>
        /// A checkbox for a bool setting, a number box for int and long, a text box for string.
        /// </summary>
        private void AddSettingRow(RenderTreeBuilder builder, int sequence, PropertyInfo setting)
        {
            bool isBool = setting.PropertyType == typeof(bool);
            // Read on every render, so the input always shows ServerData's current value,
            // including a value kept after a rejected entry.
            var value = setting.GetValue(ServerData);
            // The region gives the row's inner sequence numbers 0–14 their own scope, so they do
            // not collide with this page's outer numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-bottom:5px");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "col-md-6 align-items-center d-flex");
            builder.AddAttribute(5, "for", setting.Name);
            builder.AddContent(6, L[setting.Name].Value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md-6");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "id", setting.Name);
            // A bool gives a checkbox, a string gives a text box, and any other type gives a
            // number box.
            builder.AddAttribute(11, "type", isBool ? "checkbox" : setting.PropertyType == typeof(string) ? "text" : "number");
            if (isBool)
            {
                // The cast is reached only when the property type is bool.
                builder.AddAttribute(12, "checked", (bool)value);
            }
            else
            {
                // Invariant formatting matches the invariant parsing in SetSetting; for example, a
                // long 1048576 renders as "1048576" with no group separators.
                builder.AddAttribute(13, "value", Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            // The lambda captures this row's PropertyInfo. e.Value is a bool from a checkbox and a
            // string from text and number inputs.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSetting(setting, e.Value)));
            // This marks the attribute the onchange handler updates, as @bind does. The renderer's
            // record then follows the user's edits, and the next render's ServerData value is
            // written back to the input.
            builder.SetUpdatesAttributeName(isBool ? "checked" : "value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A number that does not parse or fit leaves the setting as it was; the next render shows
        /// the kept value and a message names the setting.
        /// </summary>
        private void SetSetting(PropertyInfo setting, object value)
        {
            try
            {
                // ChangeType converts the browser value to the property type. For an int property,
                // "42" becomes 42, "abc" raises FormatException, and "3000000000" raises
                // OverflowException. On success the earlier error is cleared.
                setting.SetValue(ServerData, Convert.ChangeType(value, setting.PropertyType, CultureInfo.InvariantCulture));
                settingMsg = "";
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // The setting's localized label is the format argument, so the message names that
                // setting.
                settingMsg = L["Invalid value for {0}", L[setting.Name].Value];
            }
        }

        /// <summary>
        /// Runs only after the ChangePasswordData validator passes. On success the form is
        /// cleared and PasswordChanged raised; on failure the service's message is shown.
        /// </summary>
        private async Task HandleValidPasswordChange()
        {
            // Only the old and new passwords are sent; the repeated entry goes no further than the
            // form's data object.
            var result = await CloudDriveSystem.ChangePassword(changePasswordData.OldPassword, changePasswordData.NewPassword);
            if (result.Success)
            {
                changePasswordData = new ChangePasswordData();
                passwordMsg = L["Password changed"];
                // The form is reset and the message set before PasswordChanged is raised.
                await PasswordChanged.InvokeAsync();
            }
            else
            {
                // The service's error text is used as a localizer key, and a null error becomes
                // the empty key.
                passwordMsg = L[result.ErrorMessage ?? ""];
            }
        }
    }
}
