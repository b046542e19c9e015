// Stand-in for the CMS's newsletter export endpoint: the plain browser request the admin page
// sends with a one-off download token and the Preference and Source filters, answered with a CSV
// attachment.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Stubs.Backend;

public static class NewsletterEndpoints
{
    public const string ExportCsvPath = "api/cms-kit-admin/newsletter/export-csv";

    public static IEndpointRouteBuilder MapNewsletterEndpoints(this IEndpointRouteBuilder endpoints)
    {
        // The token is the request's credential (the page fetched it through the app service), so
        // the endpoint itself needs no signed-in user. The page's culture parameter is not needed:
        // the file is written culture-neutral so that it imports again.
        endpoints.MapGet(ExportCsvPath, (HttpRequest request, NewsletterRecordAdminAppService service) =>
        {
            if (!service.UseDownloadToken(request.Query["token"]))
            {
                return Results.Text("The download token is invalid, expired or already used.", "text/plain", statusCode: StatusCodes.Status403Forbidden);
            }

            var csv = service.ExportCsv(request.Query["Preference"], request.Query["Source"]);
            return Results.File(Encoding.UTF8.GetBytes(csv), "text/csv", "newsletters.csv");
        }).AllowAnonymous();

        return endpoints;
    }
}
