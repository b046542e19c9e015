/*
 * Backs an admin page that lists blog posts in a server-paged MudBlazor table and lets the user
 * filter them, change a post's status and delete posts. On initialization it reads four permission
 * flags from the authorization service. The table fetches each page through ServerReload, which
 * builds a list request from the current text filter, status filter and the table's paging and
 * sort state. Search, status changes and deletes all finish by reloading the table, so the list
 * reflects the server after each call. Deletion takes two steps: opening the dialog stores the row
 * in _entityToDelete, and confirming reads it back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Blogs;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public partial class BlogPostManagement : CmsKitProMudBlazorComponentBase
{
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    protected IBlogPostAdminAppService AppService { get; set; } = null!;

    [Inject]
    protected NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// These flags start false and are set in OnInitializedAsync, so until that completes the page
    /// sees no permissions.
    /// </summary>
    protected bool HasCreatePermission { get; set; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }
    protected bool HasPublishPermission { get; set; }

    protected BlogPostStatus[] BlogPostStatuses { get; set; } = new[]
    {
        BlogPostStatus.Draft,
        BlogPostStatus.Published,
        BlogPostStatus.WaitingForReview,
    };

    /// <summary>
    /// _table and _deleteDialog stay null until the component references are captured, and every
    /// use checks for null first.
    /// </summary>
    private MudTable<BlogPostListDto>? _table;
    private MudDialog? _deleteDialog;
    private BlogPostListDto? _entityToDelete;
    /// <summary>
    /// Each reload reads _filter and _status, so a change takes effect only when SearchAsync
    /// reloads the table.
    /// </summary>
    private string? _filter;
    private BlogPostStatus? _status;

    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
    }

    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.BlogPosts.Create");
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.BlogPosts.Update");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.BlogPosts.Delete");
        HasPublishPermission = await AuthorizationService.IsGrantedAsync("CmsKit.BlogPosts.Publish");
    }

    private async Task<TableData<BlogPostListDto>> ServerReload(TableState state, CancellationToken ct)
    {
        // Page is zero-based. Page 2 with PageSize 10 gives SkipCount 20 and MaxResultCount 10. A
        // missing label or SortDirection.None sends null; label "Title" descending gives "Title
        // DESC", and ascending gives just "Title".
        var input = new BlogPostGetListInput
        {
            Filter = _filter,
            Status = _status,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None
                ? null
                : state.SortLabel + (state.SortDirection == SortDirection.Descending ? " DESC" : null)
        };

        var posts = await AppService.GetListAsync(input);

        // The service's TotalCount is cast to int for the table's pager.
        return new TableData<BlogPostListDto>()
        {
            TotalItems = (int)posts.TotalCount,
            Items = posts.Items
        };
    }

    protected virtual async Task SearchAsync()
    {
        if (_table != null)
        {
            // The reload runs through InvokeAsync so the table refresh happens on the component's
            // renderer context.
            await InvokeAsync(async () => { await _table.ReloadServerData(); });
        }
    }

    protected virtual async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        // Only the Enter key starts a search; other keys do nothing here.
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    protected virtual async Task OnStatusFilterChangedAsync(BlogPostStatus? status)
    {
        // The status is stored before reloading so ServerReload sends it; a null status is passed
        // on as no status filter.
        _status = status;
        await SearchAsync();
    }

    protected virtual void OpenCreatePage()
    {
        NavigationManager.NavigateTo("Cms/BlogPosts/Create");
    }

    protected virtual void OpenEditPage(BlogPostListDto blogPost)
    {
        NavigationManager.NavigateTo($"Cms/BlogPosts/Update/{blogPost.Id}");
    }

    protected virtual async Task PublishAsync(BlogPostListDto blogPost)
    {
        try
        {
            // The table reloads only after the service call succeeds; if it throws, the reload is
            // skipped and HandleErrorAsync receives the error.
            await AppService.PublishAsync(blogPost.Id);
            if (_table != null)
            {
                await InvokeAsync(async () => { await _table.ReloadServerData(); });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task SendToReviewAsync(BlogPostListDto blogPost)
    {
        try
        {
            await AppService.SendToReviewAsync(blogPost.Id);
            if (_table != null)
            {
                await InvokeAsync(async () => { await _table.ReloadServerData(); });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task DraftAsync(BlogPostListDto blogPost)
    {
        try
        {
            await AppService.DraftAsync(blogPost.Id);
            if (_table != null)
            {
                await InvokeAsync(async () => { await _table.ReloadServerData(); });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task OpenDeleteDialogAsync(BlogPostListDto entity)
    {
        // The row is stored even when the dialog reference is null, so a later DeleteEntityAsync
        // would still act on it.
        _entityToDelete = entity;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() => _deleteDialog.ShowAsync());
        }
    }

    protected virtual async Task CloseDeleteDialogAsync()
    {
        // Clearing the row first means a confirm arriving after close finds nothing, and
        // DeleteEntityAsync returns early.
        _entityToDelete = null;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() => _deleteDialog.CloseAsync());
        }
    }

    protected virtual async Task DeleteEntityAsync()
    {
        if (_entityToDelete == null)
        {
            return;
        }
        try
        {
            // The dialog closes only after the delete succeeds. On failure it stays open with
            // _entityToDelete kept, so the user can confirm again.
            await AppService.DeleteAsync(_entityToDelete.Id);
            await CloseDeleteDialogAsync();
            if (_table != null)
            {
                await InvokeAsync(async () => { await _table.ReloadServerData(); });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
