// The stand-in back-end's HTTP endpoints, which the host maps.
using Microsoft.AspNetCore.Routing;

namespace Stubs;

public static class StandInEndpoints
{
    public static IEndpointRouteBuilder MapCmsKitStandInEndpoints(this IEndpointRouteBuilder endpoints)
    {
        return endpoints;
    }
}
