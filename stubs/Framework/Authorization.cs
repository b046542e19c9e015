// Stand-in for the framework's permission checks: permission names are policy names. A policy
// provider makes one policy per permission name, granted when the signed-in user holds that
// permission (a "Permission" claim). IsGrantedAsync/CheckAsync check the current user.
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Authorization;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : Exception
    {
        public AbpAuthorizationException(string message) : base(message)
        {
        }
    }

    public static class PermissionClaims
    {
        public const string Type = "Permission";
    }

    public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            // Any name the base provider lacks becomes a policy needing a matching Permission
            // claim; ABP builds policies only for defined permissions, checked by its permission
            // checker, and gives null for other names.
            return await base.GetPolicyAsync(policyName)
                   ?? new AuthorizationPolicyBuilder().RequireClaim(PermissionClaims.Type, policyName).Build();
        }
    }

    /// <summary>The standard authorization service, which also knows the signed-in user of the current circuit.</summary>
    public class CurrentUserAuthorizationService : DefaultAuthorizationService
    {
        private readonly IServiceProvider _serviceProvider;

        public CurrentUserAuthorizationService(
            IServiceProvider serviceProvider,
            IAuthorizationPolicyProvider policyProvider,
            IAuthorizationHandlerProvider handlers,
            ILogger<DefaultAuthorizationService> logger,
            IAuthorizationHandlerContextFactory contextFactory,
            IAuthorizationEvaluator evaluator,
            IOptions<AuthorizationOptions> options)
            : base(policyProvider, handlers, logger, contextFactory, evaluator, options)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<ClaimsPrincipal> GetCurrentPrincipalAsync()
        {
            var state = await _serviceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
            return state.User;
        }
    }
}

namespace Microsoft.AspNetCore.Authorization
{
    public static class AbpAuthorizationServiceExtensions
    {
        public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string policyName)
        {
            var principal = await ((CurrentUserAuthorizationService)authorizationService).GetCurrentPrincipalAsync();
            return (await authorizationService.AuthorizeAsync(principal, policyName)).Succeeded;
        }

        public static async Task CheckAsync(this IAuthorizationService authorizationService, string policyName)
        {
            if (!await authorizationService.IsGrantedAsync(policyName))
            {
                // ABP throws this exception with an error code and the policy name as data rather
                // than a plain message.
                throw new AbpAuthorizationException("Authorization failed! Given policy has not granted: " + policyName);
            }
        }
    }
}
