/*
 * Lists CMS pages in a server-paged MudBlazor table, with search, create, edit and delete actions
 * gated by permissions read at initialization. The table calls ServerReload for each page change,
 * sort or search, turning table state and the current filter into a list request. Deleting takes
 * two steps: OpenDeleteDialogAsync stores the chosen page, then DeletePageAsync removes it, clears
 * the selection and reloads the table.
 */
using System;
using System.Threading.Tasks;
using MudBlazor;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.CmsKit.Admin.Pages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit
{
    [Authorize("CmsKit.Pages")]
    public partial class PageManagement
    {
        [Parameter]
        public string Culture { get; set; }

        [Inject]
        protected IPageAdminAppService PageAdminAppService { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        
        protected bool HasCreatePermission { get; set; }
        protected bool HasUpdatePermission { get; set; }
        protected bool HasDeletePermission { get; set; }
        
        protected override async Task OnInitializedAsync()
        {
            await SetPermissionsAsync();
        }

        /// <summary>
        /// Each flag is read once here, so later grant changes show only after the component
        /// initializes again.
        /// </summary>
        protected virtual async Task SetPermissionsAsync()
        {
            HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Pages.Create");
            HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Pages.Update");
            HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Pages.Delete");
        }

        /// <summary>
        /// Converts the table's paging state into a skip/take request: with Page 2 and PageSize 10
        /// it skips 20 rows and asks for 10, filtered by the current search text.
        /// </summary>
        private async Task<TableData<PageDto>> ServerReload(TableState state, System.Threading.CancellationToken cancellationToken)
        {
            var input = new GetPagesInputDto
            {
                Filter = _filter,
                SkipCount = state.Page * state.PageSize,
                MaxResultCount = state.PageSize,
                Sorting = GetSorting(state)
            };

            var result = await PageAdminAppService.GetListAsync(input);

            return new TableData<PageDto>
            {
                TotalItems = (int)result.TotalCount,
                Items = result.Items
            };
        }
        
        /// <summary>
        /// Returns null when no column or direction is chosen, leaving the order to the service; a
        /// Descending sort on Title yields "Title DESC", an Ascending one just "Title".
        /// </summary>
        private static string GetSorting(TableState state)
        {
            if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
            {
                return null;
            }

            return state.SortDirection == SortDirection.Descending
                ? state.SortLabel + " DESC"
                : state.SortLabel;
        }

        protected virtual async Task SearchAsync()
        {
            // _table stays null until the component has rendered, so an earlier search does
            // nothing; reloading re-runs ServerReload with the current _filter.
            if (_table != null)
            {
                await InvokeAsync(_table.ReloadServerData);
            }
        }

        protected virtual async Task OnSearchKeyDown(KeyboardEventArgs e)
        {
            // Only Enter starts a search, so typing alone does not query the service.
            if (e.Key == "Enter")
            {
                await SearchAsync();
            }
        }

        protected virtual Task OpenCreatePageAsync()
        {
            // Relative path, resolved against the app's base URI.
            NavigationManager.NavigateTo("Cms/Pages/Create");
            return Task.CompletedTask;
        }

        protected virtual Task OpenEditPageAsync(PageDto page)
        {
            NavigationManager.NavigateTo($"Cms/Pages/Update/{page.Id}");
            return Task.CompletedTask;
        }

        protected virtual async Task OpenDeleteDialogAsync(PageDto page)
        {
            // Stored before the dialog opens so DeletePageAsync knows which page to remove.
            _pageToDelete = page;

            if (_deleteDialog != null)
            {
                await InvokeAsync(() => _deleteDialog.ShowAsync());
            }
        }

        protected virtual async Task CloseDeleteDialogAsync()
        {
            _pageToDelete = null;

            if (_deleteDialog != null)
            {
                await InvokeAsync(() => _deleteDialog.CloseAsync());
            }
        }

        protected virtual async Task DeletePageAsync()
        {
            if (_pageToDelete == null)
            {
                return;
            }

            // Close and reload run only after a successful delete; on failure the dialog stays
            // open with the page still selected and the error goes to HandleErrorAsync.
            try
            {
                await PageAdminAppService.DeleteAsync(_pageToDelete.Id);
                await CloseDeleteDialogAsync();

                if (_table != null)
                {
                    await InvokeAsync(_table.ReloadServerData);
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }
    }
}
