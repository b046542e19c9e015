// The one registration of all the stand-ins, used by the host and the tests alike: framework
// services, the stand-in sign-in's authorization pieces, MudBlazor's services and the in-memory
// back-end (every class in Stubs.Backend that implements a service interface, as a singleton
// shared by all users).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor.Services;
using Stubs.Backend;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Configuration;
using Volo.Abp.Authorization;
using Volo.Abp.Features;
using Volo.Abp.Guids;
using Volo.Abp.MudBlazorUI.Components;
using Volo.Abp.ObjectMapping;

namespace Stubs;

public static class StandInServiceCollectionExtensions
{
    public static IServiceCollection AddCmsKitStandIns(this IServiceCollection services)
    {
        services.AddLocalization();
        services.AddMudServices();
        services.AddAuthorizationCore();
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.Replace(ServiceDescriptor.Scoped<IAuthorizationService, CurrentUserAuthorizationService>());
        services.TryAddSingleton(TypeAdapterConfig.GlobalSettings);
        services.AddSingleton<IObjectMapper, MapsterObjectMapper>();
        services.AddSingleton<IGuidGenerator, SimpleGuidGenerator>();
        services.AddSingleton<IFeatureChecker, ConfigurationFeatureChecker>();
        services.AddScoped<IServerUrlProvider, HostServerUrlProvider>();
        services.AddSingleton<ICurrentApplicationConfigurationCacheResetService, NullCurrentApplicationConfigurationCacheResetService>();
        services.AddScoped<IUiMessageService, MudBlazorUiMessageService>();
        services.AddScoped<IUiNotificationService, MudBlazorUiNotificationService>();

        foreach (var type in typeof(StandInServiceCollectionExtensions).Assembly.GetTypes()
                     .Where(t => t.Namespace == typeof(StandInQuery).Namespace && t.IsClass && !t.IsAbstract && t.IsPublic))
        {
            var interfaces = type.GetInterfaces().Where(i => i.Name.EndsWith("AppService")).ToList();
            if (interfaces.Count == 0)
            {
                continue;
            }

            services.AddSingleton(type);
            foreach (var serviceInterface in interfaces)
            {
                services.AddSingleton(serviceInterface, sp => sp.GetRequiredService(type));
            }
        }

        return services;
    }

    /// <summary>Loads the seed file into every in-memory service that takes seed rows.</summary>
    public static void SeedCmsKitStandIns(this IServiceProvider serviceProvider, string seedFilePath)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(seedFilePath));
        foreach (var type in typeof(StandInServiceCollectionExtensions).Assembly.GetTypes()
                     .Where(t => typeof(IStandInSeeded).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
        {
            ((IStandInSeeded)serviceProvider.GetRequiredService(type)).Seed(document.RootElement);
        }
    }
}
