/*
 * Declares synchronous Markdown-to-HTML rendering; HTML tags and XSS prevention both default to
 * true.
 */
namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.Renderers;

public interface IMarkdownToHtmlRenderer
{
    string Render(string rawMarkdown, bool allowHtmlTags = true, bool preventXSS = true);
}
