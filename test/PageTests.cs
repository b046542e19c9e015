/*
 * Drives the page admin list, create form and update form through bUnit, seeding pages with the
 * app service and checking what the service stores after each UI step. Seeded pages all carry the
 * content "Hello"; the last test shows that both the service and the form refuse a blank title.
 */
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.CmsKit.Admin.Pages;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Xunit;

namespace CmsKitAdmin.Tests;

public class PageTests : ModuleTestContext
{
    private IPageAdminAppService Pages => Get<IPageAdminAppService>();

    private Task<PageDto> CreatePage(string title, string slug) =>
        Pages.CreateAsync(new CreatePageInputDto { Title = title, Slug = slug, Content = "Hello" });

    [Fact]
    public async Task List_searches_and_deletes_after_confirmation()
    {
        await CreatePage("About us", "about");
        await CreatePage("Contact", "contact");
        var root = RenderPage<PageManagement>();
        root.WaitForAssertion(() => Assert.Contains("About us", root.Markup));

        // The first input is the search box; the filter applies on Enter, and "cont" matches only
        // Contact.
        root.Find("input").Input("cont");
        root.Find("input").KeyDown("Enter");
        root.WaitForAssertion(() => Assert.DoesNotContain("About us", root.Markup));
        Assert.Contains("Contact", root.Markup);

        // Only Contact is left, so the first row menu is its; the menu's Delete opens a
        // confirmation, and the second Delete click confirms it.
        root.InvokeAsync(() => root.Find(".mud-menu button").Click());
        Click(root, "Delete");
        root.WaitForAssertion(() => Assert.Contains("PageDeletionConfirmationMessage", root.Markup));
        Click(root, "Delete");

        // The store itself, not only the markup, must hold just About us.
        root.WaitForAssertion(() => Assert.Equal(new[] { "About us" }, Pages.GetListAsync(new GetPagesInputDto()).Result.Items.Select(p => p.Title)));
    }

    [Fact]
    public void Create_saves_the_page_and_returns_to_the_list()
    {
        var root = RenderPage<PageCreate>();

        Type(root, "Title", "Pricing");
        Type(root, "Slug", "pricing");
        // Find returns the first textarea: on the first tab that is the content, and after each
        // tab switch it is that tab's, as the stored Script and Style values show.
        root.Find("textarea").Change("Our prices");
        OpenTab(root, "Script");
        root.Find("textarea").Change("alert(1)");
        OpenTab(root, "Style");
        root.Find("textarea").Change("h1{}");
        Click(root, "Submit");

        // Submitting navigates back to the list, whose address ends in Cms/Pages.
        root.WaitForAssertion(() => Assert.EndsWith("Cms/Pages", Services.GetRequiredService<NavigationManager>().Uri));
        var page = Pages.GetListAsync(new GetPagesInputDto()).Result.Items.Single();
        Assert.Equal(("Pricing", "pricing", "Our prices", "alert(1)", "h1{}"), (page.Title, page.Slug, page.Content, page.Script, page.Style));
    }

    [Fact]
    public async Task Update_loads_the_page_and_saves_changes()
    {
        var page = await CreatePage("Old title", "old");
        var root = RenderPage<PageUpdate>(("Id", page.Id));
        // Typing waits until the loaded title fills the first text field, so the load comes before
        // the change.
        root.WaitForAssertion(() => Assert.Equal("Old title", root.FindComponents<global::MudBlazor.MudTextField<string>>().First().Instance.Value));

        Type(root, "Title", "New title");
        Click(root, "Submit");

        root.WaitForAssertion(() => Assert.Equal("New title", Pages.GetAsync(page.Id).Result.Title));
        Assert.EndsWith("Cms/Pages", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task A_blank_title_is_refused()
    {
        // A whitespace-only title is refused by the service with a message naming Title.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => CreatePage(" ", "blank"));
        Assert.Contains("Title", error.Message);

        var root = RenderPage<PageCreate>();
        Type(root, "Slug", "blank");
        Click(root, "Submit");

        // The form shows the required-field message without saving, and the store stays empty.
        root.WaitForAssertion(() => Assert.Contains("ThisFieldIsRequired.", root.Markup));
        Assert.Empty(Pages.GetListAsync(new GetPagesInputDto()).Result.Items);
    }
}
