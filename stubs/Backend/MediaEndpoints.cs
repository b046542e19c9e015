// Stand-in for the CMS's public media endpoint: serves the bytes of an uploaded media, with its
// content type, from the in-memory media service.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Stubs.Backend;

public static class MediaEndpoints
{
    public static IEndpointRouteBuilder MapMediaEndpoints(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("/api/cms-kit/media/{id:guid}", (Guid id, HttpContext context) =>
            context.RequestServices.GetRequiredService<MediaDescriptorAdminStandIn>().TryGetContent(id, out var content, out var contentType)
                ? Results.File(content, contentType)
                : Results.NotFound());
        return endpoints;
    }
}
