/*
 * Holds the table and dialog references, the page pending deletion and the search text.
 */
using MudBlazor;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit
{
    public partial class PageManagement
    {
        private MudTable<Volo.CmsKit.Admin.Pages.PageDto> _table;
        private MudDialog _deleteDialog;
        private Volo.CmsKit.Admin.Pages.PageDto _pageToDelete;
        private string _filter;
    }
}
