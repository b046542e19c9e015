using System;
using System.Linq;
using Bunit;
using Host.Components;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Stubs.Backend;
using Volo.CmsKit.Admin.PageFeedbacks;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Xunit;

namespace CmsKitAdmin.Tests;

public class CommentsTests : ModuleTestContext
{
    private CommentAdminAppService Comments => Get<CommentAdminAppService>();

    private PageFeedbackAdminAppService Feedbacks => Get<PageFeedbackAdminAppService>();

    private NavigationManager Navigation => Get<NavigationManager>();

    /// <summary>
    /// Defaults to user alice, entity type BlogPost, entity id "post-1" and one day ago. Since the
    /// date is relative to DateTime.Now, the comment falls inside the list's default seven-day
    /// window. The method returns the new comment's Id.
    /// </summary>
    private Guid AddComment(string text, string userName = "alice", string entityType = "BlogPost", double daysAgo = 1, Guid? repliedCommentId = null) =>
        Comments.AddComment(entityType, "post-1", text, userName, DateTime.Now.AddDays(-daysAgo), repliedCommentId).Id;

    /// <summary>
    /// Each row becomes its cells joined by "|", leaving out the first cell. A comment row reads as
    /// user, entity type, text and then date, as in "alice|BlogPost|Recent one|…".
    /// </summary>
    private static string[] Rows(IRenderedComponent<IComponent> root) =>
        root.FindAll(".mud-table-body tr").Select(r => string.Join("|", r.Children.Skip(1).Select(c => c.TextContent.Trim()))).ToArray();

    // Other builds share these machines, so a render may take longer than bUnit's one second.
    private static void Wait(IRenderedComponent<IComponent> root, Action assertion) => root.WaitForAssertion(assertion, TimeSpan.FromSeconds(10));

    private static void OpenMenu(IRenderedComponent<IComponent> root, string rowText, string item)
    {
        // Single throws unless exactly one row contains the text, so the texts used with this
        // helper must be unique on the page.
        root.InvokeAsync(() => root.FindAll(".mud-table-body tr").Single(r => r.TextContent.Contains(rowText)).QuerySelector(".mud-menu button").Click());
        Wait(root, () => Assert.Contains(root.FindAll(".mud-menu-item"), m => m.TextContent.Trim() == item));
        Click(root, item);
    }

    /// <summary>
    /// Calls the picker's DateChanged callback directly instead of driving its calendar; the picker
    /// is found by its exact label.
    /// </summary>
    private static void SetDate(IRenderedComponent<IComponent> root, string label, DateTime date) =>
        root.InvokeAsync(() => root.FindComponents<MudDatePicker>().Single(p => p.Instance.Label == label).Instance.DateChanged.InvokeAsync(date));

    /// <summary>
    /// Sets the select's value through its ValueChanged callback, found by exact label, without
    /// opening the list.
    /// </summary>
    private static void Select(IRenderedComponent<IComponent> root, string label, string value) =>
        root.InvokeAsync(() => root.FindComponents<MudSelect<string>>().Single(s => s.Instance.Label == label).Instance.ValueChanged.InvokeAsync(value));

    [Fact]
    public void Comment_list_opens_on_the_last_seven_days_with_each_authors_name()
    {
        AddComment("Recent one", "alice", daysAgo: 3);
        AddComment("Old one", "bob", daysAgo: 9);

        var root = RenderPage<CommentManagement>();

        // The comment from three days ago is shown and the one from nine days ago is not. The
        // trailing date cell is cut off before comparing.
        Wait(root, () => Assert.Equal(new[] { "alice|BlogPost|Recent one" }, Rows(root).Select(r => r[..r.LastIndexOf('|')])));
    }

    [Fact]
    public void Comment_list_filters_by_user_name_and_entity_type()
    {
        AddComment("Alice on a post", "alice", "BlogPost");
        AddComment("Alice on a product", "alice", "Product");
        AddComment("Bob on a post", "bob", "BlogPost");
        var root = RenderPage<CommentManagement>();
        Wait(root, () => Assert.Equal(3, Rows(root).Length));

        // "ali" matches alice as part of the name, and the entity-type filter drops the Product
        // comment.
        Type(root, "Username", "ali");
        Type(root, "EntityType", "BlogPost");
        Click(root, "Search");

        Wait(root, () => Assert.Equal(new[] { "Alice on a post" }, Rows(root).Select(r => r.Split('|')[2])));
    }

    [Fact]
    public void Comment_date_filter_takes_the_start_day_from_midnight_and_the_whole_end_day()
    {
        // The four times are one tick before the start day, the start day's midnight, 23.9 hours
        // into the end day (March 12) and the midnight after it. Only the middle two lie in the
        // range.
        var day = new DateTime(2020, 3, 10);
        foreach (var (text, time) in new[] { ("Day before", day.AddTicks(-1)), ("Start midnight", day), ("End evening", day.AddDays(2).AddHours(23.9)), ("Day after", day.AddDays(3)) })
        {
            Comments.AddComment("BlogPost", "post-1", text, "alice", time);
        }
        var root = RenderPage<CommentManagement>();

        SetDate(root, "StartDate", day);
        SetDate(root, "EndDate", day.AddDays(2));
        Click(root, "Search");

        // The later comment comes first in the expected order.
        Wait(root, () => Assert.Equal(new[] { "End evening", "Start midnight" }, Rows(root).Select(r => r.Split('|')[2])));
    }

    [Fact]
    public void Comment_list_opens_a_comments_details()
    {
        var id = AddComment("Look at me");
        var root = RenderPage<CommentManagement>();
        Wait(root, () => Assert.Single(Rows(root)));

        OpenMenu(root, "Look at me", "Details");

        // The Details item navigates to the comment's detail route.
        Wait(root, () => Assert.EndsWith($"/Cms/Comments/Details/{id}", Navigation.Uri));
    }

    [Fact]
    public void Comment_list_deletes_after_the_confirmation()
    {
        AddComment("Keep me");
        AddComment("Delete me");
        var root = RenderPage<CommentManagement>();
        Wait(root, () => Assert.Equal(2, Rows(root).Length));

        OpenMenu(root, "Delete me", "Delete");
        Wait(root, () => Assert.Contains("CommentDeletionConfirmationMessage", root.Markup));
        // Opening the confirmation has not deleted the comment yet.
        Assert.Equal(2, Comments.GetListAsync(new()).Result.TotalCount);
        Click(root, "Delete");

        Wait(root, () => Assert.Equal(new[] { "Keep me" }, Rows(root).Select(r => r.Split('|')[2])));
        Assert.Equal("Keep me", Comments.GetListAsync(new()).Result.Items.Single().Text);
    }

    [Fact]
    public void Comment_details_show_the_comment_and_its_replies_filtered_by_user_name()
    {
        // A fixed creation time is used so the card's formatted time can be matched exactly below.
        var id = Comments.AddComment("Product", "PRD-7", "The question", "alice", new DateTime(2020, 3, 10, 14, 5, 0)).Id;
        AddComment("Answer from bob", "bob", repliedCommentId: id);
        AddComment("Answer from carol", "carol", repliedCommentId: id);
        AddComment("Unrelated", "bob");
        var root = RenderPage<CommentDetail>(("Id", id));
        // Only the two replies to this comment are listed; the unrelated comment is not.
        Wait(root, () => Assert.Equal(2, Rows(root).Length));

        var card = root.Find(".mud-simple-table").TextContent;
        // The card shows entity type, entity id, text, user name and the creation time, formatted
        // by DateTime.ToString in the current culture.
        foreach (var expected in new[] { "Product", "PRD-7", "The question", "alice", new DateTime(2020, 3, 10, 14, 5, 0).ToString() })
        {
            Assert.Contains(expected, card);
        }

        Type(root, "Username", "bob");
        Click(root, "Search");

        // In reply rows the text is at index 1, after the user name.
        Wait(root, () => Assert.Equal(new[] { "Answer from bob" }, Rows(root).Select(r => r.Split('|')[1])));
    }

    [Fact]
    public void Comment_details_open_a_reply_and_ReplyTo_shows_the_comment_it_answers()
    {
        var question = AddComment("The question", "alice");
        var reply = AddComment("The answer", "bob", repliedCommentId: question);
        Navigation.NavigateTo($"/Cms/Comments/Details/{question}");
        // Routes is rendered so the detail page changes when the URL does, which a directly
        // rendered page would not do.
        var routes = Render<Routes>();
        Wait(routes, () => Assert.Single(Rows(routes)));

        OpenMenu(routes, "The answer", "Details");

        Wait(routes, () => Assert.Contains("The answer", routes.Find(".mud-simple-table").TextContent));
        // The reply itself has no replies, so its table is empty.
        Assert.Empty(Rows(routes));
        Assert.EndsWith($"/Cms/Comments/Details/{reply}", Navigation.Uri);

        // The router follows the link's href; bUnit does not navigate on an anchor's click.
        Navigation.NavigateTo(routes.Find(".mud-simple-table a").GetAttribute("href"));

        Wait(routes, () => Assert.Contains("The question", routes.Find(".mud-simple-table").TextContent));
        // Back on the question, its single reply is listed again.
        Wait(routes, () => Assert.Equal(new[] { "bob|The answer" }, Rows(routes).Select(r => r[..r.LastIndexOf('|')])));
    }

    /// <summary>
    /// Dates fall on the given day of January 2020, so the last cell of each row tells the
    /// feedbacks apart.
    /// </summary>
    private void AddFeedback(string entityType, string entityId, string url, bool isUseful, bool isHandled = false, string userNote = null, string adminNote = null, int day = 1) =>
        Feedbacks.AddPageFeedback(entityType, entityId, url, isUseful, userNote, new DateTime(2020, 1, day), isHandled, adminNote);

    [Fact]
    public void Page_feedbacks_filter_by_each_field()
    {
        // This one matches every filter set below: entity type Page, id "pricing", a URL
        // containing "pric", not useful and not handled.
        AddFeedback("Page", "pricing", "/pricing", false, day: 1);
        // Each of these differs from the one above in one field only.
        AddFeedback("BlogPost", "pricing", "/pricing", false, day: 2);
        AddFeedback("Page", "about", "/pricing", false, day: 3);
        AddFeedback("Page", "pricing", "/other", false, day: 4);
        AddFeedback("Page", "pricing", "/pricing", true, day: 5);
        AddFeedback("Page", "pricing", "/pricing", false, isHandled: true, day: 6);
        var root = RenderPage<PageFeedbacksManagement>();
        Wait(root, () => Assert.Equal(6, Rows(root).Length));

        Select(root, "EntityType", "Page");
        Type(root, "EntityId", "pricing");
        Type(root, "URL", "pric");
        Select(root, "IsUseful", "False");
        Select(root, "IsHandled", "False");
        Click(root, "Search");

        // Only the day-1 feedback is left; the others each fail one filter.
        Wait(root, () => Assert.Equal(new DateTime(2020, 1, 1).ToString(), Assert.Single(Rows(root)).Split('|').Last()));
    }

    [Fact]
    public void Page_feedback_view_shows_the_feedback()
    {
        AddFeedback("Page", "pricing", "/pricing", true, true, "Clear enough", "Thanked them");
        var root = RenderPage<PageFeedbacksManagement>();
        Wait(root, () => Assert.Single(Rows(root)));

        OpenMenu(root, "pricing", "View");

        // The first matched input is skipped; after it come entity type, entity id, URL, user note
        // and admin note, with a textarea read from its text when it has no value attribute.
        Wait(root, () => Assert.Equal(
            new[] { "Page", "pricing", "/pricing", "Clear enough", "Thanked them" },
            root.FindAll(".mud-dialog input:not([type=checkbox]), .mud-dialog textarea").Skip(1).Select(e => e.GetAttribute("value") ?? e.TextContent)));
        // Both checkboxes are checked, because this feedback is both useful and handled.
        Assert.Equal(2, root.FindAll(".mud-dialog input[type=checkbox]").Count(c => c.HasAttribute("checked")));
    }

    [Fact]
    public void Page_feedback_edit_saves_handled_and_admin_note_and_updates_the_list()
    {
        AddFeedback("Page", "pricing", "/pricing", false);
        var root = RenderPage<PageFeedbacksManagement>();
        Wait(root, () => Assert.Single(Rows(root)));
        // Cell 5 of the row is empty while the feedback is not handled.
        Assert.Empty(root.Find(".mud-table-body tr").Children[5].Children);

        OpenMenu(root, "pricing", "Edit");
        Wait(root, () => root.Find(".mud-dialog input[type=checkbox]:not([disabled])"));
        // The only enabled checkbox in the edit dialog is the handled one.
        root.Find(".mud-dialog input[type=checkbox]:not([disabled])").Change(true);
        Type(root, "AdminNote", "Table redesigned");
        Click(root, "Save");

        // After the save, the handled cell has content, so the list was refreshed.
        Wait(root, () => Assert.NotEmpty(root.Find(".mud-table-body tr").Children[5].Children));
        var saved = Feedbacks.GetListAsync(new()).Result.Items.Single();
        Assert.Equal((true, "Table redesigned"), (saved.IsHandled, saved.AdminNote));
    }

    [Fact]
    public void Page_feedback_deletes_after_the_confirmation()
    {
        AddFeedback("Page", "keep", "/keep", true);
        AddFeedback("Page", "drop", "/drop", true);
        var root = RenderPage<PageFeedbacksManagement>();
        Wait(root, () => Assert.Equal(2, Rows(root).Length));

        OpenMenu(root, "drop", "Delete");
        Wait(root, () => Assert.Contains("PageFeedbackDeletionConfirmationMessage", root.Markup));
        Assert.Equal(2, Feedbacks.GetListAsync(new()).Result.TotalCount);
        Click(root, "Delete");

        // Entity type and id of the remaining row.
        Wait(root, () => Assert.Equal(new[] { "Page|keep" }, Rows(root).Select(r => string.Join("|", r.Split('|').Take(2)))));
        Assert.Equal("keep", Feedbacks.GetListAsync(new()).Result.Items.Single().EntityId);
    }

    [Fact]
    public void Page_feedback_mail_settings_are_saved_and_shown_again()
    {
        // Two entity types give the mail-settings dialog three rows: a first row whose setting has
        // no entity type, then one row per type.
        Feedbacks.AddEntityType("Page");
        Feedbacks.AddEntityType("BlogPost");
        var root = RenderPage<PageFeedbacksManagement>();
        string[] Addresses() => root.FindAll(".mud-dialog tbody input").Select(i => i.GetAttribute("value")).ToArray();

        Click(root, "MailSettings");
        Wait(root, () => Assert.Equal(3, Addresses().Length));
        var inputs = root.FindAll(".mud-dialog tbody input");
        // The first row's address applies to all entity types, and the third row belongs to
        // BlogPost; the middle row is left empty.
        inputs[0].Change("all@example.com");
        root.FindAll(".mud-dialog tbody input")[2].Change("blog@example.com; editor@example.com");
        Click(root, "Save");
        Wait(root, () => Assert.Empty(root.FindAll(".mud-dialog")));

        Click(root, "MailSettings");

        // The reopened dialog shows the saved addresses, and the empty middle row stays null.
        Wait(root, () => Assert.Equal(new[] { "all@example.com", null, "blog@example.com; editor@example.com" }, Addresses()));
        // Only the two filled rows were saved, the first with a null entity type.
        Assert.Equal(
            new[] { (null, "all@example.com"), ("BlogPost", "blog@example.com; editor@example.com") },
            Feedbacks.GetSettingsAsync().Result.Select(s => (s.EntityType, s.EmailAddresses)));
    }
}
