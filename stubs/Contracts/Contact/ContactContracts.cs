// Stand-in for the CMS's contact settings contracts: the service that reads and stores the contact
// form's receiver email address, and its DTOs.
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Admin.Contact;

public interface IContactSettingsAppService : IApplicationService
{
    Task<CmsKitContactSettingDto> GetAsync();

    Task UpdateAsync(UpdateCmsKitContactSettingDto input);
}

public class CmsKitContactSettingDto
{
    public string ReceiverEmailAddress { get; set; }
}

public class UpdateCmsKitContactSettingDto
{
    public string ReceiverEmailAddress { get; set; }
}
