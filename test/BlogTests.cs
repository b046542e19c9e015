using System;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.GlobalFeatures;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Blogs;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Volo.CmsKit.Tags;
using Xunit;

namespace CmsKitAdmin.Tests;

/// <summary>
/// Base for both blog test classes, so they share the seeding and the table, row-menu and select
/// helpers below.
/// </summary>
public abstract class BlogTestBase : ModuleTestContext
{
    /// <summary>
    /// The names go straight to ModuleTestContext; BlogTests gives none,
    /// BlogWithoutPublishPermissionTests gives all but "CmsKit.BlogPosts.Publish".
    /// </summary>
    protected BlogTestBase(params string[] permissions)
        : base(permissions)
    {
    }

    protected IBlogAdminAppService Blogs => Get<IBlogAdminAppService>();

    protected IBlogPostAdminAppService Posts => Get<IBlogPostAdminAppService>();

    /// <summary>
    /// Returns the created DTO, so a test can pass its Id on to AddPost or compare it after a
    /// delete.
    /// </summary>
    protected Task<BlogDto> AddBlog(string name, string slug) =>
        Blogs.CreateAsync(new CreateBlogDto { Name = name, Slug = slug });

    /// <summary>
    /// The slug is the title with each space replaced by a hyphen, so "Big news" gives "Big-news";
    /// no other character is changed.
    /// </summary>
    protected Task<BlogPostDto> AddPost(BlogDto blog, string title) =>
        Posts.CreateAsync(new CreateBlogPostDto { BlogId = blog.Id, Title = title, Slug = title.Replace(" ", "-") });

    /// <summary>
    /// Returns one trimmed cell text per body row, taken from the zero-based cell index. These
    /// tests read the blog table's name at 1 and slug at 2, and the post table's blog name at 1,
    /// title at 2 and status at 5.
    /// </summary>
    protected static string[] Column(IRenderedComponent<IComponent> root, int column) =>
        root.FindAll("tbody tr").Select(tr => tr.QuerySelectorAll("td")[column].TextContent.Trim()).ToArray();

    /// <summary>Opens the actions menu of the row holding <paramref name="text"/> and clicks <paramref name="item"/>.</summary>
    protected static void RowAction(IRenderedComponent<IComponent> root, string text, string item)
    {
        // Takes the first row whose text contains the given text anywhere, so "Tech" would also
        // match a "Technology" row, and clicks that row's first button to open its menu.
        root.InvokeAsync(() => root.FindAll("tbody tr").First(tr => tr.TextContent.Contains(text)).QuerySelector("button").Click());
        // The menu items appear only on a later render, so this waits for the wanted item before
        // the click that follows.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll(".mud-menu-item"), m => m.TextContent.Trim() == item));
        Click(root, item);
    }

    /// <summary>Opens the select whose label starts with <paramref name="label"/> and picks <paramref name="item"/>.</summary>
    protected static void Pick(IRenderedComponent<IComponent> root, string label, string item)
    {
        // The select is found by a label prefix and opened with a mouse-down on its input control.
        // A select without a label is skipped, because the null-conditional yields null and null
        // is not equal to true.
        root.InvokeAsync(() => root.FindAll(".mud-select").First(s => s.QuerySelector("label")?.TextContent.StartsWith(label) == true)
            .QuerySelector(".mud-input-control").MouseDown());
        // The list items render after the popover opens, so this waits for them before clicking.
        root.WaitForAssertion(() => Assert.Contains(root.FindAll(".mud-list-item"), i => i.TextContent.Trim() == item));
        root.InvokeAsync(() => root.FindAll(".mud-list-item").First(i => i.TextContent.Trim() == item).Click());
    }
}

public class BlogTests : BlogTestBase
{
    [Fact]
    public async Task Blogs_list_sorts_by_name_or_slug_and_pages()
    {
        // Eleven blogs are added, named "Blog a" to "Blog k" with slugs in the opposite order,
        // "slug-k" to "slug-a". Because of the reversal, sorting by name and sorting by slug give
        // different first rows.
        for (var i = 0; i < 11; i++)
        {
            await AddBlog("Blog " + (char)('a' + i), "slug-" + (char)('k' - i));
        }
        var root = RenderPage<BlogManagement>();
        // Only ten of the eleven rows are shown, which proves the first page holds ten.
        root.WaitForAssertion(() => Assert.Equal(10, root.FindAll("tbody tr").Count));

        // The first click sorts by name ascending and the second sorts descending, so "Blog k"
        // comes first.
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(s => s.TextContent.Contains("Name")).Click());
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(s => s.TextContent.Contains("Name")).Click());
        root.WaitForAssertion(() => Assert.Equal("Blog k", Column(root, 1)[0]));

        // A single click sorts by slug ascending, which puts "slug-a" (the row of "Blog k") first.
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(s => s.TextContent.Contains("Slug")).Click());
        root.WaitForAssertion(() => Assert.Equal("slug-a", Column(root, 2)[0]));

        // The eleventh blog in slug order, "slug-k", is alone on page two.
        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());
        root.WaitForAssertion(() => Assert.Equal(new[] { "slug-k" }, Column(root, 2)));
    }

    [Fact]
    public void New_blog_is_created_from_the_dialog()
    {
        var root = RenderPage<BlogManagement>();

        Click(root, "NewBlog");
        root.WaitForAssertion(() => root.Find(".mud-dialog"));
        Type(root, "Name", "Tech");
        Type(root, "Slug", "tech");
        Click(root, "Save");

        // Column 1 holds the name, and the new blog is the only row.
        root.WaitForAssertion(() => Assert.Equal(new[] { "Tech" }, Column(root, 1)));
        // A successful save also closes the dialog.
        Assert.Empty(root.FindAll(".mud-dialog"));
    }

    [Fact]
    public void A_blank_blog_name_is_refused_and_the_dialog_keeps_its_input()
    {
        var root = RenderPage<BlogManagement>();

        Click(root, "NewBlog");
        root.WaitForAssertion(() => root.Find(".mud-dialog"));
        Type(root, "Slug", "tech");
        Click(root, "Save");

        // The page shows the default validation message for the empty Name field.
        root.WaitForAssertion(() => Assert.Contains("The Name field is required.", root.Markup));
        // The slug typed before saving must still be in its field, so the refused save did not
        // reset the form.
        Assert.Contains(root.FindComponents<global::MudBlazor.MudTextField<string>>(), f => f.Instance.Label.StartsWith("Slug") && f.Instance.Value == "tech");
        // Nothing was stored; .Result blocks on the task because this test method is synchronous.
        Assert.Empty(Blogs.GetAllListAsync().Result.Items);
    }

    [Fact]
    public async Task Blog_is_edited_from_the_dialog()
    {
        var blog = await AddBlog("Tech", "tech");
        var root = RenderPage<BlogManagement>();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Tech" }, Column(root, 1)));

        RowAction(root, "Tech", "Edit");
        // Waits until the dialog holds the blog's current name, so the typing below goes into the
        // loaded form.
        root.WaitForAssertion(() => Assert.Contains(root.FindComponents<global::MudBlazor.MudTextField<string>>(), f => f.Instance.Value == "Tech"));
        Type(root, "Name", "Technology");
        Click(root, "Save");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Technology" }, Column(root, 1)));
        Assert.Equal("Technology", (await Blogs.GetAsync(blog.Id)).Name);
    }

    [Fact]
    public async Task Features_dialog_saves_the_features_and_shows_one_whose_global_feature_is_off_as_not_available()
    {
        var blog = await AddBlog("Tech", "tech");
        // GlobalFeatureManager.Instance is a single shared instance, so disabling a feature here
        // would leak into other tests without the finally block below.
        GlobalFeatureManager.Instance.Disable("CmsKit.Reactions");
        try
        {
            var root = RenderPage<BlogManagement>();
            root.WaitForAssertion(() => Assert.Single(root.FindAll("tbody tr")));

            RowAction(root, "Tech", "Features");
            root.WaitForAssertion(() => Assert.NotEmpty(root.FindComponents<global::MudBlazor.MudCheckBox<bool>>()));
            var checkBoxes = root.FindComponents<global::MudBlazor.MudCheckBox<bool>>();
            // Only the feature whose global feature is off is shown disabled.
            Assert.Equal(new[] { "CmsKit.Reactions" }, checkBoxes.Where(c => c.Instance.Disabled).Select(c => c.Instance.Label));
            // The tooltip text is the localization key as it stands, which is how the other texts
            // in these tests appear too.
            Assert.Equal("BlogFeatureNotAvailable", root.FindComponent<global::MudBlazor.MudTooltip>().Instance.Text);
            // Comments is unchecked through its input's change event. After the save, both
            // Comments and the disabled Reactions come back as not enabled.
            root.InvokeAsync(() => checkBoxes.Single(c => c.Instance.Label == "CmsKit.Comments").Find("input").Change(false));
            Click(root, "Save");

            root.WaitForAssertion(() => Assert.Empty(root.FindAll(".mud-dialog")));
            var features = await Get<IBlogFeatureAdminAppService>().GetListAsync(blog.Id);
            Assert.Equal(new[] { "CmsKit.Comments", "CmsKit.Reactions" }, features.Where(f => !f.IsEnabled).Select(f => f.FeatureName));
        }
        finally
        {
            GlobalFeatureManager.Instance.Enable("CmsKit.Reactions");
        }
    }

    [Fact]
    public async Task Deleting_a_blog_moves_its_posts_to_the_blog_picked()
    {
        var old = await AddBlog("Old", "old");
        var tech = await AddBlog("Tech", "tech");
        var post = await AddPost(old, "Hello");
        var root = RenderPage<BlogManagement>();
        // Both blogs must be listed before the delete menu is used.
        root.WaitForAssertion(() => Assert.Equal(2, root.FindAll("tbody tr").Count));

        RowAction(root, "Old", "Delete");
        // The delete dialog offers to move the posts, since the blog being deleted still has a
        // post.
        root.WaitForAssertion(() => Assert.Contains("AssignBlogPostsToOtherBlog", root.Markup));
        Pick(root, "SelectAnBlogToAssign", "Tech");
        // The dialog's last button (Delete) becomes enabled only once a choice is made.
        root.WaitForAssertion(() => Assert.False(root.FindAll(".mud-dialog button").Last().HasAttribute("disabled")));
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Tech" }, Column(root, 1)));
        // The post from the deleted blog now belongs to the blog that was picked.
        Assert.Equal(tech.Id, (await Posts.GetAsync(post.Id)).BlogId);
    }

    [Fact]
    public async Task Deleting_a_blog_can_delete_its_posts_with_it()
    {
        var old = await AddBlog("Old", "old");
        var tech = await AddBlog("Tech", "tech");
        await AddPost(old, "Hello");
        await AddPost(tech, "Stays");
        var root = RenderPage<BlogManagement>();
        root.WaitForAssertion(() => Assert.Equal(2, root.FindAll("tbody tr").Count));

        RowAction(root, "Old", "Delete");
        root.WaitForAssertion(() => Assert.Contains("DeleteAllBlogPostsOfThisBlog", root.Markup));
        // Picks the radio option that deletes the posts together with the blog, instead of moving
        // them.
        root.InvokeAsync(() => root.FindAll(".mud-radio").First(r => r.TextContent.Contains("DeleteAllBlogPostsOfThisBlog")).QuerySelector("input").Click());
        root.WaitForAssertion(() => Assert.False(root.FindAll(".mud-dialog button").Last().HasAttribute("disabled")));
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Tech" }, Column(root, 1)));
        // Only the other blog's post is left, so the delete did not touch posts outside the
        // deleted blog.
        Assert.Equal(new[] { "Stays" }, (await Posts.GetListAsync(new BlogPostGetListInput())).Items.Select(p => p.Title));
    }

    [Fact]
    public async Task Posts_list_shows_the_blog_name_searches_filters_by_status_sorts_and_pages()
    {
        // One published post, "Big news" in blog "News", plus ten drafts "Post 0" to "Post 9" in
        // "Tech": eleven posts in total.
        var news = await AddPost(await AddBlog("News", "news"), "Big news");
        await Posts.PublishAsync(news.Id);
        var tech = await AddBlog("Tech", "tech");
        for (var i = 0; i < 10; i++)
        {
            await AddPost(tech, "Post " + i);
        }
        var root = RenderPage<BlogPostManagement>();
        root.WaitForAssertion(() => Assert.Equal(10, root.FindAll("tbody tr").Count));

        // One click sorts by title ascending, so "Big news" comes before every "Post" title, and
        // column 1 shows its blog's name.
        root.InvokeAsync(() => root.FindAll(".mud-table-sort-label").First(s => s.TextContent.Contains("Title")).Click());
        root.WaitForAssertion(() => Assert.Equal(("News", "Big news"), (Column(root, 1)[0], Column(root, 2)[0])));
        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());
        // Page two holds only the eleventh title, "Post 9".
        root.WaitForAssertion(() => Assert.Equal(new[] { "Post 9" }, Column(root, 2)));

        // Filtering on Published leaves only the published post.
        Pick(root, "Status", "Published");
        root.WaitForAssertion(() => Assert.Equal(new[] { "Big news" }, Column(root, 2)));
        Pick(root, "Status", "Draft");
        // The search is lower-case "post 3" yet finds "Post 3", and it runs on the Enter key.
        root.Find("input[placeholder='Search']").Input("post 3");
        root.Find("input[placeholder='Search']").KeyDown("Enter");
        root.WaitForAssertion(() => Assert.Equal(new[] { "Post 3" }, Column(root, 2)));
    }

    [Fact]
    public async Task Post_is_published_and_put_back_to_draft()
    {
        var post = await AddPost(await AddBlog("Tech", "tech"), "Hello");
        var root = RenderPage<BlogPostManagement>();
        // Column 5 is the status, and a new post starts as a draft.
        root.WaitForAssertion(() => Assert.Equal(new[] { "Draft" }, Column(root, 5)));

        RowAction(root, "Hello", "Publish");
        root.WaitForAssertion(() => Assert.Equal(new[] { "Published" }, Column(root, 5)));
        RowAction(root, "Hello", "Draft");
        root.WaitForAssertion(() => Assert.Equal(new[] { "Draft" }, Column(root, 5)));
        // Checks the stored status as well as the table, so the round trip reached the service.
        Assert.Equal(BlogPostStatus.Draft, (await Posts.GetListAsync(new BlogPostGetListInput())).Items.Single(p => p.Id == post.Id).Status);
    }

    [Fact]
    public async Task Post_is_deleted_after_the_confirmation()
    {
        var tech = await AddBlog("Tech", "tech");
        await AddPost(tech, "Hello");
        await AddPost(tech, "Stays");
        var root = RenderPage<BlogPostManagement>();
        root.WaitForAssertion(() => Assert.Equal(2, root.FindAll("tbody tr").Count));

        RowAction(root, "Hello", "Delete");
        root.WaitForAssertion(() => Assert.Contains("Delete the blog post Hello?", root.Markup));
        // Opening the confirmation alone has not deleted anything.
        Assert.Equal(2, (await Posts.GetListAsync(new BlogPostGetListInput())).TotalCount);
        Click(root, "Delete");

        root.WaitForAssertion(() => Assert.Equal(new[] { "Stays" }, Column(root, 2)));
        Assert.Equal(new[] { "Stays" }, (await Posts.GetListAsync(new BlogPostGetListInput())).Items.Select(p => p.Title));
    }

    [Fact]
    public async Task New_post_is_created_with_its_cover_image_and_tags_and_returns_to_the_list()
    {
        var tech = await AddBlog("Tech", "tech");
        var root = RenderPage<BlogPostManagement>();
        root.WaitForAssertion(() => Assert.Contains("NewBlogPost", root.Markup));
        Click(root, "NewBlogPost");
        // The list page only navigates to the create route, so the create page is rendered on its
        // own below.
        root.WaitForAssertion(() => Assert.EndsWith("/Cms/BlogPosts/Create", Get<NavigationManager>().Uri));
        // Clears the list page before rendering the create page.
        await DisposeComponentsAsync();

        var create = RenderPage<BlogPostCreate>();
        create.WaitForAssertion(() => Assert.Contains("CoverImage", create.Markup));
        Pick(create, "Blog", "Tech");
        Type(create, "Title", "My First Post");
        Type(create, "ShortDescription", "Short");
        Type(create, "Content", "Body");
        Type(create, "Tags", "dotnet, blazor");
        // The three bytes are uploaded as a PNG through the page's InputFile component.
        create.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "cover.png", null, "image/png"));
        Click(create, "Submit");

        // Submitting goes back to the list route.
        create.WaitForAssertion(() => Assert.EndsWith("/Cms/BlogPosts", Get<NavigationManager>().Uri));
        var post = await Posts.GetAsync((await Posts.GetListAsync(new BlogPostGetListInput())).Items.Single().Id);
        // The slug was filled from the title, spaces becoming hyphens.
        Assert.Equal((tech.Id, "My First Post", "My-First-Post", "Short", "Body"), (post.BlogId, post.Title, post.Slug, post.ShortDescription, post.Content));
        Assert.NotNull(post.CoverImageMediaId);
        // The comma-separated tag text is stored as separate names, trimmed and kept in the order
        // typed.
        Assert.Equal(new[] { "dotnet", "blazor" }, (await Get<ITagAppService>().GetAllRelatedTagsAsync("BlogPost", post.Id.ToString())).Select(t => t.Name));
    }

    [Fact]
    public async Task Edit_post_fills_the_slug_from_the_title_and_saves_its_tags()
    {
        var post = await AddPost(await AddBlog("Tech", "tech"), "Hello");
        // Gives the post a tag before the page opens, so the Tags field must come up filled with
        // it.
        await Get<Volo.CmsKit.Admin.Tags.IEntityTagAdminAppService>().SetEntityTagsAsync(new() { EntityType = "BlogPost", EntityId = post.Id.ToString(), Tags = new() { "old" } });
        var root = RenderPage<BlogPostUpdate>(("Id", post.Id));
        root.WaitForAssertion(() => Assert.Contains(root.FindComponents<global::MudBlazor.MudTextField<string>>(), f => f.Instance.Label == "Tags" && f.Instance.Value == "old"));

        Type(root, "Title", "Hello again");
        // Changing the title rewrites the slug field from it.
        root.WaitForAssertion(() => Assert.Contains(root.FindComponents<global::MudBlazor.MudTextField<string>>(), f => f.Instance.Value == "Hello-again"));
        Type(root, "Tags", "new, more");
        Click(root, "Submit");

        root.WaitForAssertion(() => Assert.EndsWith("/Cms/BlogPosts", Get<NavigationManager>().Uri));
        Assert.Equal(("Hello again", "Hello-again"), ((await Posts.GetAsync(post.Id)).Title, (await Posts.GetAsync(post.Id)).Slug));
        await DisposeComponentsAsync();
        var reopened = RenderPage<BlogPostUpdate>(("Id", post.Id));
        // Tags typed as "new, more" come back joined by a bare comma.
        reopened.WaitForAssertion(() => Assert.Contains(reopened.FindComponents<global::MudBlazor.MudTextField<string>>(), f => f.Instance.Label == "Tags" && f.Instance.Value == "new,more"));

        // Clearing the Tags field and saving removes every tag from the post.
        Type(reopened, "Tags", "");
        Click(reopened, "Submit");
        reopened.WaitForAssertion(() => Assert.Empty(Get<ITagAppService>().GetAllRelatedTagsAsync("BlogPost", post.Id.ToString()).Result));
    }

    [Fact]
    public async Task Edit_post_uploads_a_cover_image_shown_from_the_media_endpoint_and_removes_it()
    {
        var post = await AddPost(await AddBlog("Tech", "tech"), "Hello");
        var root = RenderPage<BlogPostUpdate>(("Id", post.Id));
        root.WaitForAssertion(() => Assert.Contains(root.FindAll("button"), b => b.TextContent.Trim() == "CoverImage"));

        root.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "cover.png", null, "image/png"));
        Click(root, "Submit");
        root.WaitForAssertion(() => Assert.NotNull(Posts.GetAsync(post.Id).Result.CoverImageMediaId));

        var mediaId = (await Posts.GetAsync(post.Id)).CoverImageMediaId;
        Assert.True(Get<Stubs.Backend.MediaDescriptorAdminStandIn>().TryGetContent(mediaId.Value, out var content, out var contentType));
        Assert.Equal(new byte[] { 1, 2, 3 }, content);
        Assert.Equal("image/png", contentType);
        await DisposeComponentsAsync();
        var reopened = RenderPage<BlogPostUpdate>(("Id", post.Id));
        // The reopened page shows the cover image from the media endpoint URL built from that id.
        reopened.WaitForAssertion(() => Assert.Equal($"/api/cms-kit/media/{mediaId}", reopened.Find("img").GetAttribute("src")));

        Click(reopened, "RemoveCoverImage");
        // Removing the image takes the preview away at once, but the post still keeps its cover
        // image until Submit.
        reopened.WaitForAssertion(() => Assert.Empty(reopened.FindAll("img")));
        Click(reopened, "Submit");
        reopened.WaitForAssertion(() => Assert.Null(Posts.GetAsync(post.Id).Result.CoverImageMediaId));
    }
}

public class BlogWithoutPublishPermissionTests : BlogTestBase
{
    public BlogWithoutPublishPermissionTests()
        : base(StandInPermissions.All.Where(p => p != "CmsKit.BlogPosts.Publish").ToArray())
    {
    }

    [Fact]
    public async Task Post_is_sent_to_review_by_a_user_who_may_not_publish()
    {
        await AddPost(await AddBlog("Tech", "tech"), "Hello");
        var root = RenderPage<BlogPostManagement>();
        root.WaitForAssertion(() => Assert.Equal(new[] { "Draft" }, Column(root, 5)));

        // Without the publish permission, the row menu offers sending the post to review.
        RowAction(root, "Hello", "SendToReview");

        root.WaitForAssertion(() => Assert.Equal(new[] { "WaitingForReview" }, Column(root, 5)));
        // Checks the menu items rendered at this point for a Publish entry.
        Assert.DoesNotContain(root.FindAll(".mud-menu-item"), m => m.TextContent.Trim() == "Publish");
    }
}
