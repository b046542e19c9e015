/*
 * Runs when a menu is configured. It resolves the CMS kit localizer from the context's services
 * and builds a group whose items each carry a menu name constant, a localized text, a URL and a
 * permission name. It then appends the group to the menu's items.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Volo.Abp.UI.Navigation;
using Volo.CmsKit.Localization;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Menus;

/// <summary>
/// Adds the "Cms" group with an item for each of the module's pages, each guarded by the permission
/// that its page requires.
/// </summary>
public class CmsKitProAdminMenuContributor : IMenuContributor
{
    public Task ConfigureMenuAsync(MenuConfigurationContext context)
    {
        // Resolved per call from the context rather than injected, because the module creates this
        // contributor with new.
        var l = context.ServiceProvider.GetRequiredService<IStringLocalizer<CmsKitResource>>();

        // The URLs must match the pages' routes. The newsletter item points under
        // "/CmsKit/Newsletters" while the others point under "/Cms", and the menus item goes to
        // "/Cms/Menus/Items". The permission names for polls, newsletters, FAQs and page feedback
        // are singular.
        var cmsMenu = new ApplicationMenuItem(CmsKitProAdminMenus.GroupName, l["Cms"])
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Pages.PagesMenu, l["Pages"], "/Cms/Pages", "CmsKit.Pages"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Blogs.BlogsMenu, l["Blogs"], "/Cms/Blogs", "CmsKit.Blogs"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.BlogPosts.BlogPostsMenu, l["BlogPosts"], "/Cms/BlogPosts", "CmsKit.BlogPosts"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Tags.TagsMenu, l["Tags"], "/Cms/Tags", "CmsKit.Tags"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Comments.CommentsMenu, l["Comments"], "/Cms/Comments", "CmsKit.Comments"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Menus.MenusMenu, l["Menus"], "/Cms/Menus/Items", "CmsKit.Menus"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.GlobalResources.GlobalResourcesMenu, l["GlobalResources"], "/Cms/GlobalResources", "CmsKit.GlobalResources"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Polls.PollMenu, l["Polls"], "/Cms/Polls", "CmsKit.Poll"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Newsletters.NewsletterMenu, l["Newsletters"], "/CmsKit/Newsletters", "CmsKit.Newsletter"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.Faqs.FaqMenu, l["Faqs"], "/Cms/Faqs", "CmsKit.Faq"))
            .AddItem(new ApplicationMenuItem(CmsKitProAdminMenus.PageFeedbacks.PageFeedbackMenu, l["PageFeedbacks"], "/Cms/PageFeedbacks", "CmsKit.PageFeedback"));

        // The group is appended, so groups added by earlier contributors come before it.
        context.Menu.Items.Add(cmsMenu);
        // Nothing is awaited, so a completed task is returned.
        return Task.CompletedTask;
    }
}
