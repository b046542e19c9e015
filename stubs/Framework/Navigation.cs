// Stand-in for the framework's menu and settings-page extension points: modules add menu
// contributors and setting component contributors to options; the host builds its nav menu and
// its settings page from them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Volo.Abp.UI.Navigation
{
    public interface IMenuContributor
    {
        Task ConfigureMenuAsync(MenuConfigurationContext context);
    }

    public class MenuConfigurationContext
    {
        public MenuConfigurationContext(ApplicationMenu menu, IServiceProvider serviceProvider)
        {
            Menu = menu;
            ServiceProvider = serviceProvider;
        }

        public ApplicationMenu Menu { get; }

        public IServiceProvider ServiceProvider { get; }
    }

    public class ApplicationMenu
    {
        public List<ApplicationMenuItem> Items { get; } = new();
    }

    public class ApplicationMenuItem
    {
        /// <summary>
        /// Takes any name and display name, null included; ABP's menu item throws when either is
        /// null or white space.
        /// </summary>
        public ApplicationMenuItem(string name, string displayName, string url = null, string requiredPermissionName = null)
        {
            Name = name;
            DisplayName = displayName;
            Url = url;
            RequiredPermissionName = requiredPermissionName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Url { get; }

        public string RequiredPermissionName { get; }

        public List<ApplicationMenuItem> Items { get; } = new();

        public ApplicationMenuItem AddItem(ApplicationMenuItem item)
        {
            Items.Add(item);
            return this;
        }
    }

    public class AbpNavigationOptions
    {
        public List<IMenuContributor> MenuContributors { get; } = new();
    }
}

namespace Volo.Abp.SettingManagement.Blazor.MudBlazor.Pages.SettingManagement
{
    public interface ISettingComponentContributor
    {
        Task ConfigureAsync(SettingComponentCreationContext context);
    }

    public class SettingComponentCreationContext
    {
        public SettingComponentCreationContext(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public IServiceProvider ServiceProvider { get; }

        public List<SettingComponentGroup> Groups { get; } = new();
    }

    public class SettingComponentGroup
    {
        public SettingComponentGroup(string id, string displayName, Type componentType)
        {
            Id = id;
            DisplayName = displayName;
            ComponentType = componentType;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public Type ComponentType { get; }
    }

    public class SettingManagementComponentOptions
    {
        public List<ISettingComponentContributor> Contributors { get; } = new();
    }
}
