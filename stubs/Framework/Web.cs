// Stand-in for framework web pieces: the server URL provider (the host's own base URL), the
// configuration-cache reset (this host keeps no configuration cache, so it does nothing), the
// uploaded-file content and the router options that modules add their assemblies to.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Volo.Abp.AspNetCore.Components.Web
{
    public interface IServerUrlProvider
    {
        Task<string> GetBaseUrlAsync(string remoteServiceName = null);
    }

    /// <summary>The back-end is served by the host itself, so its base URL is the host's (ending in "/", as callers append paths to it).</summary>
    public class HostServerUrlProvider : IServerUrlProvider
    {
        private readonly NavigationManager _navigationManager;

        public HostServerUrlProvider(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        public Task<string> GetBaseUrlAsync(string remoteServiceName = null) => Task.FromResult(_navigationManager.BaseUri);
    }
}

namespace Volo.Abp.AspNetCore.Components.Web.Configuration
{
    public interface ICurrentApplicationConfigurationCacheResetService
    {
        Task ResetAsync();
    }

    /// <summary>Stand-in: this host keeps no application configuration cache, so there is nothing to reset.</summary>
    public class NullCurrentApplicationConfigurationCacheResetService : ICurrentApplicationConfigurationCacheResetService
    {
        public Task ResetAsync() => Task.CompletedTask;
    }
}

namespace Volo.Abp.AspNetCore.Components.Web.Theming.Routing
{
    public class AbpRouterOptions
    {
        public List<Assembly> AdditionalAssemblies { get; } = new();
    }
}

namespace Volo.Abp.Content
{
    public interface IRemoteStreamContent
    {
        string FileName { get; }

        string ContentType { get; }

        Stream GetStream();
    }

    public class RemoteStreamContent : IRemoteStreamContent
    {
        private readonly Stream _stream;

        public RemoteStreamContent(Stream stream, string fileName = null, string contentType = "application/octet-stream")
        {
            _stream = stream;
            FileName = fileName;
            ContentType = contentType;
        }

        public string FileName { get; }

        public string ContentType { get; }

        public Stream GetStream() => _stream;
    }
}
