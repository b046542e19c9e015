/*
 * Backs an admin page that lists comments in a server-paged MudBlazor table and lets users with
 * the right permission delete them. Whenever the table needs a page, it calls ServerReload, which
 * turns the filter fields and the table's page and sort state into a query and maps the results
 * into view models. Searching and a successful delete both refresh the table through the stored
 * table reference. Deletion runs in a set order: opening the dialog stores the comment, confirming
 * deletes it, closing clears the selection, and the table then reloads.
 */
using System;
using System.Linq;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Comments;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

[Route("/{culture}/Cms/Comments")]
[Route("/Cms/Comments")]
[Authorize("CmsKit.Comments")]
public partial class CommentManagement : CmsKitProMudBlazorComponentBase
{
    [Parameter] public string Culture { get; set; }
    [Inject] protected ICommentAdminAppService CommentAdminAppService { get; set; }
    [Inject] protected NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Checked once at initialization, so a permission change is not seen until the page is created
    /// again.
    /// </summary>
    protected bool HasDeletePermission { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Comments.Delete");
    }
    
    protected MudTable<CommentWithAuthorViewModel> _commentsTable;
    protected MudDialog _deleteDialog;
    protected CommentWithAuthorViewModel _selectedComment;
    protected DateTime? _startDate;
    protected DateTime? _endDate;
    protected string _username;
    protected string _entityType;

    public CommentManagement()
    {
        // The default filter starts at local midnight seven days back; at 15:00 on any day it is
        // 00:00 seven days earlier, with no end date.
        _startDate = DateTime.Now.AddDays(-7).Date;
    }

    protected async Task<TableData<CommentWithAuthorViewModel>> ServerReload(TableState state, CancellationToken cancellationToken)
    {
        var input = new CommentGetListInput
        {
            CreationStartDate = _startDate,
            CreationEndDate = _endDate,
            Author = _username,
            EntityType = _entityType,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = GetSorting(state)
        };
        
        var result = await CommentAdminAppService.GetListAsync(input);

        var mappedList = ObjectMapper.Map<List<CommentWithAuthorDto>,List<CommentWithAuthorViewModel>>(
            result.Items.ToList());
        
        return new TableData<CommentWithAuthorViewModel>
        {
            TotalItems = (int)result.TotalCount,
            Items = mappedList
        };
    }

    /// <summary>
    /// Gives null when there is no sort label or direction, so no ordering is sent. Ascending gives
    /// the label alone, and descending appends " DESC", as in "CreationTime DESC".
    /// </summary>
    private static string GetSorting(TableState state)
    {
        if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
        {
            return null;
        }

        if (state.SortDirection != SortDirection.Descending)
        {
            return state.SortLabel;
        }

        return state.SortLabel + " DESC";
    }
    
    protected virtual async Task SearchCommentsAsync()
    {
        if (_commentsTable != null)
        {
            // Both calls are skipped while the reference is not yet bound.
            await InvokeAsync(() => _commentsTable.ReloadServerData());
        }
    }

    protected virtual Task OpenCommentDetailsAsync(CommentWithAuthorViewModel comment)
    {
        NavigationManager.NavigateTo($"Cms/Comments/Details/{comment.Id}");
        return Task.CompletedTask;
    }
    
    protected virtual async Task OpenDeleteDialogAsync(CommentWithAuthorViewModel comment)
    {
        _selectedComment = comment;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() => _deleteDialog.ShowAsync());
        }
        
    }
    
    protected virtual async Task CloseDeleteDialogAsync()
    {
        _selectedComment = null;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() => _deleteDialog.CloseAsync());
        }
    }
    
    protected virtual async Task DeleteCommentAsync()
    {
        // With nothing selected, the method returns without calling the service.
        if (_selectedComment == null)
        {
            return;
        }

        try
        {
            await CommentAdminAppService.DeleteAsync(_selectedComment.Id);
            // Closing clears _selectedComment, so its Id must be read before this, as the line
            // above does.
            await CloseDeleteDialogAsync();
            if (_commentsTable != null)
            {
                await InvokeAsync(() => _commentsTable.ReloadServerData());
            }
        }
        catch (Exception ex)
        {
            // If the delete fails, the dialog stays open and the selection is kept.
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Filled from CommentWithAuthorDto by ObjectMapper in ServerReload.
    /// </summary>
    public class CommentWithAuthorViewModel
    {
        public Guid Id { get; set; }

        public string EntityType { get; set; }

        public string EntityId { get; set; }

        public string Text { get; set; }

        public Guid? RepliedCommentId { get; set; }
        
        public Guid CreatorId { get; set; }

        public DateTime CreationTime { get; set; }

        public string UserName { get; set; }
    }
}
