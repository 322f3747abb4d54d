/*
 * Renders a scrollable table of mount entries and writes each edit back through the injected
 * MountDataBase. The list is null on the first render and is loaded once in OnAfterRenderAsync,
 * which then forces a second render. Each row's inputs call change handlers that update the row's
 * MountInfo in place and pass it with its dictionary key to UpdateMountInfo. The Mount, Unmount
 * and Delete buttons act on the data manager and then reload the whole dictionary so that mounted
 * state and failure text are current. HasDriveLetters decides whether rows show a drive-type
 * picker or Uid, Gid and Permissions fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using static SharedRazorComponents.Pages.AddMountPoint;

namespace SharedRazorComponents.Pages
{
	/// <summary>
	/// Writes its render tree by hand, so the fixed sequence numbers below must stay unique per
	/// source position for Blazor's diff to match elements across renders.
	/// </summary>
	public class MountManager : ComponentBase
	{
		/// <summary>
		/// Must be set before the first render, because BuildRenderTree calls HasDriveLetters on it
		/// immediately.
		/// </summary>
		[Parameter]
		public MountDataBase MountDataManager { get; set; }
		/// <summary>
		/// Localized against AddMountPoint, so every header, label and enum text below is a key in
		/// that component's resources.
		/// </summary>
		[Inject]
		private IStringLocalizer<AddMountPoint> L { get; set; }

		/// <summary>
		/// Null until the first render completes; the int keys are what the handlers send back with
		/// each edited entry.
		/// </summary>
		private Dictionary<int, MountInfo> mountInfos;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Picks the header layout: one drive-type column, or three columns for Uid, Gid and
			// Permissions.
			bool hasDriveLetters = MountDataManager.HasDriveLetters();

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "style", "height: 70vh; width:60vw; overflow:auto");
			builder.OpenElement(2, "table");
			builder.AddAttribute(3, "class", "table");

			builder.OpenElement(4, "thead");
			builder.OpenElement(5, "tr");
			builder.OpenElement(6, "th");
			builder.AddContent(7, (string)L["MountPoint"]);
			builder.CloseElement();
			builder.AddMarkupContent(8, "\r\n\t\t\t\t");
			builder.OpenElement(9, "th");
			builder.AddContent(10, (string)L["NetworkPath"]);
			builder.CloseElement();
			if (hasDriveLetters)
			{
				builder.OpenElement(11, "th");
				builder.AddContent(12, (string)L["MountDriveType"]);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(13, "th");
				builder.AddContent(14, (string)L["Uid"]);
				builder.CloseElement();
				builder.AddMarkupContent(15, "\r\n\t\t\t\t\t");
				builder.OpenElement(16, "th");
				builder.AddContent(17, (string)L["Gid"]);
				builder.CloseElement();
				builder.AddMarkupContent(18, "\r\n\t\t\t\t\t");
				builder.OpenElement(19, "th");
				builder.AddContent(20, (string)L["Permissions"]);
				builder.CloseElement();
			}
			builder.OpenElement(21, "th");
			builder.AddContent(22, (string)L["ReadOnly"]);
			builder.CloseElement();
			builder.AddMarkupContent(23, "\r\n\t\t\t\t");
			builder.OpenElement(24, "th");
			builder.AddContent(25, (string)L["AutoMount"]);
			builder.CloseElement();
			builder.AddMarkupContent(26, "\r\n\t\t\t\t");
			builder.OpenElement(27, "th");
			builder.AddContent(28, (string)L["FaileReason"]);
			builder.CloseElement();
			// The empty header cell sits above the Mount and Delete buttons in each row.
			builder.AddMarkupContent(29, "\r\n\t\t\t\t<th></th>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(30, "\r\n\t\t");

			builder.OpenElement(31, "tbody");
			// Before the first load the body renders empty instead of throwing on null.
			foreach (var entry in mountInfos ?? new Dictionary<int, MountInfo>())
			{
				var info = entry.Value;
				builder.OpenElement(32, "tr");
				builder.OpenElement(33, "td");
				builder.AddContent(34, info.MountPoint);
				builder.CloseElement();
				builder.AddMarkupContent(35, "\r\n\t\t\t\t\t");
				builder.OpenElement(36, "td");
				builder.AddContent(37, info.RootPath);
				builder.CloseElement();

				// The row cells choose their layout with a fresh HasDriveLetters call, so they
				// match the header only while that result stays the same.
				if (MountDataManager.HasDriveLetters())
				{
					builder.OpenElement(38, "td");
					builder.OpenElement(39, "select");
					builder.AddAttribute(40, "value", info.DriveType);
					// Each iteration's entry is captured separately, so each handler edits its own
					// row and key.
					builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnDriveTypeChanged(args, entry)));
					// Editable only while unmounted and the mount point ends in a colon: "X:" is
					// enabled, "/mnt/share" or null is disabled.
					builder.AddAttribute(42, "disabled", info.IsMounted || info.MountPoint == null || !info.MountPoint.EndsWith(':'));
					// One option per MountDriveType member, with its localized name as the visible
					// label.
					foreach (object driveType in Enum.GetValues(typeof(MountDriveType)))
					{
						builder.OpenElement(43, "option");
						builder.AddAttribute(44, "value", driveType);
						builder.AddContent(45, (string)L[driveType.ToString()]);
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(46, "td");
					builder.OpenElement(47, "input");
					builder.AddAttribute(48, "style", "width:50px");
					builder.AddAttribute(49, "value", info.Uid);
					builder.AddAttribute(50, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnUIDChanged(args, entry)));
					builder.AddAttribute(51, "disabled", info.IsMounted);
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(52, "\r\n\t\t\t\t\t\t");
					builder.OpenElement(53, "td");
					builder.OpenElement(54, "input");
					builder.AddAttribute(55, "style", "width:50px");
					builder.AddAttribute(56, "value", info.Gid);
					builder.AddAttribute(57, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnGIDChanged(args, entry)));
					builder.AddAttribute(58, "disabled", info.IsMounted);
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(59, "\r\n\t\t\t\t\t\t");
					builder.OpenElement(60, "td");
					builder.OpenElement(61, "input");
					builder.AddAttribute(62, "style", "width:50px");
					builder.AddAttribute(63, "value", info.Permissions);
					builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnPermissionChanged(args, entry)));
					builder.AddAttribute(65, "disabled", info.IsMounted);
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.OpenElement(66, "td");
				builder.OpenElement(67, "input");
				builder.AddAttribute(68, "type", "checkbox");
				builder.AddAttribute(69, "checked", info.ReadOnly);
				builder.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnReadOnlyChanged(args, entry)));
				builder.AddAttribute(71, "disabled", info.IsMounted);
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(72, "\r\n\t\t\t\t\t");
				builder.OpenElement(73, "td");
				builder.OpenElement(74, "input");
				builder.AddAttribute(75, "type", "checkbox");
				builder.AddAttribute(76, "checked", info.AutoMount);
				builder.AddAttribute(77, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnAutoMountChanged(args, entry)));
				builder.AddAttribute(78, "disabled", info.IsMounted);
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(79, "\r\n\t\t\t\t\t");
				builder.OpenElement(80, "td");
				builder.AddContent(81, info.MountFailedReason ?? "");
				builder.CloseElement();
				builder.AddMarkupContent(82, "\r\n\t\t\t\t\t");
				builder.OpenElement(83, "td");
				builder.OpenElement(84, "button");
				// The button handlers capture only the MountInfo, not the key, because they act
				// through the data manager and then reload.
				builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMountButtonClicked(info)));
				builder.AddContent(86, MountButtonName(info));
				builder.CloseElement();
				builder.AddMarkupContent(87, "\r\n\t\t\t\t\t\t");
				builder.OpenElement(88, "button");
				builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteButtonClicked(info)));
				builder.AddAttribute(90, "disabled", info.IsMounted);
				builder.AddContent(91, (string)L["Delete"]);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// The list loads after the first render, not during initialisation, and then renders again
		/// to show it.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Loads only once, so later renders reuse the list; only the Mount and Delete handlers
			// refresh it afterwards.
			if (firstRender)
			{
				mountInfos = MountDataManager.GetMountInfos();
				StateHasChanged();
			}
		}

		async Task OnReadOnlyChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			// A checkbox change supplies a bool, so this cast matches the two checkbox inputs that
			// use this handler and the next.
			kp.Value.ReadOnly = (bool)args.Value;
			await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
		}

		async Task OnAutoMountChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			kp.Value.AutoMount = (bool)args.Value;
			await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
		}

		async Task OnDriveTypeChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			// The select sends the option value back as text; Enum.Parse matches it to a member
			// name and throws on a name that is not a member.
			kp.Value.DriveType = (MountDriveType)Enum.Parse(typeof(MountDriveType), (string)args.Value);
			await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
		}

		async Task OnUIDChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			// Input that is not a whole number within long range is ignored: typing "abc" leaves
			// Uid unchanged and sends no update.
			if (long.TryParse((string)args.Value, out var l))
			{
				kp.Value.Uid = l;
				await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
			}
		}

		async Task OnGIDChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			if (long.TryParse((string)args.Value, out var l))
			{
				kp.Value.Gid = l;
				await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
			}
		}

		async Task OnPermissionChanged(ChangeEventArgs args, KeyValuePair<int, MountInfo> kp)
		{
			// Permissions are kept as the raw string typed, unlike Uid and Gid, which must parse
			// first.
			kp.Value.Permissions = (string)args.Value;
			await MountDataManager.UpdateMountInfo(kp.Key, kp.Value, false);
		}

		private string MountButtonName(MountInfo mi)
		{
			// Label follows the current state: a mounted entry shows the Unmount text.
			return mi.IsMounted ? L["Unmount"]! : L["Mount"]!;
		}

		/// <summary>
		/// UnMount is called without awaiting, while Mount is awaited; after either call the list
		/// is re-fetched so IsMounted, button labels and MountFailedReason show the new state on
		/// the render that follows the callback.
		/// </summary>
		private async Task OnMountButtonClicked(MountInfo mi)
		{
			if (mi.IsMounted)
			{
				MountDataManager.UnMount(mi);
			}
			else
			{
				await MountDataManager.Mount(mi);
			}
			mountInfos = MountDataManager.GetMountInfos();
		}

		/// <summary>
		/// The list is re-fetched after removal so the deleted row drops out on the next render.
		/// </summary>
		private void OnDeleteButtonClicked(MountInfo mi)
		{
			MountDataManager.RemoveMountInfo(mi);
			mountInfos = MountDataManager.GetMountInfos();
		}
	}
}
