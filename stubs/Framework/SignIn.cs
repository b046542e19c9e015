// Stand-in for the sign-in service: an authentication scheme that signs every request in as one
// admin user. The user's permissions come from the host's settings ("Permissions": a list of
// permission names); without that setting the user holds all of the module's permissions.
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Authorization.Permissions;

namespace Volo.Abp.Authorization;

public class StandInAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "StandIn";

    private readonly IConfiguration _configuration;

    public StandInAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration configuration)
        : base(options, logger, encoder)
    {
        _configuration = configuration;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(CreateAdmin(_configuration), SchemeName)));
    }

    public static ClaimsPrincipal CreateAdmin(IConfiguration configuration)
    {
        var permissions = configuration.GetSection("Permissions").Get<string[]>() ?? StandInPermissions.All;
        var claims = permissions.Select(p => new Claim(PermissionClaims.Type, p)).Prepend(new Claim(ClaimTypes.Name, "admin"));
        return new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
    }
}
