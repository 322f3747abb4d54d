/*
 * Draws the application's top navigation bar by building its render tree by hand, then keeps its
 * badges current. While the user is signed in, AuthorizeView shows buttons for the mount, share,
 * task, status, settings and logout views, and each click is handed on to the cascaded MainLayout.
 * Otherwise it shows a single login button. After the first render, a polling loop reads the task
 * count and the two notice flags from MainLayout. It re-renders only when one of them changes, and
 * it stops once Dispose clears the refresh flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CloudDriveService.Shared;

/// <summary>
/// The top navigation menu for CloudDirve
/// </summary>
public class TopNavMenu : ComponentBase, IDisposable {
    /// <summary>
    /// Keeps the polling loop in RefreshStatus alive; Dispose sets it to false, and the loop exits
    /// at its next check, up to two seconds later.
    /// </summary>
    private bool refresh = true;
    private int taskCount;
    /// <summary>
    /// The last* fields hold the values from the previous poll, so the loop can tell when something
    /// changed and re-render only then.
    /// </summary>
    private int lastTaskCount = 0;
    private bool hasNotifies;
    private bool lastHasNotifies = false;
    private bool hasSettingsNotifies;
    private bool lastSettingsNotifies = false;

    /// <summary>
    /// Starts true, so the menu begins collapsed; ToggleNavMenu flips it, and NavMenuCssClass turns
    /// it into "collapse" or null.
    /// </summary>
    private bool collapseNavMenu = true;


    /// <summary>
    /// Main layout
    /// </summary>
    [CascadingParameter] private MainLayout MainLayout { get; set; }

    /// <summary>
    /// Collaspe menu
    /// </summary>
    private string NavMenuCssClass => collapseNavMenu ? "collapse" : null;

    /// <summary>
    /// Render the navigation bar.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // The sequence numbers are fixed literals tied to each call site, not counters, so
        // Blazor's diff can match elements between renders. Those inside the fragments carry on
        // from the outer ones, and conditional blocks keep their numbers whether or not they
        // render.
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar navbar-expand-lg navbar-dark");
        builder.AddAttribute(2, "style", "background-image: linear-gradient(180deg, rgb(5, 39, 103) 0%, #3a0647 70%);width:100%");

        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "class", "navbar-brand");
        builder.AddAttribute(5, "href", "#");
        builder.AddContent(6, "CloudDriveService");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "style", "font-size: 10px");
        builder.AddContent(9, Program.Version);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "navbar-toggler");
        // Passing this as the receiver makes the component re-render after ToggleNavMenu, which
        // applies the new collapse class.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu));
        builder.AddMarkupContent(14, "<span class=\"navbar-toggler-icon\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n    ");

        builder.OpenElement(16, "div");
        // When NavMenuCssClass is null, concatenation treats it as empty, so the class becomes "
        // navbar-collapse" and the menu is shown expanded.
        builder.AddAttribute(17, "class", NavMenuCssClass + " navbar-collapse");
        // The whole menu area also toggles on click, so picking an item in the expanded menu
        // collapses it again.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu));
        builder.AddMarkupContent(19, "<ul class=\"navbar-nav mr-auto\"></ul>\r\n        ");

        // AuthorizeView picks the Authorized or NotAuthorized fragment from the current
        // authentication state; the context argument is not used in either.
        builder.OpenComponent<AuthorizeView>(20);
        builder.AddAttribute(21, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized => {
            authorized.OpenElement(22, "span");
            authorized.AddAttribute(23, "class", "m-2 my-lg-0");
            authorized.AddAttribute(24, "style", "color:whitesmoke");
            authorized.OpenElement(25, "button");
            authorized.AddAttribute(26, "class", "btn btn-sm fa fa-desktop");
            authorized.AddAttribute(27, "title", L["Mount Manager"].Value);
            authorized.AddAttribute(28, "style", "color:whitesmoke");
            authorized.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMountPointManager));
            authorized.CloseElement();
            authorized.CloseElement();
            authorized.AddMarkupContent(30, "\r\n                ");

            authorized.OpenElement(31, "span");
            authorized.AddAttribute(32, "class", "m-2 my-lg-0");
            authorized.AddAttribute(33, "style", "color:whitesmoke");
            authorized.OpenElement(34, "button");
            authorized.AddAttribute(35, "class", "btn btn-sm fa fa-share-alt");
            authorized.AddAttribute(36, "title", L["Share Manager"].Value);
            authorized.AddAttribute(37, "style", "color:whitesmoke");
            authorized.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnShareManager));
            authorized.CloseElement();
            authorized.CloseElement();
            authorized.AddMarkupContent(39, "\r\n                ");

            authorized.OpenElement(40, "span");
            authorized.AddAttribute(41, "class", "m-2 my-lg-0 icon-badge-container");
            authorized.AddAttribute(42, "style", "color:whitesmoke");
            authorized.OpenElement(43, "button");
            authorized.AddAttribute(44, "class", "btn btn-sm fa fa-tasks icon-badge-icon");
            authorized.AddAttribute(45, "title", L["Task Manager"].Value);
            authorized.AddAttribute(46, "style", "color:whitesmoke");
            authorized.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloudDriveTasks));
            authorized.CloseElement();
            // The badge appears only for a count above zero; at zero, or a negative value, only
            // the icon shows.
            if (taskCount > 0) {
                authorized.OpenElement(48, "div");
                authorized.AddAttribute(49, "class", "icon-badge");
                authorized.AddContent(50, taskCount.ToString());
                authorized.CloseElement();
            }
            authorized.CloseElement();
            authorized.AddMarkupContent(51, "\r\n                ");

            authorized.OpenElement(52, "span");
            authorized.AddAttribute(53, "class", "m-2 my-lg-0 icon-badge-container");
            authorized.AddAttribute(54, "style", "color:whitesmoke");
            authorized.OpenElement(55, "button");
            authorized.AddAttribute(56, "class", "btn btn-sm fa fa-info icon-badge-icon");
            authorized.AddAttribute(57, "title", L["Status"].Value);
            authorized.AddAttribute(58, "style", "color:whitesmoke");
            authorized.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSystemStatus));
            authorized.CloseElement();
            // The status and settings badges always show a fixed "1", because the loop tracks only
            // a true or false flag for each.
            if (hasNotifies) {
                authorized.AddMarkupContent(60, "<div class=\"icon-badge\" title=\"Updates available\">1</div>");
            }
            authorized.CloseElement();
            authorized.AddMarkupContent(61, "\r\n                ");

            authorized.OpenElement(62, "span");
            authorized.AddAttribute(63, "class", "m-2 my-lg-0 icon-badge-container");
            authorized.AddAttribute(64, "style", "color:whitesmoke");
            authorized.OpenElement(65, "button");
            authorized.AddAttribute(66, "class", "btn btn-sm fa fa-cogs icon-badge-icon");
            authorized.AddAttribute(67, "title", L["System Settings"].Value);
            authorized.AddAttribute(68, "style", "color:whitesmoke");
            authorized.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSystemSettings));
            authorized.CloseElement();
            if (hasSettingsNotifies) {
                authorized.AddMarkupContent(70, "<div class=\"icon-badge\">1</div>");
            }
            authorized.CloseElement();
            authorized.AddMarkupContent(71, "\r\n                ");

            authorized.OpenElement(72, "span");
            authorized.AddAttribute(73, "class", "m-2 my-lg-0");
            authorized.AddAttribute(74, "style", "color:whitesmoke");
            authorized.OpenElement(75, "button");
            authorized.AddAttribute(76, "class", "btn btn-sm fa fa-sign-out-alt");
            authorized.AddAttribute(77, "title", L["Logout"].Value);
            authorized.AddAttribute(78, "style", "color:whitesmoke");
            authorized.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLogout));
            authorized.CloseElement();
            // The name next to the logout button is read from CloudDriveManager.cloudAPIList on
            // each render of this fragment.
            authorized.AddContent(80, CloudDriveManager.cloudAPIList.UserName);
            authorized.CloseElement();
        }));
        builder.AddAttribute(81, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized => {
            notAuthorized.OpenElement(82, "span");
            notAuthorized.AddAttribute(83, "class", "m-2 my-lg-0");
            notAuthorized.AddAttribute(84, "style", "color:whitesmoke");
            notAuthorized.OpenElement(85, "button");
            notAuthorized.AddAttribute(86, "class", "btn btn-sm oi oi-account-login");
            notAuthorized.AddAttribute(87, "title", L["Login"].Value);
            notAuthorized.AddAttribute(88, "style", "color:whitesmoke");
            notAuthorized.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLogin));
            notAuthorized.CloseElement();
            notAuthorized.AddMarkupContent(90, "Login\r\n                ");
            notAuthorized.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Refresh status display.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) {
        // The loop starts only on the first render; without this check, every later render would
        // start another loop polling in parallel.
        if (!firstRender) return;

        // The returned Task is not awaited, so the loop runs on its own after the first await, and
        // OnAfterRender returns at once.
        RefreshStatus();
    }

    /// <summary>
    /// Set refresh to false to cause an async loop to quit
    /// </summary>
    public void Dispose() {
        refresh = false;
    }

    /// <summary>
    /// Handle updating display if task count changes.
    /// </summary>
    protected async Task RefreshStatus() {
        // Each pass reads the three values from MainLayout; if MainLayout was not cascaded, these
        // reads throw NullReferenceException.
        while (refresh) {
            taskCount = MainLayout.TaskCount;
            hasNotifies = MainLayout.HasNotifies;
            hasSettingsNotifies = MainLayout.HasSettingsNotifies;
            // For example, with lastTaskCount 0 and a poll reading 3, the stored values are
            // updated and the bar re-renders; the next poll still reads 3 and causes no render.
            if (lastTaskCount != taskCount ||
                lastHasNotifies != hasNotifies ||
                lastSettingsNotifies != hasSettingsNotifies) {
                lastTaskCount = taskCount;
                lastHasNotifies = hasNotifies;
                lastSettingsNotifies = hasSettingsNotifies;
                // After Task.Delay, the loop may resume outside the renderer's dispatcher, so
                // StateHasChanged is sent through InvokeAsync to run on it.
                await InvokeAsync(() => {
                    StateHasChanged();
                });
            }
            // check every two seconds
            await Task.Delay(2000);
        }
    }

    /// <summary>
    /// No explicit StateHasChanged is needed here, because the event callback that calls this
    /// method re-renders the component.
    /// </summary>
    private void ToggleNavMenu() {
        collapseNavMenu = !collapseNavMenu;
    }

    /// <summary>
    /// The remaining handlers only await the matching method on the cascaded MainLayout, which
    /// shows the chosen view.
    /// </summary>
    private async Task OnLogin() {
        await MainLayout.ShowLogin(false);
    }

    private async Task OnLogout() {
        await MainLayout.OnLogout();
    }


    private async Task OnSystemSettings() {
        await MainLayout.OnSystemSettings();
    }

    private async Task OnSystemStatus() {
        await MainLayout.OnSystemStatus();
    }

    private async Task OnCloudDriveTasks() {
        await MainLayout.OnCloudDriveTasks();
    }

    private async Task OnShareManager() {
        await MainLayout.OnShareManager();
    }

    private async Task OnMountPointManager() {
        await MainLayout.OnMountPointManager();
    }


    /// <summary>
    /// Button titles are looked up by their English text in the MainLayout resources; a missing
    /// entry gives back the key itself.
    /// </summary>
    [Inject]
    private IStringLocalizer<MainLayout> L { get; set; }


    [Inject]
    private NavigationManager navman { get; set; }
}
