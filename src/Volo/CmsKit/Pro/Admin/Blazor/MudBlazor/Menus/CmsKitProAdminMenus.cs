/*
 * Defines the string names of the CMS admin menu items, one constant per nested static class. Each
 * name is the shared group name plus a dot and a segment, so all items sit under one "Cms" prefix.
 */
namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Menus;

public class CmsKitProAdminMenus
{
    /// <summary>
    /// Every constant below is built from this value, so changing it renames all menu items; for
    /// example Blogs.BlogsMenu becomes "Cms.Blogs".
    /// </summary>
    public const string GroupName = "Cms";

    public static class Blogs
    {
        public const string BlogsMenu = GroupName + ".Blogs";
    }

    public static class BlogPosts
    {
        public const string BlogPostsMenu = GroupName + ".BlogPosts";
    }

    public static class Comments
    {
        public const string CommentsMenu = GroupName + ".Comments";
    }

    public static class Pages
    {
        public const string PagesMenu = GroupName + ".Pages";
    }

    public static class Tags
    {
        public const string TagsMenu = GroupName + ".Tags";
    }

    public static class Menus
    {
        public const string MenusMenu = GroupName + ".Menus";
    }

    /// <summary>
    /// The segment here is singular, giving "Cms.Poll"; the Newsletters, Faqs and PageFeedbacks
    /// constants likewise use "Newsletter", "Faq" and "PageFeedback".
    /// </summary>
    public static class Polls
    {
        public const string PollMenu = GroupName + ".Poll";
    }

    public static class Newsletters
    {
        public const string NewsletterMenu = GroupName + ".Newsletter";
    }

    public static class Faqs
    {
        public const string FaqMenu = GroupName + ".Faq";
    }

    public static class PageFeedbacks
    {
        public const string PageFeedbackMenu = GroupName + ".PageFeedback";
    }
    
    public static class GlobalResources
    {
        public const string GlobalResourcesMenu = GroupName + ".GlobalResources";
    }

    public static class UrlShorting
    {
        public const string UrlShortingMenu = GroupName + ".UrlShorting";
    }
}
