// Stand-in for the CMS's global resources admin contracts: the service that reads and stores the
// site-wide script and style, and its DTOs.
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Admin.GlobalResources;

public interface IGlobalResourceAdminAppService : IApplicationService
{
    Task<GlobalResourcesDto> GetAsync();

    Task SetGlobalResourcesAsync(GlobalResourcesUpdateDto input);
}

public class GlobalResourcesDto
{
    public string ScriptContent { get; set; }

    public string StyleContent { get; set; }
}

public class GlobalResourcesUpdateDto
{
    public string Script { get; set; }

    public string Style { get; set; }
}
