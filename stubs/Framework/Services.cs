// Stand-in for the framework's application service marker and the permission names that the
// stand-in sign-in grants by default and that the menu item permission lookup offers.
namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }
}

namespace Volo.Abp.Authorization.Permissions
{
    public static class StandInPermissions
    {
        public static readonly string[] All =
        [
            "CmsKit.Pages", "CmsKit.Pages.Create", "CmsKit.Pages.Update", "CmsKit.Pages.Delete",
            "CmsKit.Blogs", "CmsKit.Blogs.Create", "CmsKit.Blogs.Update", "CmsKit.Blogs.Delete", "CmsKit.Blogs.Features",
            "CmsKit.BlogPosts", "CmsKit.BlogPosts.Create", "CmsKit.BlogPosts.Update", "CmsKit.BlogPosts.Delete", "CmsKit.BlogPosts.Publish",
            "CmsKit.Tags", "CmsKit.Tags.Create", "CmsKit.Tags.Update", "CmsKit.Tags.Delete",
            "CmsKit.Comments", "CmsKit.Comments.Delete",
            "CmsKit.Menus", "CmsKit.Menus.Create", "CmsKit.Menus.Update", "CmsKit.Menus.Delete",
            "CmsKit.GlobalResources",
            "CmsKit.Poll", "CmsKit.Poll.Create", "CmsKit.Poll.Update", "CmsKit.Poll.Delete",
            "CmsKit.Newsletter",
            "CmsKit.Faq", "CmsKit.Faq.Create", "CmsKit.Faq.Update", "CmsKit.Faq.Delete",
            "CmsKit.PageFeedback", "CmsKit.PageFeedback.Update", "CmsKit.PageFeedback.Delete", "CmsKit.PageFeedback.Settings"
        ];
    }
}
