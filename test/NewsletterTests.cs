/*
 * Drives the newsletter admin page through bUnit over records put in by the app service's CSV
 * import, and checks its search filters, paging, detail dialog, preference editor, CSV export and
 * CSV import. Helpers read the table by cell position and open a row's menu by the email text in
 * that row. The export tests also start a separate web app on an in-memory test server that shares
 * this test's app service instance, so the download address the page navigates to can be fetched
 * and the file checked.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Stubs;
using Stubs.Backend;
using Volo.Abp.Content;
using Volo.CmsKit.Admin.Newsletters;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;
using Xunit;

namespace CmsKitAdmin.Tests;

public class NewsletterTests : ModuleTestContext
{
    /// <summary>
    /// Resolved from this test's container on each use, so records imported here are the ones the
    /// rendered page lists, as every test below relies on.
    /// </summary>
    private NewsletterRecordAdminAppService Newsletters => Get<NewsletterRecordAdminAppService>();

    private Task Import(params string[] rows) => Newsletters.ImportCsvAsync(new RemoteStreamContent(
        new MemoryStream(Encoding.UTF8.GetBytes("EmailAddress,Preference,Source,SourceUrl\n" + string.Join("\n", rows))), "newsletters.csv"));

    /// <summary>
    /// Takes the text of each body row's second cell, which holds the address; only rows on the
    /// current page are seen, so a 12-record list yields 10 before paging.
    /// </summary>
    private static string[] Emails(IRenderedComponent<IComponent> root) =>
        root.FindComponent<MudTable<NewsletterRecordDto>>().FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent).ToArray();

    private static void Search(IRenderedComponent<IComponent> root) => Click(root, "Search");

    /// <summary>
    /// Sets the first string select's value by raising its ValueChanged on the renderer's
    /// dispatcher instead of opening the dropdown; NullSelectionValue is how the tests clear the
    /// preference filter.
    /// </summary>
    private static void ChoosePreference(IRenderedComponent<IComponent> root, string value) =>
        root.InvokeAsync(() => root.FindComponent<MudSelect<string>>().Instance.ValueChanged.InvokeAsync(value));

    private static void OpenRowMenu(IRenderedComponent<IComponent> root, string email, string item)
    {
        // The first button in the matching row opens its menu; Click then waits for the item to
        // render before clicking it.
        root.InvokeAsync(() => root.FindAll("tbody tr").First(r => r.TextContent.Contains(email)).QuerySelector("button").Click());
        Click(root, item);
    }

    /// <summary>
    /// The third cell lists the record's preferences joined by ", ", e.g. "Events, Default,
    /// Technology" once all are chosen.
    /// </summary>
    private static string Preferences(IRenderedComponent<IComponent> root, string email) =>
        root.FindAll("tbody tr").First(r => r.TextContent.Contains(email)).QuerySelector("td:nth-child(3)").TextContent;

    /// <summary>
    /// Matches the dialog checkbox by contained text, so a label only needs to include the given
    /// words.
    /// </summary>
    private static void Tick(IRenderedComponent<IComponent> root, string label, bool value) =>
        root.InvokeAsync(() => root.FindAll(".mud-dialog .mud-checkbox").First(c => c.TextContent.Contains(label)).QuerySelector("input").Change(value));

    /// <summary>The stand-in back-end's endpoints in a web pipeline of their own, over this test's store.</summary>
    private async Task<HttpClient> StartEndpoints()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddAuthorization();
        builder.Services.AddCmsKitStandIns();
        // Registered after AddCmsKitStandIns, so resolving the service yields this instance, the
        // last registration, and the endpoints read the records this test imported.
        builder.Services.AddSingleton(Newsletters);
        var app = builder.Build();
        app.MapCmsKitStandInEndpoints();
        await app.StartAsync();
        // The client sends its requests to the test server in memory; no port is opened.
        return app.GetTestClient();
    }

    [Fact]
    public async Task List_filters_by_email_preference_and_source_and_pages()
    {
        // Twelve records, ann and bob plus p1 to p10; the first page shows 10, so the Next page
        // step later finds the remaining 2.
        await Import(["ann@a.com,Events,Footer,/", "bob@b.com,Default,Blog,/b", .. Enumerable.Range(1, 10).Select(i => $"p{i}@p.com,Default,Page,/p")]);
        var root = RenderPage<NewslettersManagement>();
        root.WaitForAssertion(() => Assert.Equal(10, Emails(root).Length));

        Type(root, "EmailAddress", "ann");
        Search(root);
        root.WaitForAssertion(() => Assert.Equal(["ann@a.com"], Emails(root)));

        // Each filter stays set until cleared, so the email text and the preference are emptied
        // before filtering by source.
        Type(root, "EmailAddress", "");
        ChoosePreference(root, NewsletterSearchViewModel.NullSelectionValue);
        Type(root, "Source", "Blog");
        Search(root);
        root.WaitForAssertion(() => Assert.Equal(["bob@b.com"], Emails(root)));

        ChoosePreference(root, "Events");
        // Clearing Source leaves only the Events filter, which ann alone has.
        Type(root, "Source", "");
        Search(root);
        root.WaitForAssertion(() => Assert.Equal(["ann@a.com"], Emails(root)));

        ChoosePreference(root, NewsletterSearchViewModel.NullSelectionValue);
        Search(root);
        // With every filter cleared, all twelve records match again.
        root.WaitForAssertion(() => Assert.Equal(10, Emails(root).Length));
        root.InvokeAsync(() => root.Find("button[aria-label='Next page']").Click());
        root.WaitForAssertion(() => Assert.Equal(2, Emails(root).Length));
    }

    [Fact]
    public async Task Detail_shows_each_preference_with_its_source_and_url()
    {
        // Two rows with one address make one record with two preferences, so the list shows a
        // single row while the dialog shows both, in import order.
        await Import("ann@a.com,Events,Footer,/home", "ann@a.com,Default,Blog,/blogs/one");
        var root = RenderPage<NewslettersManagement>();
        root.WaitForAssertion(() => Assert.Single(Emails(root)));

        OpenRowMenu(root, "ann@a.com", "Detail");

        root.WaitForAssertion(() => Assert.Equal(
            ["Events Footer /home", "Default Blog /blogs/one"],
            root.FindAll(".mud-dialog tbody tr").Select(r => string.Join(" ", r.QuerySelectorAll("td").Select(td => td.TextContent)))));
    }

    [Fact]
    public async Task Edit_preferences_saves_ticked_or_all_and_the_list_shows_them()
    {
        await Import("ann@a.com,Events,Footer,/", "bob@b.com,Events,Footer,/");
        var root = RenderPage<NewslettersManagement>();
        root.WaitForAssertion(() => Assert.Equal(2, Emails(root).Length));

        OpenRowMenu(root, "ann@a.com", "EditPreferences");
        // The dialog is ready once its four checkboxes, SelectAll among them, are shown.
        root.WaitForAssertion(() => Assert.Equal(4, root.FindAll(".mud-dialog input[type=checkbox]").Count));
        // Ticking Technology and clearing Events leaves Technology as the only preference saved
        // for ann.
        Tick(root, "Technology articles", true);
        Tick(root, "Events and meetups", false);
        Click(root, "SaveChanges");
        root.WaitForAssertion(() => Assert.Equal("Technology", Preferences(root, "ann@a.com")));
        // The localized success key appears in the markup once saving has finished.
        Assert.Contains("SavedSuccessfully", root.Markup);

        OpenRowMenu(root, "bob@b.com", "EditPreferences");
        root.WaitForAssertion(() => Assert.Equal(4, root.FindAll(".mud-dialog input[type=checkbox]").Count));
        // SelectAll ticks every preference, listed in the order Events, Default, Technology.
        Tick(root, "SelectAll", true);
        Click(root, "SaveChanges");
        root.WaitForAssertion(() => Assert.Equal("Events, Default, Technology", Preferences(root, "bob@b.com")));
    }

    [Fact]
    public async Task Export_shows_once_rows_load_and_downloads_the_rows_of_the_preference_and_source_filters()
    {
        // Ann has an Events/Footer and a Default/Blog row and bob a Default/Footer row, so a
        // Footer export gives one row per address.
        await Import("ann@a.com,Events,Footer,/", "ann@a.com,Default,Blog,/b", "bob@b.com,Default,Footer,/");
        var client = await StartEndpoints();
        var root = RenderPage<NewslettersManagement>();
        root.WaitForAssertion(() => Assert.Contains("ExportCSV", root.Markup));

        // Searching for Events, then clearing the preference and typing Footer without searching,
        // shows the export takes the filters as set at the click: the last search would give ann's
        // Events row alone.
        ChoosePreference(root, "Events");
        Search(root);
        root.WaitForAssertion(() => Assert.Equal(["ann@a.com"], Emails(root)));
        ChoosePreference(root, NewsletterSearchViewModel.NullSelectionValue);
        Type(root, "Source", "Footer");
        Click(root, "ExportCSV");
        var navigation = Get<NavigationManager>();
        // The wait ends once NavigationManager's address has moved to the export path.
        root.WaitForAssertion(() => Assert.Contains("export-csv", navigation.Uri));

        var response = await client.GetAsync(navigation.Uri);
        Assert.Equal("newsletters.csv", response.Content.Headers.ContentDisposition?.FileName);
        // Each line loses its last comma-separated field, whose value the test leaves open, so the
        // header compares as four columns; Order() makes the check independent of row order.
        var lines = (await response.Content.ReadAsStringAsync()).Split("\r\n", System.StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l[..l.LastIndexOf(',')]).ToList();
        Assert.Equal("EmailAddress,Preference,Source,SourceUrl", lines[0]);
        Assert.Equal(["ann@a.com,Events,Footer,/", "bob@b.com,Default,Footer,/"], lines.Skip(1).Order());
    }

    [Fact]
    public async Task Export_token_is_accepted_once()
    {
        var client = await StartEndpoints();
        // The token comes straight from the service, without the page, so the endpoint itself is
        // shown to allow one download per token: OK first, Forbidden after.
        var url = "/" + NewsletterEndpoints.ExportCsvPath + "?token=" + (await Newsletters.GetDownloadTokenAsync()).Token;

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(url)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(url)).StatusCode);
    }

    [Fact]
    public async Task Import_reads_an_exported_file_with_a_changed_and_an_added_address_and_the_table_shows_them()
    {
        await Import("ann@a.com,Events,Footer,/");
        // The exported file is changed in place, ann's source Footer becoming Blog, and a new row
        // is appended with an empty fifth field and \r\n to match the exported line shape.
        var file = Newsletters.ExportCsv(null, null).Replace("Footer", "Blog") + "new@n.com,Default,Page,/p,\r\n";
        var root = RenderPage<NewslettersManagement>();
        root.WaitForAssertion(() => Assert.Equal(["ann@a.com"], Emails(root)));

        Click(root, "ImportCSV");
        // ImportCSV opens a popover with a file input; its Choose File... text shows it has
        // rendered.
        root.WaitForAssertion(() => Assert.Contains("Choose File...", root.Markup));
        root.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(file, "newsletters.csv"));
        root.WaitForAssertion(() => Assert.Contains("newsletters.csv", root.Markup));
        // Only the Import button inside the open popover is clicked; Single fails if the popover
        // shows none or several.
        root.InvokeAsync(() => root.FindAll(".mud-popover-open button").Single(b => b.TextContent == "Import").Click());

        root.WaitForAssertion(() => Assert.Equal(["new@n.com", "ann@a.com"], Emails(root)));
        Assert.Equal("Blog", Newsletters.GetAsync(Newsletters.GetListAsync(new() { EmailAddress = "ann" }).Result.Items.Single().Id).Result.Preferences.Single().Source);
        // After importing, the popover has closed.
        Assert.Empty(root.FindAll(".mud-popover-open"));
    }
}
