// The stand-in back-end's HTTP endpoints, which the host maps.
using Microsoft.AspNetCore.Routing;
using Stubs.Backend;

namespace Stubs;

public static class StandInEndpoints
{
    public static IEndpointRouteBuilder MapCmsKitStandInEndpoints(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapMediaEndpoints();
        endpoints.MapNewsletterEndpoints();
        return endpoints;
    }
}
