/*
 * Lists FAQ groups in a server-paged MudBlazor table and lets users create, edit and delete them
 * through three dialogs. On initialization it reads three permission flags from the authorization
 * service. The table calls LoadServerData, which turns the table's page and sort state plus the
 * search text into a filter DTO for the app service. Create, update and delete each call the app
 * service, then close their dialog and reload the table, and any exception goes to
 * HandleErrorAsync. Every use of a dialog or the table checks its reference for null first, so a
 * call made while one is unset skips that UI step.
 */
#pragma warning disable CS8602
#nullable disable
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Faqs;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

[Authorize("CmsKit.Faq")]
public partial class FaqGroupManagement : CmsKitProMudBlazorComponentBase
{
    [Parameter]
    public string Culture { get; set; }

    [Inject]
    protected IFaqGroupAdminAppService AppService { get; set; }

    protected bool HasCreatePermission { get; set; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }

    protected CreateFaqGroupDto NewEntity { get; set; } = new();
    protected UpdateFaqGroupDto EditingEntity { get; set; } = new();
    protected Guid EditingEntityId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
    }

    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Create");
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Update");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Delete");
    }

    /// <summary>
    /// These component references can be null, which is why every use below checks them before
    /// calling into them.
    /// </summary>
    private MudTable<FaqGroupWithSectionCountDto> _table;
    private MudDialog _createDialog;
    private MudDialog _editDialog;
    private MudDialog _deleteDialog;
    private MudForm _createForm;
    private MudForm _editForm;
    /// <summary>
    /// The search text is sent as Filter on every load, but changing it does not reload the table
    /// until SearchAsync runs.
    /// </summary>
    private string _searchText;

    private async Task<TableData<FaqGroupWithSectionCountDto>> LoadServerData(
        TableState state,
        System.Threading.CancellationToken cancellationToken)
    {
        // SkipCount uses MudBlazor's zero-based page index, so page 2 with 10 rows per page skips
        // 20 rows.
        var input = new FaqGroupListFilterDto
        {
            Filter = _searchText,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = BuildSortingString(state),
        };

        var result = await AppService.GetListAsync(input);

        return new TableData<FaqGroupWithSectionCountDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items,
        };
    }

    private static string BuildSortingString(TableState state)
    {
        // If there is no sort label or no direction, it returns null and no sorting string is
        // sent.
        if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
        {
            return null;
        }

        // Ascending adds no suffix, so label "Name" sorted descending gives "Name DESC" and
        // ascending gives "Name".
        var direction = state.SortDirection == SortDirection.Descending ? " DESC" : string.Empty;
        return $"{state.SortLabel}{direction}";
    }

    protected virtual async Task SearchAsync()
    {
        if (_table is not null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    protected virtual async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        // Only the Enter key starts a search, so typing alone never reloads the table.
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    protected virtual async Task OpenCreateDialogAsync()
    {
        // A fresh DTO keeps a reopened create dialog from showing the previous input.
        NewEntity = new CreateFaqGroupDto();

        if (_createDialog is not null)
        {
            await InvokeAsync(() => _createDialog.ShowAsync());
        }
    }

    protected virtual async Task CloseCreateDialogAsync()
    {
        if (_createDialog is not null)
        {
            await InvokeAsync(() => _createDialog.CloseAsync());
        }
    }

    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            // The dialog closes and the table reloads only if the create succeeds. On an exception
            // the dialog stays open with its values.
            await AppService.CreateAsync(NewEntity);
            await CloseCreateDialogAsync();
            if (_table is not null)
            {
                await InvokeAsync(() => _table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenEditDialogAsync(FaqGroupWithSectionCountDto entity)
    {
        // The Id is kept apart because UpdateAsync takes it as a separate argument next to the
        // mapped update DTO.
        EditingEntityId = entity.Id;
        EditingEntity = ObjectMapper.Map<FaqGroupWithSectionCountDto, UpdateFaqGroupDto>(entity);

        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    protected virtual async Task CloseEditDialogAsync()
    {
        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }
    }

    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            await AppService.UpdateAsync(EditingEntityId, EditingEntity);
            await CloseEditDialogAsync();
            if (_table is not null)
            {
                await InvokeAsync(() => _table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Set when the delete dialog opens and cleared when it closes. ConfirmDeleteAsync does nothing
    /// while it is null.
    /// </summary>
    private FaqGroupWithSectionCountDto _deleteTarget;

    protected virtual async Task OpenDeleteDialogAsync(FaqGroupWithSectionCountDto entity)
    {
        _deleteTarget = entity;
        if (_deleteDialog is not null)
        {
            await InvokeAsync(() => _deleteDialog.ShowAsync());
        }
    }

    protected virtual async Task CloseDeleteDialogAsync()
    {
        _deleteTarget = null;
        if (_deleteDialog is not null)
        {
            await InvokeAsync(() => _deleteDialog.CloseAsync());
        }
    }

    protected virtual async Task ConfirmDeleteAsync()
    {
        if (_deleteTarget is null)
        {
            return;
        }

        try
        {
            // This reads the Id before the dialog is closed, because closing sets _deleteTarget
            // back to null.
            await AppService.DeleteAsync(_deleteTarget.Id);
            await CloseDeleteDialogAsync();
            if (_table is not null)
            {
                await InvokeAsync(() => _table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
