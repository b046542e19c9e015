// Stand-in for the CMS's contact settings back-end: the contact form's receiver email address,
// kept in memory and shared by all users.
using System.Threading.Tasks;
using Volo.CmsKit.Admin.Contact;

namespace Stubs.Backend;

public class ContactSettingsAppService : IContactSettingsAppService
{
    private readonly object _lock = new();
    private string _receiverEmailAddress;

    public Task<CmsKitContactSettingDto> GetAsync()
    {
        lock (_lock)
        {
            return Task.FromResult(new CmsKitContactSettingDto { ReceiverEmailAddress = _receiverEmailAddress });
        }
    }

    public Task UpdateAsync(UpdateCmsKitContactSettingDto input)
    {
        lock (_lock)
        {
            _receiverEmailAddress = input.ReceiverEmailAddress;
        }

        return Task.CompletedTask;
    }
}
