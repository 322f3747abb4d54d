/*
 * Wraps the AddMountPoint component for display inside a Blazored modal and passes its three
 * parameters straight through. When the child raises its success callback, the string it reports
 * becomes the Ok result of the cascaded modal instance, which closes the dialog.
 */
using System.Threading.Tasks;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Blazored.Modal.Services;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedRazorComponents.Shared;

public class AddMountPointModal: ComponentBase
{
    [CascadingParameter] public BlazoredModalInstance modal { get; set; }

    [Parameter] public MountDataBase MountDataManager { get; set; }
    
    [Parameter] public SelectableItemBase CurrentDir { get; set; }
    
    [Parameter] public LocalFileManagerBase LocalFileManager { get; set; }

    /// <summary>
    /// The sequence numbers are literal constants so that Blazor's diffing can match each frame
    /// across renders. Keep them unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "align-content:center");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.OpenComponent<AddMountPoint>(4);
        builder.AddAttribute(5, "OnAddMountPointSuccess", EventCallback.Factory.Create<string>(this, OnAddMountSuccess));
        builder.AddAttribute(6, "MountDataManager", MountDataManager);
        builder.AddAttribute(7, "CurrentDir", CurrentDir);
        builder.AddAttribute(8, "LocalFileManager", LocalFileManager);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Whoever awaits this modal's result gets r as the Ok result's data.
    /// </summary>
    private async Task OnAddMountSuccess(string r)
    {
        await modal.CloseAsync(ModalResult.Ok(r));
    }
}
