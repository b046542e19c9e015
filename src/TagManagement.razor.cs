/*
 * Code-behind for a Blazor admin page that lists tags in a server-paged MudBlazor table and
 * creates, edits and deletes them through three dialogs. Create, update and delete permissions are
 * read once at initialization into three flags. The table fetches each page through ServerReload,
 * which turns the table's page, size and sort state plus the current filter text into a list
 * request. Each dialog pairs an open method that stages data in a property with an action method
 * that calls the app service, closes the dialog and reloads the table. A failed service call goes
 * to HandleErrorAsync before the close step, so the dialog stays open.
 */
using MudBlazor;
using Volo.CmsKit.Admin.Tags;
using Volo.CmsKit.Localization;
using Volo.CmsKit.Tags;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Volo.Abp.Application.Dtos;
using Volo.Abp.MudBlazorUI;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

[Authorize("CmsKit.Tags")]
public partial class TagManagement
{
    [Parameter]
    public string? Culture { get; set; }

    [Inject] protected ITagAdminAppService AppService { get; set; } = default!;
    [Inject] protected IStringLocalizer<CmsKitResource> CmsKitLocalizer { get; set; } = default!;

    protected AbpMudBlazorMessageLocalizerHelper<CmsKitResource>? _localizerHelper;

    protected bool HasCreatePermission { get; set; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }

    protected TagCreateDto NewEntity { get; set; } = new();
    protected TagUpdateDto EditingEntity { get; set; } = new();
    /// <summary>
    /// Id of the tag being edited, kept apart from EditingEntity because UpdateAsync takes the id
    /// as its own argument.
    /// </summary>
    protected Guid EditingEntityId { get; set; } = Guid.Empty;
    /// <summary>
    /// Null when no delete is pending; DeleteEntityAsync then does nothing.
    /// </summary>
    protected TagDto? DeletingEntity { get; set; } = null;

    protected List<TagDefinitionDto>? TagDefinitions { get; set; }

    private MudTable<TagDto>? Table;
    private MudDialog? CreateDialog;
    private MudDialog? EditDialog;
    private MudDialog? DeleteDialog;
    private MudForm? _createForm;
    private MudForm? _editForm;
    /// <summary>
    /// Sent as Filter on every reload, so a new value only takes effect when the table next
    /// reloads, for example through SearchAsync.
    /// </summary>
    private string? _filterText;

    protected override async Task OnInitializedAsync()
    {
        _localizerHelper = new AbpMudBlazorMessageLocalizerHelper<CmsKitResource>(CmsKitLocalizer);
        await SetPermissionsAsync();
    }

    protected virtual async Task SetPermissionsAsync()
    {
        // The class-level policy gates the whole page; these three finer checks set the flags for
        // each action separately.
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Tags.Create");
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Tags.Update");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Tags.Delete");
    }

    private async Task<TableData<TagDto>> ServerReload(TableState state, CancellationToken token)
    {
        // The table's page index starts at zero, so page 2 with a page size of 10 gives SkipCount
        // 20 and MaxResultCount 10.
        var input = new TagGetListInput
        {
            Filter = _filterText,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = GetSorting(state)
        };

        var result = await AppService.GetListAsync(input);

        return new TableData<TagDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items,
        };
    }

    /// <summary>
    /// Builds the sort string the service expects: label "Name" ascending gives "Name", descending
    /// gives "Name DESC".
    /// </summary>
    private static string? GetSorting(TableState state)
    {
        if (
            string.IsNullOrWhiteSpace(state.SortLabel)
            || state.SortDirection == SortDirection.None
        )
        {
            // With no label or no direction, null leaves the ordering to the service.
            return null;
        }

        return state.SortDirection == SortDirection.Ascending
            ? state.SortLabel
            : $"{state.SortLabel} DESC";
    }

    protected virtual async Task SearchAsync()
    {
        if (Table is not null)
        {
            // Runs the reload through the component's InvokeAsync so it executes on the renderer's
            // dispatcher.
            await InvokeAsync(async () =>
            {
                await Table.ReloadServerData();
            });
        }
    }

    protected virtual async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        // Only Enter starts a search, so typing in the box does not reload the table on each key.
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    protected virtual async Task OpenCreateDialogAsync()
    {
        // A fresh DTO keeps values from an earlier create out of the new form.
        NewEntity = new TagCreateDto();

        TagDefinitions = await AppService.GetTagDefinitionsAsync();

        // Preselects the first definition's entity type; with no definitions EntityType keeps its
        // default.
        if (TagDefinitions.Any())
        {
            NewEntity.EntityType = TagDefinitions.First().EntityType;
        }

        if (CreateDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await CreateDialog.ShowAsync();
            });
        }
    }

    protected virtual async Task CloseCreateDialogAsync()
    {
        if (CreateDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await CreateDialog.CloseAsync();
            });
        }

        // Reset after closing so a cancelled form leaves nothing behind.
        NewEntity = new TagCreateDto();
    }

    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            await AppService.CreateAsync(NewEntity);
            await CloseCreateDialogAsync();

            if (Table is not null)
            {
                await InvokeAsync(async () =>
                {
                    await Table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenEditDialogAsync(TagDto entity)
    {
        EditingEntityId = entity.Id;
        // The update DTO is built from the table row by the object mapper.
        EditingEntity = ObjectMapper.Map<TagDto, TagUpdateDto>(entity);

        if (EditDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await EditDialog.ShowAsync();
            });
        }
    }

    protected virtual async Task CloseEditDialogAsync()
    {
        if (EditDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await EditDialog.CloseAsync();
            });
        }
    }

    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            await AppService.UpdateAsync(EditingEntityId, EditingEntity);
            // Reached only when UpdateAsync succeeds; on error the dialog and its edits remain.
            await CloseEditDialogAsync();

            if (Table is not null)
            {
                await InvokeAsync(async () =>
                {
                    await Table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenDeleteDialogAsync(TagDto entity)
    {
        DeletingEntity = entity;

        if (DeleteDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await DeleteDialog.ShowAsync();
            });
        }
    }

    protected virtual async Task CloseDeleteDialogAsync()
    {
        // Cleared before closing, so a later DeleteEntityAsync call without reopening the dialog
        // returns early.
        DeletingEntity = null;

        if (DeleteDialog is not null)
        {
            await InvokeAsync(async () =>
            {
                await DeleteDialog.CloseAsync();
            });
        }
    }

    protected virtual async Task DeleteEntityAsync()
    {
        // Guards against a delete with nothing staged, such as after CloseDeleteDialogAsync.
        if (DeletingEntity is null)
        {
            return;
        }

        try
        {
            await AppService.DeleteAsync(DeletingEntity.Id);
            // Closing and reloading run only after the delete succeeds; otherwise HandleErrorAsync
            // reports the exception and the tag stays staged.
            await CloseDeleteDialogAsync();

            if (Table is not null)
            {
                await InvokeAsync(async () =>
                {
                    await Table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
