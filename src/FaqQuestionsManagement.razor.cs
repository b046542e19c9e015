/*
 * Code-behind for a Blazor page that manages the FAQ questions of one section. On initialization
 * it reads the create, update and delete permissions and loads the section. A server-paged
 * MudTable pulls its rows through ServerReload. Create, edit and delete each follow the same path:
 * open a dialog holding a DTO, call the admin app service, close the dialog, then reload the
 * table. Moving a question up or down calls the service and reloads the table. Any failure goes to
 * HandleErrorAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Volo.CmsKit.Admin.Faqs;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public partial class FaqQuestionsManagement
{
    [Parameter]
    public string Culture { get; set; }

    /// <summary>
    /// Scopes the question list, sets the section of each new question and selects the section to
    /// load.
    /// </summary>
    [Parameter]
    public Guid SectionId { get; set; }

    [Inject]
    protected IFaqQuestionAdminAppService FaqQuestionAdminAppService { get; set; }

    [Inject]
    protected IFaqSectionAdminAppService FaqSectionAdminAppService { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    protected bool HasCreatePermission { get; set; }

    protected bool HasUpdatePermission { get; set; }

    protected bool HasDeletePermission { get; set; }

    /// <summary>
    /// Stays null until the second await in OnInitializedAsync completes, so markup that reads it
    /// must allow for null.
    /// </summary>
    protected FaqSectionDto Section { get; set; }

    protected CreateFaqQuestionDto NewEntity { get; set; } = new CreateFaqQuestionDto();

    protected UpdateFaqQuestionDto EditingEntity { get; set; } = new UpdateFaqQuestionDto();

    /// <summary>
    /// Kept apart from EditingEntity because UpdateAsync takes the id as its own argument.
    /// </summary>
    protected Guid EditingEntityId { get; set; }

    /// <summary>
    /// Table and the dialog and form references are set from the markup, which is why each use
    /// checks them for null first.
    /// </summary>
    private MudTable<FaqQuestionDto> Table;

    private MudDialog CreateModal;

    private MudDialog EditModal;

    private MudDialog DeleteModal;

    private MudForm CreateForm;

    private MudForm EditForm;

    /// <summary>
    /// Set when the delete dialog opens and cleared when it closes; ConfirmDeleteAsync does nothing
    /// while it is null.
    /// </summary>
    private FaqQuestionDto DeletingEntity;

    protected override async Task OnInitializedAsync()
    {
        // Permissions are awaited before the section request, so the two calls run one after the
        // other.
        await SetPermissionsAsync();
        Section = await FaqSectionAdminAppService.GetAsync(SectionId);
    }

    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Create");
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Update");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Faq.Delete");
    }

    protected virtual void GoBack()
    {
        NavigationManager.NavigateTo("Cms/Faqs");
    }

    /// <summary>
    /// Paging example: with Page 2 and PageSize 10, SkipCount is 20 and MaxResultCount is 10, so
    /// rows 21 to 30 are requested. TotalCount is cast to int for MudBlazor.
    /// </summary>
    private async Task<TableData<FaqQuestionDto>> ServerReload(TableState state, CancellationToken cancellationToken)
    {
        var input = new FaqQuestionListFilterDto
        {
            SectionId = SectionId,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = GetSorting(state)
        };

        var result = await FaqQuestionAdminAppService.GetListAsync(input);
        return new TableData<FaqQuestionDto>
        {
            TotalItems = (int) result.TotalCount,
            Items = result.Items
        };
    }

    /// <summary>
    /// Example: SortLabel "Title" with Descending gives "Title DESC", and with Ascending gives
    /// "Title". A blank label or SortDirection.None gives null, which leaves the order to the
    /// service.
    /// </summary>
    private static string GetSorting(TableState state)
    {
        string sort = null;
        if (!(string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None))
        {
            sort = state.SortLabel;
            if (state.SortDirection == SortDirection.Descending)
            {
                sort += " DESC";
            }
        }

        return sort;
    }

    protected virtual async Task MoveUpAsync(FaqQuestionDto question)
    {
        try
        {
            await FaqQuestionAdminAppService.MoveUpAsync(question.Id);
            // The table reloads only after a move succeeds, so the new position shows. After a
            // failure the error is handled and no reload runs.
            await Notify.Success(L["SuccessfullyMovedUp"]);
            if (Table != null)
            {
                await InvokeAsync(() => Table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task MoveDownAsync(FaqQuestionDto question)
    {
        try
        {
            await FaqQuestionAdminAppService.MoveDownAsync(question.Id);
            await Notify.Success(L["SuccessfullyMovedDown"]);
            if (Table != null)
            {
                await InvokeAsync(() => Table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenCreateDialogAsync()
    {
        // A fresh DTO clears input left over from the last dialog. SectionId is preset so the new
        // question is created in this section.
        NewEntity = new CreateFaqQuestionDto
        {
            SectionId = SectionId
        };

        if (CreateModal != null)
        {
            await InvokeAsync(() => CreateModal.ShowAsync());
        }
    }

    protected virtual async Task CloseCreateDialogAsync()
    {
        if (CreateModal != null)
        {
            await InvokeAsync(() => CreateModal.CloseAsync());
        }
    }

    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            await FaqQuestionAdminAppService.CreateAsync(NewEntity);
            // The dialog closes only after CreateAsync succeeds. If it throws, the dialog stays
            // open with the entered values.
            await CloseCreateDialogAsync();
            if (Table != null)
            {
                await InvokeAsync(() => Table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenEditDialogAsync(FaqQuestionDto entity)
    {
        EditingEntityId = entity.Id;
        // Edits go into a separate update DTO, and the service call applies them only when the
        // user saves.
        EditingEntity = ObjectMapper.Map<FaqQuestionDto, UpdateFaqQuestionDto>(entity);

        if (EditModal != null)
        {
            await InvokeAsync(() => EditModal.ShowAsync());
        }
    }

    protected virtual async Task CloseEditDialogAsync()
    {
        if (EditModal != null)
        {
            await InvokeAsync(() => EditModal.CloseAsync());
        }
    }

    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            await FaqQuestionAdminAppService.UpdateAsync(EditingEntityId, EditingEntity);
            // As with create, the dialog closes only once the update succeeds.
            await CloseEditDialogAsync();
            if (Table != null)
            {
                await InvokeAsync(() => Table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenDeleteDialogAsync(FaqQuestionDto entity)
    {
        DeletingEntity = entity;

        if (DeleteModal != null)
        {
            await InvokeAsync(() => DeleteModal.ShowAsync());
        }
    }

    protected virtual async Task CloseDeleteDialogAsync()
    {
        // Clearing the row first means that a later confirm, after the dialog has closed, is a
        // no-op.
        DeletingEntity = null;

        if (DeleteModal != null)
        {
            await InvokeAsync(() => DeleteModal.CloseAsync());
        }
    }

    protected virtual async Task ConfirmDeleteAsync()
    {
        if (DeletingEntity == null)
        {
            return;
        }
        try
        {
            await FaqQuestionAdminAppService.DeleteAsync(DeletingEntity.Id);
            // Closing also clears DeletingEntity, so the deleted row cannot be deleted a second
            // time.
            await CloseDeleteDialogAsync();
            if (Table != null)
            {
                await InvokeAsync(() => Table.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
