/*
 * Loads the site-wide script and style text from the global resource admin service on
 * initialization and keeps it in one DTO that the page edits. Saving sends both values back, then
 * shows a success message or passes any exception to the base error handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Volo.CmsKit.Admin.GlobalResources;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public partial class GlobalResourceManagement : CmsKitProMudBlazorComponentBase
{
    [Parameter]
    public string Culture { get; set; }

    [Inject]
    protected IGlobalResourceAdminAppService GlobalResourceAdminAppService { get; set; }

    /// <summary>
    /// Empty strings give the page non-null values to bind to until GetAsync returns.
    /// </summary>
    protected GlobalResourcesDto GlobalResources { get; set; } = new()
    {
        ScriptContent = string.Empty,
        StyleContent = string.Empty,
    };

    protected override async Task OnInitializedAsync()
    {
        await GetGlobalResourcesAsync();
    }

    protected virtual async Task GetGlobalResourcesAsync()
    {
        GlobalResources = await GlobalResourceAdminAppService.GetAsync();
    }

    protected virtual async Task UpdateGlobalResourcesAsync()
    {
        try
        {
            await GlobalResourceAdminAppService.SetGlobalResourcesAsync(new GlobalResourcesUpdateDto
            {
                Script = GlobalResources.ScriptContent,
                Style = GlobalResources.StyleContent
            });

            // Reached only when the save call did not throw.
            await Message.Success(L["SavedSuccessfully"]);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
