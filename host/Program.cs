// The example host: a Blazor Web App (interactive server) that does the host's part and no more.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Stubs;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.Authorization;
using Volo.Abp.GlobalFeatures;
using Volo.Abp.Modularity;
using Volo.CmsKit.GlobalFeatures;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddAuthentication(StandInAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, StandInAuthenticationHandler>(StandInAuthenticationHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddCmsKitStandIns();

// The module's global features are on, but for those the settings name in "DisabledGlobalFeatures".
GlobalFeatureManager.Instance.Modules.CmsKit().EnableAll();
foreach (var feature in builder.Configuration.GetSection("DisabledGlobalFeatures").Get<string[]>() ?? [])
{
    GlobalFeatureManager.Instance.Disable(feature);
}

new CmsKitProAdminBlazorMudBlazorModule().ConfigureServices(new ServiceConfigurationContext(builder.Services));

var app = builder.Build();

app.Services.SeedCmsKitStandIns(Path.Combine(AppContext.BaseDirectory, "seed.json"));

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapCmsKitStandInEndpoints();

// Pages check their [Authorize] policies while rendering (AuthorizeRouteView), so that a page the
// user may not see answers with the layout's "not authorized" message.
app.MapRazorComponents<Host.Components.App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(app.Services.GetRequiredService<IOptions<AbpRouterOptions>>().Value.AdditionalAssemblies.ToArray())
    .AllowAnonymous();

app.Run();
