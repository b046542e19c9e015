using MudBlazor;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.WidgetComponents
{
    public partial class FaqComponent:CmsKitProMudBlazorComponentBase
    {
    }
}
