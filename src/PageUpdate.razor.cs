/*
 * Loads an existing CMS page by the route's Id into an editable update input, then validates the
 * form and sends the changes back, returning to the page list on success. OnInitializedAsync fills
 * EditingPage through GetEditingPageAsync, and UpdatePageAsync relies on that state, the Form
 * reference and Id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Admin.Pages;
using Volo.CmsKit.Admin.Tags;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

[Authorize("CmsKit.Pages.Update")]
[Route("/{culture}/Cms/Pages/Update/{Id:guid}")]
[Route("/Cms/Pages/Update/{Id:guid}")]
public partial class PageUpdate
{
    [Parameter]
    public string? Culture { get; set; }

    [Parameter]
    public Guid Id { get; set; }

    [Inject]
    protected IPageAdminAppService PageAdminAppService { get; set; } = default!;

    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;

    protected UpdatePageInputDto? EditingPage { get; set; }

    private MudForm? Form;

    protected override async Task OnInitializedAsync()
    {
        await GetEditingPageAsync();
    }

    protected virtual async Task GetEditingPageAsync()
    {
        var editingPage = await PageAdminAppService.GetAsync(Id);
        // The loaded page's concurrency stamp is carried into the input along with the editable
        // fields.
        EditingPage = new UpdatePageInputDto()
        {
            ConcurrencyStamp = editingPage.ConcurrencyStamp,
            Content = editingPage.Content,
            Script = editingPage.Script,
            Style = editingPage.Style,
            Title = editingPage.Title,
            Slug = editingPage.Slug
        };
        // Copies extension properties too, so they go back with the update.
        editingPage.MapExtraPropertiesTo(EditingPage);
    }

    protected virtual async Task UpdatePageAsync()
    {
        // Returns without saving while the page has not been loaded yet.
        if (EditingPage is null)
        {
            return;
        }

        try
        {
            // With no form reference, validation is skipped and the update is still sent.
            if (Form!=null)
            {
                await Form.Validate();
                if (!Form.IsValid)
                {
                    return;
                }
            }
            await PageAdminAppService.UpdateAsync(Id, EditingPage);
            NavigationManager.NavigateTo("Cms/Pages", false);
        }
        catch (Exception ex)
        {
            // If the update throws, navigation is skipped and the user stays on this page.
            await HandleErrorAsync(ex);
        }
    }
}
