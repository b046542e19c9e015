// Stand-in for the CMS's localization resource: a marker type. The standard localizer shows each key as its text.
namespace Volo.CmsKit.Localization;

public class CmsKitResource
{
}
