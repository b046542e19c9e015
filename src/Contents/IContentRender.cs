/*
 * Declares an asynchronous contract that turns a content string into rendered output.
 */
using System.Threading.Tasks;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.Contents;

public interface IContentRender
{
    Task<string> RenderAsync(string content);
}
