/*
 * Drives the FAQ admin pages through bUnit. Each test seeds groups, sections and questions through
 * the admin app services, renders a page, and works it by clicking and typing in the rendered
 * markup. It then checks both the shown table and what the services return afterwards. Table cells
 * are read by index, with cell 0 holding the actions menu, so the column and row-menu helpers
 * depend on each page's column layout. Clicks go through InvokeAsync and results are awaited with
 * WaitForAssertion, because the pages load data and render their buttons asynchronously after the
 * first render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Volo.CmsKit.Admin.Faqs;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.WidgetComponents;
using Xunit;

namespace CmsKitAdmin.Tests;

/// <summary>
/// Tests of the FAQ group, section and question pages and the FAQ widget editor. The assertions
/// expect the store to hold only what the test itself created: for example, Group_create_saves_it
/// expects exactly one stored group, Shop.
/// </summary>
public class FaqTests : ModuleTestContext
{
    /// <summary>
    /// Expression-bodied, so each access resolves the service again through Get instead of keeping
    /// it.
    /// </summary>
    private IFaqGroupAdminAppService Groups => Get<IFaqGroupAdminAppService>();
    private IFaqSectionAdminAppService Sections => Get<IFaqSectionAdminAppService>();
    private IFaqQuestionAdminAppService Questions => Get<IFaqQuestionAdminAppService>();
    /// <summary>
    /// Read on every access, so after a click it reflects where the page has navigated to.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Creates a group and returns only its new Id, which the section helpers take as their parent.
    /// </summary>
    private async Task<Guid> Group(string name) => (await Groups.CreateAsync(new CreateFaqGroupDto { Name = name })).Id;

    private async Task<Guid> Section(Guid groupId, string name, int order = 0) =>
        (await Sections.CreateAsync(new CreateFaqSectionDto { GroupId = groupId, Name = name, Order = order })).Id;

    /// <summary>
    /// Text is derived from the title, e.g. title "How long" stores text "How long?", so callers
    /// give only a title and an order.
    /// </summary>
    private async Task<Guid> Question(Guid sectionId, string title, int order) =>
        (await Questions.CreateAsync(new CreateFaqQuestionDto { SectionId = sectionId, Title = title, Text = title + "?", Order = order })).Id;

    /// <summary>
    /// Always creates group Shop with section Shipping, then adds the titles in the given order
    /// with orders counted from 1. For example, ("First", "Second") gives First = 1 and Second = 2.
    /// With no titles it returns an empty section, which the header, create and go-back tests use.
    /// </summary>
    private async Task<Guid> SectionWithQuestions(params string[] titles)
    {
        var sectionId = await Section(await Group("Shop"), "Shipping");
        for (var i = 0; i < titles.Length; i++)
        {
            await Question(sectionId, titles[i], i + 1);
        }

        return sectionId;
    }

    /// <summary>
    /// Blocks on .Result so it can be used inside synchronous assertions; names come in the order
    /// the service returns them.
    /// </summary>
    private List<string> GroupNames() => Groups.GetAllAsync().Result.Select(g => g.Name).ToList();

    /// <summary>
    /// Filtered by SectionId, so questions of other sections never appear in the result.
    /// </summary>
    private List<string> Titles(Guid sectionId) =>
        Questions.GetListAsync(new FaqQuestionListFilterDto { SectionId = sectionId }).Result.Items.Select(q => q.Title).ToList();

    /// <summary>The text of the given cell in each table row (cell 0 holds the actions menu).</summary>
    private static List<string> Column(IRenderedComponent<IComponent> root, int cell) =>
        root.FindAll(".mud-table-body tr").Select(tr => tr.QuerySelectorAll("td")[cell].TextContent.Trim()).ToList();

    /// <summary>Opens the actions menu of the row showing <paramref name="rowText"/> and clicks an item.</summary>
    private static void RowAction(IRenderedComponent<IComponent> root, string rowText, string item)
    {
        // Waits until the text appears as a name in cell 1 (the groups page) or cell 2 (sections
        // and questions, where cell 1 holds the order). This keeps the row search from running
        // before the data has loaded.
        root.WaitForAssertion(() => Assert.Contains(rowText, Column(root, 1).Concat(Column(root, 2))));
        // Takes the first row with any cell whose trimmed text equals rowText exactly, so rows are
        // matched by whole cell text, not by substring, and clicks that row's menu button.
        root.InvokeAsync(() => root.FindAll(".mud-table-body tr")
            .First(tr => tr.QuerySelectorAll("td").Any(td => td.TextContent.Trim() == rowText))
            .QuerySelector(".mud-menu button")!.Click());
        // The menu's items only appear after the button click renders, hence the waiting click
        // rather than a direct one.
        ClickShown(root, item);
    }

    /// <summary>Clicks the button or menu item once it is shown (the page renders after its permission checks).</summary>
    private static void ClickShown(IRenderedComponent<IComponent> root, string text)
    {
        // Matches a button or a MudBlazor menu item by its trimmed text, and waits because such
        // buttons appear only after the page's permission checks have rendered.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll("button, .mud-menu-item"), b => b.TextContent.Trim() == text));
        Click(root, text);
    }

    /// <summary>
    /// Clicks the first sort label whose trimmed text equals header; the sort tests call it twice
    /// and expect descending order after the second click.
    /// </summary>
    private static void SortBy(IRenderedComponent<IComponent> root, string header)
    {
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(l => l.TextContent.Trim() == header).Click());
    }

    private static void Select<T>(IRenderedComponent<IComponent> root, string label, T value)
    {
        // Finds the MudSelect whose value type is exactly T and whose label starts with the given
        // text, then raises ValueChanged as if a user had picked the value. The type argument
        // selects the component: the page filter is reached with Select<Guid?> so null can clear
        // it, while a plain Guid argument reaches the group picker in the dialog.
        root.InvokeAsync(() => root.FindComponents<MudSelect<T>>().First(s => s.Instance.Label.StartsWith(label)).Instance.ValueChanged.InvokeAsync(value));
    }

    // ---- groups ----

    [Fact]
    public async Task Groups_list_shows_section_counts_and_searches()
    {
        // Shop gets one section and Account none, so in name order the count column reads 0, then
        // 1.
        await Section(await Group("Shop"), "Shipping");
        await Group("Account");
        var root = RenderPage<FaqGroupManagement>();
        // Before any sort is clicked the rows are in name order, Account before Shop.
        root.WaitForAssertion(() => Assert.Equal(new[] { "Account", "Shop" }, Column(root, 1)));
        Assert.Equal(new[] { "0", "1" }, Column(root, 2));

        // The search runs on Enter: "sho" matches Shop but not Account.
        root.Find("input").Input("sho");
        root.Find("input").KeyDown("Enter");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shop" }, Column(root, 1)));
    }

    [Fact]
    public async Task Groups_sort_by_name_descending()
    {
        await Group("Account");
        await Group("Shop");
        var root = RenderPage<FaqGroupManagement>();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Account", "Shop" }, Column(root, 1)));

        // Same header twice; the expected result after the second click is descending, Shop before
        // Account.
        SortBy(root, "Name");
        SortBy(root, "Name");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shop", "Account" }, Column(root, 1)));
    }

    [Fact]
    public async Task Groups_next_page_shows_the_rest()
    {
        // Names carry a two-digit number, Group 01 to Group 11, so name order equals number order.
        // With ten rows on the first page, Group 11 is the only row on the next.
        for (var i = 1; i <= 11; i++)
        {
            await Group($"Group {i:00}");
        }

        var root = RenderPage<FaqGroupManagement>();
        root.WaitForAssertion(() => Assert.Equal(10, Column(root, 1).Count));

        // The pager's next button is found by its aria-label.
        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());

        root.WaitForAssertion(() => Assert.Equal(new[] { "Group 11" }, Column(root, 1)));
    }

    [Fact]
    public void Group_create_saves_it()
    {
        var root = RenderPage<FaqGroupManagement>();

        // NewFaqGroup is the exact text of the create button; the dialog counts as open once
        // CreateGroup appears in the markup.
        ClickShown(root, "NewFaqGroup");
        root.WaitForAssertion(() => Assert.Contains("CreateGroup", root.Markup));
        Type(root, "Name", "Shop");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shop" }, Column(root, 1)));
        // The stored names are checked as well as the table, so a table change alone would not
        // pass.
        Assert.Equal(new[] { "Shop" }, GroupNames());
    }

    [Fact]
    public async Task Group_edit_saves_the_new_name()
    {
        await Group("Shop");
        var root = RenderPage<FaqGroupManagement>();

        RowAction(root, "Shop", "Edit");
        // Waits until the dialog's Name field holds the current name, so the new name is not typed
        // before the group has loaded.
        root.WaitForAssertion(() => Assert.Equal("Shop", root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith("Name") == true).Instance.Value));
        Type(root, "Name", "Store");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Store" }, Column(root, 1)));
        Assert.Equal(new[] { "Store" }, GroupNames());
    }

    [Fact]
    public async Task Group_delete_waits_for_the_confirmation()
    {
        await Group("Shop");
        await Group("Account");
        var root = RenderPage<FaqGroupManagement>();

        // Delete first opens a confirmation; while it is shown both groups are still stored, and
        // only the dialog's own Delete button removes Shop.
        RowAction(root, "Shop", "Delete");
        root.WaitForAssertion(() => Assert.Contains("ItemWillBeDeletedMessage", root.Markup));
        Assert.Equal(2, GroupNames().Count);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Account" }, Column(root, 1)));
        Assert.Equal(new[] { "Account" }, GroupNames());
    }

    [Fact]
    public void Tab_buttons_link_the_groups_and_sections_pages()
    {
        // Single throws unless exactly one link has that text, so a missing or duplicated tab link
        // fails the test.
        string Link(IRenderedComponent<IComponent> page, string text) =>
            page.FindAll("a").Single(a => a.TextContent.Trim() == text).GetAttribute("href")!;

        var groups = RenderPage<FaqGroupManagement>();
        Assert.Equal("/Cms/Faqs", Link(groups, "Sections"));

        var sections = Render<FaqManagement>();
        Assert.Equal("/Cms/Faqs/Groups", Link(sections, "Groups"));
    }

    // ---- sections ----

    [Fact]
    public async Task Sections_list_shows_order_and_question_count_and_searches()
    {
        // Shipping gets order 2 and one question, Billing gets order 1 and none. Sorted by order
        // this reads Billing (1, 0 questions) then Shipping (2, 1 question).
        var shop = await Group("Shop");
        await Question(await Section(shop, "Shipping", 2), "How long", 1);
        await Section(shop, "Billing", 1);
        var root = RenderPage<FaqManagement>();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Billing", "Shipping" }, Column(root, 2)));
        // On this page cell 1 holds the order, cell 2 the name and cell 3 the question count.
        Assert.Equal(new[] { "1", "2" }, Column(root, 1));
        Assert.Equal(new[] { "0", "1" }, Column(root, 3));

        root.Find("input").Input("ship");
        root.Find("input").KeyDown("Enter");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shipping" }, Column(root, 2)));
    }

    [Fact]
    public async Task Sections_filter_by_group_and_all()
    {
        await Section(await Group("Shop"), "Shipping");
        var account = await Group("Account");
        await Section(account, "Login");
        var root = RenderPage<FaqManagement>();
        root.WaitForAssertion(() => Assert.Equal(2, Column(root, 2).Count));

        // Filters to Account; passing null afterwards clears the filter, and both sections show
        // again.
        Select<Guid?>(root, "GroupName", account);
        root.WaitForAssertion(() => Assert.Equal(new[] { "Login" }, Column(root, 2)));

        Select<Guid?>(root, "GroupName", null);
        root.WaitForAssertion(() => Assert.Equal(2, Column(root, 2).Count));
    }

    [Fact]
    public async Task Sections_sort_by_name_descending()
    {
        var shop = await Group("Shop");
        await Section(shop, "Billing", 1);
        await Section(shop, "Shipping", 2);
        var root = RenderPage<FaqManagement>();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Billing", "Shipping" }, Column(root, 2)));

        SortBy(root, "Name");
        SortBy(root, "Name");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shipping", "Billing" }, Column(root, 2)));
    }

    [Fact]
    public async Task Sections_next_page_shows_the_rest()
    {
        var shop = await Group("Shop");
        // Orders 1 to 11 follow the names, so Section 11 lands alone on the second page of ten.
        for (var i = 1; i <= 11; i++)
        {
            await Section(shop, $"Section {i:00}", i);
        }

        var root = RenderPage<FaqManagement>();
        root.WaitForAssertion(() => Assert.Equal(10, Column(root, 2).Count));

        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());

        root.WaitForAssertion(() => Assert.Equal(new[] { "Section 11" }, Column(root, 2)));
    }

    [Fact]
    public async Task Section_create_saves_it_in_the_chosen_group_with_its_order()
    {
        await Group("Account");
        var shop = await Group("Shop");
        var root = RenderPage<FaqManagement>();

        ClickShown(root, "NewFaq");
        root.WaitForAssertion(() => Assert.Contains("Name *", root.Markup));
        // T is inferred as Guid here, which targets the dialog's group select and not the Guid?
        // filter on the page.
        Select(root, "GroupName", shop);
        Type(root, "Name", "Shipping");
        // The dialog has a single numeric field, the order; Change sets it to 3, which the stored
        // section must carry.
        root.FindComponents<MudNumericField<int>>().Single().Find("input").Change("3");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Shipping" }, Column(root, 2)));
        var section = Sections.GetListAsync(new FaqSectionListFilterDto()).Result.Items.Single();
        // Group, name and order are compared together as one tuple.
        Assert.Equal((shop, "Shipping", 3), (section.GroupId, section.Name, section.Order));
    }

    [Fact]
    public async Task Section_edit_saves_the_changes()
    {
        var sectionId = await Section(await Group("Shop"), "Shipping", 1);
        var account = await Group("Account");
        var root = RenderPage<FaqManagement>();

        RowAction(root, "Shipping", "Edit");
        root.WaitForAssertion(() => Assert.Equal("Shipping", root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith("Name") == true).Instance.Value));
        // Moves the section to Account and renames it; the order is not touched and must stay 1.
        Select(root, "GroupName", account);
        Type(root, "Name", "Delivery");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Delivery" }, Column(root, 2)));
        var section = await Sections.GetAsync(sectionId);
        Assert.Equal((account, "Delivery", 1), (section.GroupId, section.Name, section.Order));
    }

    [Fact]
    public async Task Section_delete_waits_for_the_confirmation()
    {
        var shop = await Group("Shop");
        await Section(shop, "Shipping");
        await Section(shop, "Billing");
        var root = RenderPage<FaqManagement>();

        RowAction(root, "Shipping", "Delete");
        // The confirmation names the section; the total count stays 2 until Delete is confirmed.
        root.WaitForAssertion(() => Assert.Contains("Delete Shipping?", root.Markup));
        Assert.Equal(2, Sections.GetListAsync(new FaqSectionListFilterDto()).Result.TotalCount);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Billing" }, Column(root, 2)));
        Assert.Equal(1, Sections.GetListAsync(new FaqSectionListFilterDto()).Result.TotalCount);
    }

    [Fact]
    public async Task Section_manage_questions_opens_its_questions()
    {
        var sectionId = await Section(await Group("Shop"), "Shipping");
        var root = RenderPage<FaqManagement>();

        RowAction(root, "Shipping", "ManageQuestions");

        // The action navigates to the questions page of that section, addressed by its Id.
        root.WaitForAssertion(() => Assert.EndsWith($"Cms/Faqs/Questions/{sectionId}", Uri));
    }

    [Fact]
    public async Task Section_copy_widget_code_writes_the_shortcode_and_notifies()
    {
        await Section(await Group("Shop"), "Shipping");
        var root = RenderPage<FaqManagement>();

        RowAction(root, "Shipping", "CopyWidgetCode");

        root.WaitForAssertion(() => Assert.Contains("CopiedWidgetCode", root.Markup));
        // bUnit's JSInterop records the clipboard call; its one argument is the widget shortcode
        // built from the group and section names.
        Assert.Equal("[Widget Type=\"Faq\" groupName=\"Shop\" sectionName=\"Shipping\"]",
            JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments.Single());
    }

    // ---- questions ----

    [Fact]
    public async Task Questions_header_names_the_section()
    {
        var sectionId = await SectionWithQuestions();

        // The section Id reaches the page as its SectionId parameter.
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        // The name comes from SectionWithQuestions, which always names the section Shipping.
        root.WaitForAssertion(() => Assert.Contains("Questions of Shipping", root.Markup));
    }

    [Fact]
    public async Task Questions_list_in_order()
    {
        var sectionId = await Section(await Group("Shop"), "Shipping");
        // Created in reverse order, so the expected list can only come from sorting by Order, not
        // by creation.
        await Question(sectionId, "Second", 2);
        await Question(sectionId, "First", 1);

        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        root.WaitForAssertion(() => Assert.Equal(new[] { "First", "Second" }, Column(root, 2)));
        Assert.Equal(new[] { "1", "2" }, Column(root, 1));
    }

    [Fact]
    public async Task Question_create_saves_it_in_the_section()
    {
        var sectionId = await SectionWithQuestions();
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        ClickShown(root, "NewQuestion");
        root.WaitForAssertion(() => Assert.Contains("Title *", root.Markup));
        Type(root, "Title", "How long");
        Type(root, "Text", "Two days");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "How long" }, Column(root, 2)));
        // The text typed into the Text field is read back through the service for that section.
        Assert.Equal("Two days", Questions.GetListAsync(new FaqQuestionListFilterDto { SectionId = sectionId }).Result.Items.Single().Text);
    }

    [Fact]
    public async Task Question_edit_saves_the_changes()
    {
        var sectionId = await SectionWithQuestions("How long");
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        RowAction(root, "How long", "Edit");
        root.WaitForAssertion(() => Assert.Equal("How long", root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith("Title") == true).Instance.Value));
        Type(root, "Title", "How fast");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "How fast" }, Column(root, 2)));
        Assert.Equal(new[] { "How fast" }, Titles(sectionId));
    }

    [Fact]
    public async Task Question_move_up_notifies_and_shows_the_new_order()
    {
        var sectionId = await SectionWithQuestions("First", "Second");
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        // MoveUp on the second question swaps it with the first.
        RowAction(root, "Second", "MoveUp");

        // Both conditions sit in one WaitForAssertion, so the new order and the success notice
        // must hold in the same render.
        root.WaitForAssertion(() =>
        {
            Assert.Equal(new[] { "Second", "First" }, Column(root, 2));
            Assert.Contains("SuccessfullyMovedUp", root.Markup);
        });
    }

    [Fact]
    public async Task Question_move_down_notifies_and_shows_the_new_order()
    {
        var sectionId = await SectionWithQuestions("First", "Second");
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        RowAction(root, "First", "MoveDown");

        root.WaitForAssertion(() =>
        {
            Assert.Equal(new[] { "Second", "First" }, Column(root, 2));
            Assert.Contains("SuccessfullyMovedDown", root.Markup);
        });
    }

    [Fact]
    public async Task Moving_the_first_question_up_shows_the_error_and_keeps_the_order()
    {
        var sectionId = await SectionWithQuestions("First", "Second");
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        // Moving the first question up is refused: the error text appears, no success notice is
        // shown, and both the table and the stored titles keep First before Second.
        RowAction(root, "First", "MoveUp");

        root.WaitForAssertion(() => Assert.Contains("The first question cannot be moved up.", root.Markup));
        Assert.DoesNotContain("SuccessfullyMovedUp", root.Markup);
        Assert.Equal(new[] { "First", "Second" }, Column(root, 2));
        Assert.Equal(new[] { "First", "Second" }, Titles(sectionId));
    }

    [Fact]
    public async Task Question_delete_waits_for_the_confirmation()
    {
        var sectionId = await SectionWithQuestions("First", "Second");
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        // While the confirmation is shown both questions are still stored; only the dialog's
        // Delete removes First.
        RowAction(root, "First", "Delete");
        root.WaitForAssertion(() => Assert.Contains("ItemWillBeDeletedMessage", root.Markup));
        Assert.Equal(2, Titles(sectionId).Count);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Second" }, Column(root, 2)));
        Assert.Equal(new[] { "Second" }, Titles(sectionId));
    }

    [Fact]
    public async Task Questions_go_back_returns_to_the_sections()
    {
        var sectionId = await SectionWithQuestions();
        var root = RenderPage<FaqQuestionsManagement>(("SectionId", sectionId));

        ClickShown(root, "GoBack");

        // GoBack returns to the sections page at /Cms/Faqs.
        root.WaitForAssertion(() => Assert.EndsWith("/Cms/Faqs", Uri));
    }

    // ---- widget editor ----

    [Fact]
    public void Faq_widget_editor_renders_the_group_name_and_section_name_fields()
    {
        var root = RenderPage<FaqComponent>();

        // The editor has exactly these two text fields. Their input names, groupName and
        // sectionName, match the attribute names in the shortcode that the sections page copies.
        Assert.Equal(new[] { "GroupName *", "Name *" }, root.FindComponents<MudTextField<string>>().Select(f => f.Instance.Label));
        Assert.NotNull(root.Find("[name=groupName]"));
        Assert.NotNull(root.Find("[name=sectionName]"));
    }
}
