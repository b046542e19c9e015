/*
 * Checks the host around the admin pages: the navigation menu's links and their permission
 * filtering, the widgets page, the contact settings, and the router's refusal of unauthorized
 * pages. HostTests run with the permissions ModuleTestContext grants by default.
 * HostWithoutTagsPermissionTests passes a shorter list to the base constructor, so the menu and
 * router are checked against missing permissions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Host.Components;
using Host.Components.Layout;
using Host.Components.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.GlobalFeatures;
using Volo.CmsKit.Admin.Contact;
using Volo.CmsKit.Admin.Polls;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKitProAdminSettingGroup;
using Xunit;

namespace CmsKitAdmin.Tests;

public class HostTests : ModuleTestContext
{
    [Fact]
    public void Menu_lists_an_item_for_each_page()
    {
        var menu = Render<NavMenu>();

        var links = menu.FindAll("a").Select(a => a.GetAttribute("href")).ToList();
        // Compared in order, so the order of the menu items is part of what is checked; the
        // newsletters link is the only one under /CmsKit.
        Assert.Equal(
            new[] { "/Cms/Pages", "/Cms/Blogs", "/Cms/BlogPosts", "/Cms/Tags", "/Cms/Comments", "/Cms/Menus/Items", "/Cms/GlobalResources", "/Cms/Polls", "/CmsKit/Newsletters", "/Cms/Faqs", "/Cms/PageFeedbacks", "/Widgets", "/Settings" },
            links);
    }

    [Fact]
    public async Task Widgets_page_shows_the_faq_and_poll_editors_under_their_type_names()
    {
        // A poll is created so the poll editor's picker has an entry to choose; its name is what
        // the list shows and its code is what the select stores.
        await Get<IPollAdminAppService>().CreateAsync(new CreatePollDto { Question = "Best day?", Name = "best-day", Code = "c1", StartDate = DateTime.Now });

        var page = RenderPage<Widgets>();

        Assert.Equal(new[] { "Faq", "Poll" }, page.FindAll("h6").Select(h => h.TextContent));
        Assert.NotNull(page.Find("[name=groupName]"));
        var picker = page.FindComponent<MudSelect<string>>();
        await page.InvokeAsync(() => picker.Instance.OpenMenu());
        // The click sits inside WaitForAssertion, so it is retried until the open popover lists
        // the best-day entry.
        page.WaitForAssertion(() => page.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Trim() == "best-day").Click());
        // Picking the entry shown as best-day sets the select's value to the poll's code, c1.
        page.WaitForAssertion(() => Assert.Equal("c1", picker.Instance.Value));
    }

    [Fact]
    public void Contact_settings_save_stores_the_receiver_address()
    {
        var settings = RenderPage<CmsKitProAdminSettingManagementComponent>();

        settings.Find("input").Change("editor@example.com");
        settings.FindAll("button").Single(b => b.TextContent.Contains("Save")).Click();

        settings.WaitForAssertion(() =>
            Assert.Equal("editor@example.com", Get<IContactSettingsAppService>().GetAsync().Result.ReceiverEmailAddress));
    }

    [Fact]
    public void Contact_settings_render_nothing_with_the_contact_feature_off()
    {
        // GlobalFeatureManager.Instance is a static shared instance, so the feature is enabled
        // again in finally; otherwise later tests in the same process would run with Contact off.
        GlobalFeatureManager.Instance.Disable("CmsKit.Contact");
        try
        {
            var settings = RenderPage<CmsKitProAdminSettingManagementComponent>();

            Assert.Empty(settings.FindAll("input"));
        }
        finally
        {
            GlobalFeatureManager.Instance.Enable("CmsKit.Contact");
        }
    }
}

public class HostWithoutTagsPermissionTests : ModuleTestContext
{
    /// <summary>
    /// Grants every permission in StandInPermissions.All except CmsKit.Tags and CmsKit.Pages.
    /// </summary>
    public HostWithoutTagsPermissionTests()
        : base(StandInPermissions.All.Where(p => p != "CmsKit.Tags" && p != "CmsKit.Pages").ToArray())
    {
    }

    [Fact]
    public void Menu_hides_an_item_without_its_permission()
    {
        var menu = Render<NavMenu>();

        // The Tags link is hidden while the Blogs link stays, which shows the menu filters each
        // item by its own permission.
        Assert.DoesNotContain(menu.FindAll("a"), a => a.GetAttribute("href") == "/Cms/Tags");
        Assert.Contains(menu.FindAll("a"), a => a.GetAttribute("href") == "/Cms/Blogs");
    }

    [Fact]
    public void A_page_refuses_a_user_without_its_permission()
    {
        // The address is set before Routes is rendered, so the router resolves /Cms/Pages, whose
        // permission was left out above.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/Cms/Pages");

        var routes = Render<Routes>();

        routes.WaitForAssertion(() => Assert.Contains("You are not authorized", routes.Markup));
    }
}
