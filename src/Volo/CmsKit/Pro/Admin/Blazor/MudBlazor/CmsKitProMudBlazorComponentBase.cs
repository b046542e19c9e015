/*
 * Points the inherited localizer of the module's components at CmsKitResource.
 */
using Volo.Abp.AspNetCore.Components;
using Volo.CmsKit.Localization;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor;

public abstract class CmsKitProMudBlazorComponentBase : AbpComponentBase
{
    protected CmsKitProMudBlazorComponentBase()
    {
        LocalizationResource = typeof(CmsKitResource);
    }
}
