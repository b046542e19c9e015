using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Stubs;
using Volo.Abp.Authorization;
using Volo.Abp.GlobalFeatures;
using Volo.Abp.Modularity;
using Volo.CmsKit.GlobalFeatures;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor;

// The global features are one switchboard for the whole process, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CmsKitAdmin.Tests;

/// <summary>
/// A bUnit context joined as the host joins the module: the stand-ins' registration, the module's
/// start and a signed-in admin whose permissions come from the settings (all by default).
/// </summary>
public abstract class ModuleTestContext : BunitContext, Xunit.IAsyncLifetime
{
    protected ModuleTestContext(params string[] permissions)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // A loaded machine renders a page's first dialog in more than bUnit's default second.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var settings = new Dictionary<string, string>();
        for (var i = 0; i < permissions.Length; i++)
        {
            settings["Permissions:" + i] = permissions[i];
        }

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddCmsKitStandIns();
        Services.AddCascadingAuthenticationState();
        Services.AddSingleton<AuthenticationStateProvider>(new SignedInUser(StandInAuthenticationHandler.CreateAdmin(configuration)));
        GlobalFeatureManager.Instance.Modules.CmsKit().EnableAll();
        new CmsKitProAdminBlazorMudBlazorModule().ConfigureServices(new ServiceConfigurationContext(Services));
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services only dispose asynchronously.
    Task Xunit.IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    protected T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>Renders the page inside MudBlazor's providers, as the host's layout does.</summary>
    protected IRenderedComponent<ContainerFragment> RenderPage<TPage>(params (string Name, object Value)[] parameters) where TPage : IComponent
    {
        var root = Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudSnackbarProvider>(2);
            builder.CloseComponent();
            builder.OpenComponent<TPage>(3);
            foreach (var (name, value) in parameters)
            {
                builder.AddComponentParameter(4, name, value);
            }
            builder.CloseComponent();
        });
        return root;
    }

    /// <summary>Types into the text field whose label starts with <paramref name="label"/>.</summary>
    protected static void Type(IRenderedComponent<IComponent> root, string label, string value)
    {
        root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith(label) == true)
            .Find("input, textarea").Change(value);
    }

    protected static void OpenTab(IRenderedComponent<IComponent> root, string text)
    {
        root.InvokeAsync(() => root.FindAll(".mud-tab").First(t => t.TextContent.Trim() == text).Click());
        root.WaitForAssertion(() => Xunit.Assert.Contains("mud-tab-active", root.FindAll(".mud-tab").First(t => t.TextContent.Trim() == text).ClassName));
    }

    /// <summary>Clicks the button (or menu item) whose text is <paramref name="text"/>.</summary>
    protected static void Click(IRenderedComponent<IComponent> root, string text)
    {
        root.WaitForAssertion(() => Xunit.Assert.Contains(root.FindAll("button, .mud-menu-item"), b => b.TextContent.Trim() == text));
        root.InvokeAsync(() => root.FindAll("button, .mud-menu-item").Last(b => b.TextContent.Trim() == text).Click());
    }

    private class SignedInUser : AuthenticationStateProvider
    {
        private readonly ClaimsPrincipal _user;

        public SignedInUser(ClaimsPrincipal user)
        {
            _user = user;
        }

        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(_user));
    }
}
