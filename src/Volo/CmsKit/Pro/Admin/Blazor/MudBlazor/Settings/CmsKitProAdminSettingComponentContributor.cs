using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.SettingManagement.Blazor.MudBlazor.Pages.SettingManagement;
using Volo.CmsKit.Localization;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKitProAdminSettingGroup;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Settings;

/// <summary>
/// Adds the module's settings component (the contact settings) as a group of the settings page.
/// </summary>
public class CmsKitProAdminSettingComponentContributor : ISettingComponentContributor
{
    public Task ConfigureAsync(SettingComponentCreationContext context)
    {
        var l = context.ServiceProvider.GetRequiredService<IStringLocalizer<CmsKitResource>>();
        context.Groups.Add(new SettingComponentGroup("Volo.CmsKitPro", l["CmsKit"], typeof(CmsKitProAdminSettingManagementComponent)));
        return Task.CompletedTask;
    }
}
