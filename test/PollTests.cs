/*
 * Drives the poll management page and the poll picker widget through bUnit, seeding polls through
 * the app service and checking both the table and what the service stores. CreatePoll derives each
 * name from the question and gives each poll a random eight-character code, and votes are added
 * with AddVote. The helpers find rows by question text, open a row's menu, and read or reorder the
 * options table inside the poll dialog. The constructor adds a configuration holding one widget
 * name, Sidebar, which the create test picks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Stubs.Backend;
using Volo.CmsKit.Admin.Polls;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.WidgetComponents;
using Xunit;

namespace CmsKitAdmin.Tests;

public class PollTests : ModuleTestContext
{
    /// <summary>
    /// Runs after the base constructor, which built the signed-in admin from its own configuration
    /// object, so this second configuration leaves the permissions unchanged.
    /// </summary>
    public PollTests()
    {
        // The widget names come from the host's settings; the stand-in reads the last IConfiguration.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Polls:Widgets:0"] = "Sidebar" }).Build());
    }

    /// <summary>The first dialog or mapping of a run takes longer than bUnit's default second.</summary>
    private static readonly TimeSpan Slow = TimeSpan.FromSeconds(10);

    private PollAdminAppService Polls => Get<PollAdminAppService>();

    /// <summary>
    /// Name lowercases the question and turns spaces into hyphens, "Oldest poll" becoming
    /// "oldest-poll"; Code is "c" plus seven hex digits of a new Guid, eight characters in all.
    /// Options take their position as a 1-based Order and a fresh Id.
    /// </summary>
    private Task<PollWithDetailsDto> CreatePoll(string question, params string[] options) =>
        Polls.CreateAsync(new CreatePollDto
        {
            Question = question,
            Name = question.ToLower().Replace(" ", "-"),
            Code = "c" + Guid.NewGuid().ToString("N")[..7],
            StartDate = DateTime.Now,
            PollOptions = new Collection<PollOptionDto>(options.Select((t, i) => new PollOptionDto { Id = Guid.NewGuid(), Text = t, Order = i + 1 }).ToList())
        });

    /// <summary>
    /// MaxResultCount 100 lifts the list above any default page size so every stored poll is
    /// returned.
    /// </summary>
    private List<PollDto> Stored() => Polls.GetListAsync(new GetPollListInput { MaxResultCount = 100 }).Result.Items.ToList();

    /// <summary>
    /// The question is the trimmed text of each body row's second cell.
    /// </summary>
    private static List<string> Rows(IRenderedComponent<IComponent> root) =>
        root.FindAll(".mud-table-body tr").Select(r => r.QuerySelector("td:nth-child(2)")!.TextContent.Trim()).ToList();

    /// <summary>Waits for the button or menu item to be shown, then clicks it.</summary>
    private static void ClickShown(IRenderedComponent<IComponent> root, string text)
    {
        // Waits up to Slow for the first dialog's contents before Click's own wait and click.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll("button, .mud-menu-item"), b => b.TextContent.Trim() == text), Slow);
        Click(root, text);
    }

    private static void RowMenu(IRenderedComponent<IComponent> root, string question, string item)
    {
        root.WaitForAssertion(() => Assert.Contains(question, Rows(root)), Slow);
        // The row's .mud-menu button opens its menu; ClickShown then waits for the item.
        root.InvokeAsync(() => root.FindAll(".mud-table-body tr").First(r => r.TextContent.Contains(question)).QuerySelector(".mud-menu button")!.Click());
        ClickShown(root, item);
    }

    /// <summary>
    /// Rows with an input give its value, so renamed options read as typed; other rows give their
    /// trimmed text.
    /// </summary>
    private static List<string> Options(IRenderedComponent<IComponent> root) =>
        root.FindAll(".mud-dialog .mud-table-body tr").Select(r => r.QuerySelector("input")?.GetAttribute("value") ?? r.TextContent.Trim()).ToList();

    /// <summary>Clicks an option row's button (0 up, 1 down, 2 remove) and waits for the new order.</summary>
    private static void OptionButton(IRenderedComponent<IComponent> root, int row, int button, params string[] expected)
    {
        // With Monday, Friday, Sunday, row 2 button 0 moves Sunday up, giving Monday, Sunday,
        // Friday.
        root.InvokeAsync(() => root.FindAll(".mud-dialog .mud-table-body tr")[row].QuerySelectorAll("button")[button].Click());
        root.WaitForAssertion(() => Assert.Equal(expected, Options(root)));
    }

    private static void AddOption(IRenderedComponent<IComponent> root, string text)
    {
        // Counts rows first, so the wait ends only when the added option appears.
        var count = Options(root).Count;
        Type(root, "NewOption", text);
        Click(root, "AddNew");
        root.WaitForAssertion(() => Assert.Equal(count + 1, Options(root).Count));
    }

    [Fact]
    public async Task List_searches_sorts_and_pages()
    {
        // Created out of question order: 05, 10, 02, 07, 12, 04, 09, 01, 06, 11, 03, 08 (newest first by default).
        for (var i = 1; i <= 12; i++)
        {
            // i * 5 % 13 spreads the numbers: i = 3 gives 15 % 13 = 2, shown as "Poll 02" by the
            // 00 format.
            await CreatePoll($"Poll {i * 5 % 13:00}", "Yes", "No");
        }

        var root = RenderPage<PollManagement>();
        root.WaitForAssertion(() => Assert.Equal(10, Rows(root).Count));

        root.Find("input").Input("Poll 1");
        root.Find("input").KeyDown("Enter");
        // Of the twelve, "Poll 1" matches 10, 11 and 12; newest first they come as 11 (created
        // tenth), 12 (fifth) and 10 (second).
        root.WaitForAssertion(() => Assert.Equal(new[] { "Poll 11", "Poll 12", "Poll 10" }, Rows(root)));

        root.Find("input").Input("");
        root.Find("input").KeyDown("Enter");
        root.WaitForAssertion(() => Assert.Equal(10, Rows(root).Count));
        // Clicking the Question header sorts ascending, so Poll 01 leads and the second page holds
        // the last two, Poll 11 and Poll 12.
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(l => l.TextContent.Trim() == "Question").Click());
        root.WaitForAssertion(() => Assert.Equal("Poll 01", Rows(root)[0]));
        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());
        root.WaitForAssertion(() => Assert.Equal(new[] { "Poll 11", "Poll 12" }, Rows(root)));
    }

    [Fact]
    public void Create_fills_the_name_and_code_and_saves_the_reordered_options()
    {
        var root = RenderPage<PollManagement>();
        ClickShown(root, "NewPoll");
        // Typing sits inside the wait so it retries until the dialog's Question field exists.
        root.WaitForAssertion(() => Type(root, "Question", "Best Day Ever"), Slow);
        string Field(string label) => root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith(label) == true).Instance.Value;
        // The page fills Name from the question the way CreatePoll does, and a generated
        // eight-character Code that saving must keep unchanged.
        root.WaitForAssertion(() => Assert.Equal("best-day-ever", Field("Name")));
        var code = Field("Code");
        Assert.Equal(8, code.Length);

        // Opening the Widget select lists the names from settings; Sidebar is picked from the open
        // popover.
        root.InvokeAsync(() => root.FindComponents<MudSelect<string>>().Single(s => s.Instance.Label == "Widget").Instance.OpenMenu());
        root.WaitForAssertion(() => Assert.Contains(root.FindAll(".mud-popover-open .mud-list-item"), i => i.TextContent.Contains("Sidebar")));
        root.InvokeAsync(() => root.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains("Sidebar")).Click());
        // GoToDate and the checkbox change set the end date and the vote count flag, both checked
        // on the stored poll below.
        root.InvokeAsync(() => root.FindComponents<MudDatePicker>().Single(p => p.Instance.Label == "EndDate").Instance.GoToDate(new DateTime(2030, 5, 1)));
        root.FindComponents<MudCheckBox<bool>>().Single(c => c.Instance.Label == "ShowVoteCount").Find("input").Change(true);

        OpenTab(root, "Options");
        AddOption(root, "Monday");
        AddOption(root, "Friday");
        AddOption(root, "Sunday");
        // Sunday moves above Friday, then row 0, Monday, is removed, leaving Sunday and Friday as
        // Order 1 and 2.
        OptionButton(root, 2, 0, "Monday", "Sunday", "Friday");
        OptionButton(root, 0, 2, "Sunday", "Friday");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Contains("Best Day Ever", Rows(root)));
        // Stored().Single() also proves the dialog saved exactly one poll.
        var poll = Polls.GetAsync(Stored().Single().Id).Result;
        Assert.Equal(("best-day-ever", code, "Sidebar", new DateTime(2030, 5, 1), true), (poll.Name, poll.Code, poll.Widget, poll.EndDate, poll.ShowVoteCount));
        Assert.Equal(new[] { "Sunday", "Friday" }, poll.PollOptions.OrderBy(o => o.Order).Select(o => o.Text));
    }

    [Fact]
    public void Fewer_than_two_options_shows_the_warning_and_saves_nothing()
    {
        var root = RenderPage<PollManagement>();
        ClickShown(root, "NewPoll");
        root.WaitForAssertion(() => Type(root, "Question", "Lonely"), Slow);
        OpenTab(root, "Options");
        // One option is below the two the form needs, so Save shows the localized warning key and
        // stores nothing.
        AddOption(root, "Only one");

        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Contains("Poll:YouShouldCreateAtLeastTwoOptions", root.Markup));
        Assert.Empty(Stored());
    }

    [Fact]
    public async Task Edit_loads_the_poll_and_saves_the_changed_question_and_options()
    {
        var created = await CreatePoll("Old question", "A", "B", "C");
        var root = RenderPage<PollManagement>();
        RowMenu(root, "Old question", "Edit");
        // The dialog has loaded once its Question field shows the stored question.
        root.WaitForAssertion(() => Assert.Equal("Old question", root.FindComponents<MudTextField<string>>().First(f => f.Instance.Label?.StartsWith("Question") == true).Instance.Value), Slow);

        Type(root, "Question", "New question");
        OpenTab(root, "Options");
        root.WaitForAssertion(() => Assert.Equal(new[] { "A", "B", "C" }, Options(root)));
        // Renaming B changes the row's input; then row 2, C, moves up, giving A, C, Bee.
        root.FindAll(".mud-dialog .mud-table-body tr")[1].QuerySelector("input")!.Change("Bee");
        OptionButton(root, 2, 0, "A", "C", "Bee");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Contains("New question", Rows(root)));
        var poll = Polls.GetAsync(created.Id).Result;
        // Name follows the changed question, becoming "new-question".
        Assert.Equal(("New question", "new-question"), (poll.Question, poll.Name));
        Assert.Equal(new[] { "A", "C", "Bee" }, poll.PollOptions.OrderBy(o => o.Order).Select(o => o.Text));
    }

    [Fact]
    public async Task Delete_removes_the_poll_after_the_confirmation()
    {
        await CreatePoll("Keep me", "Yes", "No");
        await CreatePoll("Remove me", "Yes", "No");
        var root = RenderPage<PollManagement>();
        RowMenu(root, "Remove me", "Delete");
        root.WaitForAssertion(() => Assert.Contains("PollDeletionConfirmationMessage", root.Markup));
        // Deletion waits for the confirmation: both polls remain while the dialog is open.
        Assert.Equal(2, Stored().Count);

        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Keep me" }, Stored().Select(p => p.Question)));
        // Both the store and the table must drop the poll.
        root.WaitForAssertion(() => Assert.Equal(new[] { "Keep me" }, Rows(root)));
    }

    [Fact]
    public async Task Results_of_a_poll_without_votes_say_so()
    {
        await CreatePoll("Quiet poll", "Yes", "No");
        var root = RenderPage<PollManagement>();
        RowMenu(root, "Quiet poll", "ShowResults");

        root.WaitForAssertion(() => Assert.Contains("NoVotes", root.Find(".mud-dialog").TextContent));
        // One progress bar per option is still drawn when nobody has voted.
        Assert.Equal(2, root.FindAll(".mud-dialog .mud-progress-linear").Count);
    }

    [Fact]
    public async Task Results_show_each_options_votes_and_percentage()
    {
        var poll = await CreatePoll("Busy poll", "Red", "Green", "Blue");
        // The third argument is the number of votes, as the totals below show: 1 for Red, 2 for
        // Green, 3 in all.
        Polls.AddVote(poll.Id, poll.PollOptions[0].Id, 1);
        Polls.AddVote(poll.Id, poll.PollOptions[1].Id, 2);
        var root = RenderPage<PollManagement>();
        RowMenu(root, "Busy poll", "ShowResults");

        root.WaitForAssertion(() => Assert.Contains("Votes: 3", root.Find(".mud-dialog").TextContent));
        var text = root.Find(".mud-dialog").TextContent;
        // Percentages are cut to whole numbers: 2 of 3 shows 66%, not 67%; TextContent joins name,
        // percentage and count without spaces.
        Assert.Contains("Red33% (1)", text);
        Assert.Contains("Green66% (2)", text);
        Assert.Contains("Blue0% (0)", text);
    }

    [Fact]
    public async Task Copy_widget_code_writes_the_shortcode_to_the_clipboard()
    {
        var poll = await CreatePoll("Shared poll", "Yes", "No");
        var root = RenderPage<PollManagement>();
        RowMenu(root, "Shared poll", "CopyWidgetCode");

        root.WaitForAssertion(() => Assert.Contains("CopiedWidgetCode", root.Markup));
        // Loose JS interop records the clipboard call without a handler; its first argument is the
        // Poll widget shortcode with this poll's code.
        Assert.Equal($"[Widget Type=\"Poll\" Code=\"{poll.Code}\"]", JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments[0]);
    }

    [Fact]
    public async Task Poll_picker_lists_every_poll_by_name_and_keeps_the_chosen_code()
    {
        var oldest = await CreatePoll("Oldest poll", "Yes", "No");
        // Ten newer polls push the oldest past ten, so a list of only the ten newest would miss
        // it.
        for (var i = 1; i <= 10; i++)
        {
            await CreatePoll($"Newer {i}", "Yes", "No");
        }

        var root = RenderPage<PollsComponent>();
        var select = root.FindComponent<MudSelect<string>>();
        root.InvokeAsync(() => select.Instance.OpenMenu());
        // Twelve items: one for each of the eleven polls plus one more entry the select lists.
        root.WaitForAssertion(() => Assert.Equal(12, root.FindAll(".mud-popover-open .mud-list-item").Count));
        // Items show the poll Name, and choosing one sets the select's Value to that poll's Code.
        root.InvokeAsync(() => root.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent.Trim() == "oldest-poll").Click());

        root.WaitForAssertion(() => Assert.Equal(oldest.Code, select.Instance.Value));
    }
}
