/*
 * Displays one CMS comment by Id, with a server-paged table of the comments that reply to it, and
 * lets users who hold the delete permission remove replies through a confirmation dialog. Each
 * time route parameters are set, the comment is fetched again and the table, once it exists,
 * reloads. The table pulls each page through ServerReload, which passes the current date and
 * author filters to the comment admin service. Deletion takes two steps: opening the dialog stores
 * the target in CommentToBeDeleted, and DeleteCommentAsync deletes that target and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Volo.Abp.Application.Dtos;
using Volo.Abp.MudBlazorUI.Components;
using Volo.CmsKit.Admin.Comments;
using static Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.CommentManagement;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

[Authorize("CmsKit.Comments")]
[Route("/{culture}/Cms/Comments/Details/{Id:guid}")]
[Route("/Cms/Comments/Details/{Id:guid}")]
public partial class CommentDetail : CmsKitProMudBlazorComponentBase
{
    [Parameter]
    public string? Culture { get; set; }
    
    [Parameter]
    public Guid Id { get; set; }
    
    [Inject]
    protected ICommentAdminAppService CommentAdminAppService { get; set; } = default!;
    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;
    
    protected CommentWithAuthorDto Comment { get; set; } = new CommentWithAuthorDto();

    protected bool HasDeletePermission { get; set; }

    private MudTable<CommentWithAuthorViewModel>? Table;

    private MudDialog? DeleteDialog;

    private CommentWithAuthorViewModel? CommentToBeDeleted;

    private DateTime? CreationStartDate;

    private DateTime? CreationEndDate;

    private string? Author;

    protected override async Task OnInitializedAsync()
    {
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Comments.Delete");
    }

    protected override async Task OnParametersSetAsync()
    {
        await GetCommentAsync();
        // Table is still null on the first call before rendering, so only later parameter changes,
        // such as navigating to another Id, reload the replies here.
        if (Table != null) await InvokeAsync(() => Table.ReloadServerData());
    }
    
    protected virtual async Task GetCommentAsync()
    {
        Comment = await CommentAdminAppService.GetAsync(Id);
    }
    
    private async Task<TableData<CommentWithAuthorViewModel>> ServerReload(TableState state, CancellationToken cancellationToken)
    {
        // The offset is page index times page size, e.g. page 2 with size 10 skips 20 items;
        // RepliedCommentId limits results to replies of the shown comment.
        var input = new CommentGetListInput
        {
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = GetSorting(state),
            RepliedCommentId = Id,
            CreationStartDate = CreationStartDate,
            CreationEndDate = CreationEndDate,
            Author = Author,
        };

        var result = await CommentAdminAppService.GetListAsync(input);
        var serviceData = ObjectMapper.Map<List<CommentWithAuthorDto>, List<CommentWithAuthorViewModel>>(result.Items.ToList());
        
        return new TableData<CommentWithAuthorViewModel>
        {
            TotalItems = (int)result.TotalCount,
            Items = serviceData
        };
    }
    
    private static string? GetSorting(TableState state)
    {
        // With no sort column or no direction chosen, null is returned and the service's default
        // order applies.
        if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
        {
            return null;
        }
        
        // Descending appends " DESC" to the label, so a label of Text becomes "Text DESC".
        return state.SortDirection == SortDirection.Ascending ? state.SortLabel 
            : $"{state.SortLabel} DESC";
    }

    /// <summary>
    /// The filter fields are only read by the next ServerReload, so forcing a reload is what
    /// applies them.
    /// </summary>
    protected virtual async Task SearchCommentsAsync()
    {
        if (Table != null)
        {
            await InvokeAsync(() => Table.ReloadServerData());
        }
    }

    protected virtual Task OpenCommentDetailsAsync(CommentWithAuthorViewModel comment)
    {
        // The same page with a new Id: OnParametersSetAsync reloads the comment and its replies.
        NavigationManager.NavigateTo($"Cms/Comments/Details/{comment.Id}");
        return Task.CompletedTask;
    }

    protected virtual async Task OpenDeleteDialogAsync(CommentWithAuthorViewModel comment)
    {
        CommentToBeDeleted = comment;
        
        // Before the dialog is rendered its reference is null, and only the target is stored.
        if (DeleteDialog != null) await InvokeAsync(() => DeleteDialog.ShowAsync());
    }
    
    protected virtual async Task CloseDeleteDialogAsync()
    {
        CommentToBeDeleted = null;
        
        if (DeleteDialog != null) await InvokeAsync(() => DeleteDialog.CloseAsync());
    }

    protected virtual async Task DeleteCommentAsync()
    {
        if (CommentToBeDeleted == null)
        {
            return;
        }

        try
        {
            await CommentAdminAppService.DeleteAsync(CommentToBeDeleted.Id);
            // Closing also clears CommentToBeDeleted, which is safe here because its Id was
            // already used.
            await CloseDeleteDialogAsync();
            if (Table != null) await InvokeAsync(() => Table.ReloadServerData());
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and the target is kept, so the delete can be
            // retried.
            await HandleErrorAsync(ex);
        }
    }
}
