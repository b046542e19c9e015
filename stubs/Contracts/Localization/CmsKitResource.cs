// Stand-in for the CMS's localization resource: a marker type, with the texts of the keys that take values in CmsKitResource.resx beside it; every other key shows as its own text.
namespace Volo.CmsKit.Localization;

public class CmsKitResource
{
}
