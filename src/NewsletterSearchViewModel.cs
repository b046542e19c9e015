/*
 * Holds one string constant named for a null selection value.
 */
namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public class NewsletterSearchViewModel
{
    public const string NullSelectionValue = "empty_value";
}
