// Stand-in for the CMS's global resources back-end: the site-wide script and style, kept in memory
// and shared by all users.
using System.Threading.Tasks;
using Volo.CmsKit.Admin.GlobalResources;

namespace Stubs.Backend;

public class GlobalResourceAdminAppService : IGlobalResourceAdminAppService
{
    private readonly object _lock = new();
    private string _script = string.Empty;
    private string _style = string.Empty;

    public Task<GlobalResourcesDto> GetAsync()
    {
        lock (_lock)
        {
            return Task.FromResult(new GlobalResourcesDto { ScriptContent = _script, StyleContent = _style });
        }
    }

    public Task SetGlobalResourcesAsync(GlobalResourcesUpdateDto input)
    {
        lock (_lock)
        {
            _script = input.Script ?? string.Empty;
            _style = input.Style ?? string.Empty;
        }

        return Task.CompletedTask;
    }
}
