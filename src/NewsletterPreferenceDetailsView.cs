/*
 * Carries a preference key, its display text and a selection flag; the strings start empty and the
 * flag false.
 */
namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public class NewsletterPreferenceDetailsView
{
    public string Preference { get; set; } = string.Empty;
    public string DisplayPreference { get; set; } = string.Empty;
    public bool IsSelected { get; set; } = false;
}
