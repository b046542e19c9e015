/*
 * Exercises the menu items, tags and global resources pages through bUnit. Tests seed data through
 * the admin app services, drive the rendered tree, table and dialogs, and then check both the
 * rendered result and the stored state. Every wait passes the shared Wait timeout. Act opens a
 * row's menu, waits for the action, and opens its dialog through OpenDialog; typing and saving
 * then happen in that dialog. OpenMenus and OpenTags wait for a known text before returning, so no
 * test acts on a page that has not loaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Bunit.Rendering;
using Volo.CmsKit.Admin.GlobalResources;
using Volo.CmsKit.Admin.Menus;
using Volo.CmsKit.Admin.Pages;
using Volo.CmsKit.Admin.Tags;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Xunit;

namespace CmsKitAdmin.Tests;

public class MenusTests : ModuleTestContext
{
    // Generous: the first save in a run compiles its mappings, which is slow on a busy machine.
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private IMenuItemAdminAppService Menus => Get<IMenuItemAdminAppService>();

    private ITagAdminAppService Tags => Get<ITagAdminAppService>();

    /// <summary>
    /// The Url is derived from the name, e.g. "News" gives "/news"; a null parentId makes a root
    /// item.
    /// </summary>
    private Task<Volo.CmsKit.Menus.MenuItemDto> AddItem(string name, Guid? parentId = null) =>
        Menus.CreateAsync(new MenuItemCreateInput { DisplayName = name, Url = "/" + name.ToLowerInvariant(), ParentId = parentId });

    /// <summary>
    /// Sorted by name, so the result depends neither on the service's order nor on the tree
    /// structure.
    /// </summary>
    private string[] StoredItems() => Menus.GetListAsync().Result.Items.Select(i => i.DisplayName).OrderBy(n => n).ToArray();

    /// <summary>
    /// Each tree item's label paragraph in document order, which lists a parent before its
    /// children, e.g. Home then News.
    /// </summary>
    private string[] TreeItems(IRenderedComponent<ContainerFragment> root) =>
        root.FindAll(".mud-treeview-item-content p").Select(p => p.TextContent).ToArray();

    /// <summary>Opens the actions menu of the tree item or table row that shows <paramref name="name"/> and clicks the action.</summary>
    private static void Act(IRenderedComponent<ContainerFragment> root, string rowSelector, string name, string action)
    {
        // Matches rows by substring and takes the last match, so when several elements contain the
        // name, the later one in the document is used.
        root.InvokeAsync(() => root.FindAll(rowSelector).Last(r => r.TextContent.Contains(name)).QuerySelector(".mud-menu button").Click());
        // Waits until the opened menu lists the action before clicking it.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll(".mud-menu-item"), m => m.TextContent.Trim() == action), Wait);
        OpenDialog(root, action);
    }

    private static void OpenDialog(IRenderedComponent<ContainerFragment> root, string buttonText)
    {
        Click(root, buttonText);
        // Waits until a MudBlazor dialog is in the markup, so the typing that follows reaches the
        // dialog's fields.
        root.WaitForAssertion(() => root.Find(".mud-dialog"), Wait);
    }

    private IRenderedComponent<ContainerFragment> OpenMenus()
    {
        var root = RenderPage<MenuManagement>();
        // The MenuItems text shows the page has rendered past its loading.
        root.WaitForAssertion(() => Assert.Contains("MenuItems", root.Markup), Wait);
        return root;
    }

    private static void PickFromPopover(IRenderedComponent<ContainerFragment> root, string text)
    {
        // Waits until the open popover lists the text, then clicks the first list item whose
        // trimmed text equals it exactly.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll(".mud-popover-open .mud-list-item"), i => i.TextContent.Trim() == text), Wait);
        root.InvokeAsync(() => root.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim() == text).Click());
    }

    [Fact]
    public async Task Menu_tree_shows_children_and_collapses_and_expands()
    {
        var home = await AddItem("Home");
        await AddItem("News", home.Id);
        var root = OpenMenus();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Home", "News" }, TreeItems(root)), Wait);

        // Home has the only expand button. The first click collapses it: its aria-label turns to
        // Expand and the collapse container loses the mud-collapse-entered class.
        root.InvokeAsync(() => root.Find(".mud-treeview-item-expand-button").Click());
        root.WaitForAssertion(() => Assert.Equal("Expand", root.Find(".mud-treeview-item-expand-button").GetAttribute("aria-label")), Wait);
        Assert.DoesNotContain("mud-collapse-entered", root.Find(".mud-collapse-container").ClassName);

        // A second click expands it again, and the label goes back to Collapse.
        root.InvokeAsync(() => root.Find(".mud-treeview-item-expand-button").Click());
        root.WaitForAssertion(() => Assert.Equal("Collapse", root.Find(".mud-treeview-item-expand-button").GetAttribute("aria-label")), Wait);
    }

    [Fact]
    public void New_root_item_by_url_is_stored_and_shown()
    {
        var root = OpenMenus();

        OpenDialog(root, "NewMenuItem");
        Type(root, "Url", "/home");
        Type(root, "DisplayName", "Home");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Home" }, TreeItems(root)), Wait);
        var item = Menus.GetListAsync().Result.Items.Single();
        // Created from the toolbar button rather than a row, so the item has no parent.
        Assert.Null(item.ParentId);
        Assert.Equal("/home", Menus.GetAsync(item.Id).Result.Url);
    }

    [Fact]
    public async Task Sub_item_is_added_under_its_parent()
    {
        var home = await AddItem("Home");
        var root = OpenMenus();

        // AddSubMenuItem taken from Home's row makes the new item Home's child, checked afterwards
        // through ParentId.
        Act(root, ".mud-treeview-item-content", "Home", "AddSubMenuItem");
        Type(root, "Url", "/news");
        Type(root, "DisplayName", "News");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Home", "News" }, TreeItems(root)), Wait);
        Assert.Equal(home.Id, Menus.GetListAsync().Result.Items.Single(i => i.DisplayName == "News").ParentId);
    }

    [Fact]
    public async Task Item_by_page_takes_the_page_picked_on_the_page_tab()
    {
        var page = await Get<IPageAdminAppService>().CreateAsync(new CreatePageInputDto { Title = "About us", Slug = "about" });
        var root = OpenMenus();

        OpenDialog(root, "NewMenuItem");
        OpenTab(root, "Page");
        // The selector skips the autocomplete so it reaches the page select; MouseDown on its
        // input control opens the popover.
        root.Find(".mud-dialog .mud-select:not(.mud-autocomplete) .mud-input-control").MouseDown();
        PickFromPopover(root, "About us");
        Type(root, "DisplayName", "About");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "About" }, TreeItems(root)), Wait);
        var item = Menus.GetAsync(Menus.GetListAsync().Result.Items.Single().Id).Result;
        // The picked page supplies the item's page Id and title, and its Url becomes the slug with
        // a leading slash: slug about gives /about.
        Assert.Equal((page.Id, "About us", "/about"), (item.PageId, item.PageTitle, item.Url));
    }

    [Fact]
    public void Required_permission_is_picked_from_the_autocomplete()
    {
        var root = OpenMenus();

        OpenDialog(root, "NewMenuItem");
        Type(root, "Url", "/home");
        Type(root, "DisplayName", "Home");
        // Typing Tags.Cr filters the autocomplete's permission names so that CmsKit.Tags.Create
        // can be picked.
        root.Find(".mud-autocomplete input").Input("Tags.Cr");
        PickFromPopover(root, "CmsKit.Tags.Create");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Home" }, TreeItems(root)), Wait);
        Assert.Equal("CmsKit.Tags.Create", Menus.GetAsync(Menus.GetListAsync().Result.Items.Single().Id).Result.RequiredPermissionName);
    }

    [Fact]
    public async Task Edit_stores_the_item_and_updates_the_tree()
    {
        var home = await AddItem("Home");
        await AddItem("News", home.Id);
        var root = OpenMenus();

        Act(root, ".mud-treeview-item-content", "News", "Edit");
        // Waits until the edit dialog's Url field holds /news, the url AddItem derived for News,
        // before the name is changed.
        root.WaitForAssertion(() => Assert.Equal("/news", root.FindComponents<global::MudBlazor.MudTextField<string>>().First(f => f.Instance.Label.StartsWith("Url")).Instance.Value), Wait);
        Type(root, "DisplayName", "Latest");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Home", "Latest" }, TreeItems(root)), Wait);
        Assert.Equal(new[] { "Home", "Latest" }, StoredItems());
    }

    [Fact]
    public async Task Delete_removes_the_item_after_the_confirmation()
    {
        await AddItem("Home");
        await AddItem("Contact");
        var root = OpenMenus();

        Act(root, ".mud-treeview-item-content", "Contact", "Delete");
        // While the confirmation is shown, both items are still stored.
        root.WaitForAssertion(() => Assert.Contains("Delete the menu item Contact?", root.Markup), Wait);
        Assert.Equal(2, StoredItems().Length);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Home" }, TreeItems(root)), Wait);
        Assert.Equal(new[] { "Home" }, StoredItems());
    }

    [Fact]
    public async Task Deleting_an_item_with_children_deletes_the_children_too()
    {
        // Home has the child News and News has the child Archive; deleting Home removes all three
        // and leaves only Contact.
        var home = await AddItem("Home");
        var news = await AddItem("News", home.Id);
        await AddItem("Archive", news.Id);
        await AddItem("Contact");
        var root = OpenMenus();

        Act(root, ".mud-treeview-item-content", "Home", "Delete");
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Contact" }, TreeItems(root)), Wait);
        Assert.Equal(new[] { "Contact" }, StoredItems());
    }

    private IRenderedComponent<ContainerFragment> OpenTags()
    {
        var root = RenderPage<TagManagement>();
        root.WaitForAssertion(() => Assert.Contains("NewTag", root.Markup), Wait);
        return root;
    }

    /// <summary>
    /// Each row's cells after the actions cell, trimmed and joined with spaces, e.g. "BlogPost
    /// tag01" for entity type then name.
    /// </summary>
    private static string[] Rows(IRenderedComponent<ContainerFragment> root) =>
        root.FindAll("tbody tr").Select(r => string.Join(" ", r.QuerySelectorAll("td").Skip(1).Select(c => c.TextContent.Trim()))).ToArray();

    /// <summary>
    /// Formats stored tags the same way as Rows, so both can be compared against the same strings.
    /// </summary>
    private string[] StoredTags() => Tags.GetListAsync(new TagGetListInput()).Result.Items.Select(t => $"{t.EntityType} {t.Name}").ToArray();

    [Fact]
    public async Task Tags_list_searches_and_pages()
    {
        // Twelve tags, tag01 to tag12: ten show on the first page and tag11 and tag12 on the
        // second. Searching tag0 matches tag01 to tag09, which is nine rows.
        for (var i = 1; i <= 12; i++)
        {
            await Tags.CreateAsync(new TagCreateDto { EntityType = "BlogPost", Name = $"tag{i:00}" });
        }

        var root = OpenTags();
        root.WaitForAssertion(() => Assert.Equal(10, Rows(root).Length), Wait);
        Assert.Equal("BlogPost tag01", Rows(root)[0]);

        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());
        root.WaitForAssertion(() => Assert.Equal(new[] { "BlogPost tag11", "BlogPost tag12" }, Rows(root)), Wait);

        root.Find("input").Input("tag0");
        root.Find("input").KeyDown("Enter");
        root.WaitForAssertion(() => Assert.Equal(9, Rows(root).Length), Wait);
    }

    [Fact]
    public void Tag_is_created_for_an_entity_type_from_the_definitions()
    {
        var root = OpenTags();

        OpenDialog(root, "NewTag");
        // The dialog's select offers the entity types; Page is picked from its popover.
        root.Find(".mud-dialog .mud-select .mud-input-control").MouseDown();
        PickFromPopover(root, "Page");
        Type(root, "Name", "news");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Page news" }, Rows(root)), Wait);
        Assert.Equal(new[] { "Page news" }, StoredTags());
    }

    [Fact]
    public async Task Tag_name_is_edited()
    {
        await Tags.CreateAsync(new TagCreateDto { EntityType = "BlogPost", Name = "news" });
        var root = OpenTags();
        root.WaitForAssertion(() => Assert.Single(Rows(root)), Wait);

        Act(root, "tbody tr", "news", "Edit");
        Type(root, "Name", "updates");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "BlogPost updates" }, Rows(root)), Wait);
        Assert.Equal(new[] { "BlogPost updates" }, StoredTags());
    }

    [Fact]
    public async Task Tag_is_deleted_after_the_confirmation()
    {
        await Tags.CreateAsync(new TagCreateDto { EntityType = "BlogPost", Name = "news" });
        await Tags.CreateAsync(new TagCreateDto { EntityType = "BlogPost", Name = "old" });
        var root = OpenTags();
        root.WaitForAssertion(() => Assert.Equal(2, Rows(root).Length), Wait);

        Act(root, "tbody tr", "old", "Delete");
        root.WaitForAssertion(() => Assert.Contains("Delete the tag old?", root.Markup), Wait);
        Assert.Equal(2, StoredTags().Length);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "BlogPost news" }, Rows(root)), Wait);
        Assert.Equal(new[] { "BlogPost news" }, StoredTags());
    }

    [Fact]
    public void A_blank_tag_name_is_refused_and_shown()
    {
        var root = OpenTags();

        OpenDialog(root, "NewTag");
        // A name made only of spaces: the dialog shows the required message and no tag is stored.
        Type(root, "Name", "  ");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Contains("The Name field is required.", root.Markup), Wait);
        Assert.Empty(StoredTags());
    }

    /// <summary>
    /// Single throws if more than one text field is rendered, so this relies on only the active
    /// tab's field being shown.
    /// </summary>
    private static string ShownText(IRenderedComponent<ContainerFragment> root) =>
        root.FindComponents<global::MudBlazor.MudTextField<string>>().Single().Instance.Value;

    [Fact]
    public async Task Global_script_and_style_load()
    {
        await Get<IGlobalResourceAdminAppService>().SetGlobalResourcesAsync(new GlobalResourcesUpdateDto { Script = "alert(1)", Style = "h1{}" });

        var root = RenderPage<GlobalResourceManagement>();

        root.WaitForAssertion(() => Assert.Equal("alert(1)", ShownText(root)), Wait);
        // Switching to the Style tab swaps the shown field, so ShownText now reads the style.
        OpenTab(root, "Style");
        root.WaitForAssertion(() => Assert.Equal("h1{}", ShownText(root)), Wait);
    }

    [Fact]
    public void Global_resources_save_stores_both_and_shows_success()
    {
        var root = RenderPage<GlobalResourceManagement>();

        // Script is typed on the first tab and Style after switching; one SaveChanges must store
        // both and show the success text.
        Type(root, "Script", "alert(1)");
        OpenTab(root, "Style");
        Type(root, "Style", "h1{}");
        Click(root, "SaveChanges");

        root.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", root.Markup), Wait);
        var stored = Get<IGlobalResourceAdminAppService>().GetAsync().Result;
        Assert.Equal(("alert(1)", "h1{}"), (stored.ScriptContent, stored.StyleContent));
    }
}
