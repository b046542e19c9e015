using Mapster;
using Volo.CmsKit.Admin.Comments;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor;

/// <summary>
/// Members with the same name map by convention; only the members whose names differ are set here.
/// </summary>
public class CmsKitProAdminBlazorMudBlazorMappingConfig : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<CommentWithAuthorDto, CommentManagement.CommentWithAuthorViewModel>()
            .Map(dest => dest.UserName, src => src.Author.UserName);
    }
}
