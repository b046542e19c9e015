/*
 * Registers the module's services when the host calls ConfigureServices. It adds a Mapster config,
 * filled from the module's mapping registrations, as a singleton. It adds a scoped newsletter
 * state, which is shared by the components of one circuit under interactive server rendering,
 * along with the menu and settings contributors. It also adds the module's assembly to the router
 * options.
 */
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.Modularity;
using Volo.Abp.SettingManagement.Blazor.MudBlazor.Pages.SettingManagement;
using Volo.Abp.UI.Navigation;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Menus;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Settings;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor;

/// <summary>
/// The module's start: the host calls ConfigureServices once, and it registers what the module owns.
/// </summary>
public class CmsKitProAdminBlazorMudBlazorModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var mappingConfig = new TypeAdapterConfig();
        new CmsKitProAdminBlazorMudBlazorMappingConfig().Register(mappingConfig);
        context.Services.AddSingleton(mappingConfig);

        context.Services.AddScoped<NewslettersManagementState>();

        context.Services.Configure<AbpNavigationOptions>(options =>
        {
            options.MenuContributors.Add(new CmsKitProAdminMenuContributor());
        });

        context.Services.Configure<SettingManagementComponentOptions>(options =>
        {
            options.Contributors.Add(new CmsKitProAdminSettingComponentContributor());
        });

        context.Services.Configure<AbpRouterOptions>(options =>
        {
            // The host passes AdditionalAssemblies to MapRazorComponents, so without this line the
            // module's pages get no routes.
            options.AdditionalAssemblies.Add(typeof(CmsKitProAdminBlazorMudBlazorModule).Assembly);
        });
    }
}
