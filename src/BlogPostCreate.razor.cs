/*
 * Code-behind of the blog post create page: OnInitializedAsync loads every blog for the blog
 * choice, and the handlers keep the title, slug and cover image in the component's state.
 * CreateBlogPostAsync then validates the form, uploads any cover image first so that its media id
 * can go into the post, creates the post, tags it by the new post's id, and navigates to the post
 * list under the culture prefix. A failure at any step goes to HandleErrorAsync and stops the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Volo.Abp.Content;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Admin.MediaDescriptors;
using Volo.CmsKit.Admin.Tags;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public partial class BlogPostCreate
{
    private MudForm form;

    [Parameter]
    public string Culture { get; set; }

    /// <summary>
    /// An empty culture gives no prefix: "fr" makes "/fr/Cms/BlogPosts", and none makes
    /// "/Cms/BlogPosts".
    /// </summary>
    protected string CulturePrefix => !string.IsNullOrEmpty(Culture) ? $"/{Culture}" : string.Empty;

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    protected IBlogAdminAppService BlogAdminAppService { get; set; }

    [Inject]
    protected IBlogPostAdminAppService BlogPostAdminAppService { get; set; }

    [Inject]
    protected IMediaDescriptorAdminAppService MediaDescriptorAdminAppService { get; set; }

    [Inject]
    protected IEntityTagAdminAppService EntityTagAdminAppService { get; set; }

    protected IReadOnlyList<BlogDto> Blogs { get; set; } = new List<BlogDto>();

    protected Guid? BlogId { get; set; }

    protected CreateBlogPostDto BlogPost { get; set; } = new();

    protected IBrowserFile CoverImage { get; set; }

    protected string Tags { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Blogs = (await BlogAdminAppService.GetAllListAsync()).Items;
    }

    protected virtual void OnTitleChanged(string value)
    {
        BlogPost.Title = value;
        // Each title change overwrites the slug, turning only spaces into hyphens: "My first post"
        // gives "My-first-post". Case and other characters stay, and a null title gives a null
        // slug.
        BlogPost.Slug = value?.Replace(" ", "-");
    }

    protected virtual void OnCoverImageChanged(IBrowserFile file)
    {
        CoverImage = file;
    }

    protected virtual async Task CreateBlogPostAsync()
    {
        try
        {
            if (form != null)
            {
                await form.Validate();
                // With no form reference, validation is skipped and the save goes ahead.
                if (!form.IsValid) return;
            }

            if (CoverImage != null)
            {
                // OpenReadStream throws for a file over 10 MB (10 * 1024 * 1024 bytes). The copy
                // in memory is rewound so that the upload reads it from the start.
                using var stream = CoverImage.OpenReadStream(10 * 1024 * 1024);
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0;
                var uploadedMedia = await MediaDescriptorAdminAppService.CreateAsync("BlogPost", new CreateMediaInputWithStream
                {
                    Name = CoverImage.Name,
                    File = new RemoteStreamContent(memoryStream, CoverImage.Name, CoverImage.ContentType)
                });
                // The media must exist before CreateAsync so that the post carries its id. If
                // creating the post then fails, the uploaded media stays stored.
                BlogPost.CoverImageMediaId = uploadedMedia.Id;
            }

            // When no blog is chosen, Guid.Empty is sent and the service is left to reject it.
            BlogPost.BlogId = BlogId ?? Guid.Empty;
            var created = await BlogPostAdminAppService.CreateAsync(BlogPost);

            if (!string.IsNullOrWhiteSpace(Tags))
            {
                // Tags can only be set after the create call, since they need the new post's id.
                // Input " a, ,b " gives the list ["a", "b"].
                await EntityTagAdminAppService.SetEntityTagsAsync(new EntityTagSetDto
                {
                    EntityId = created.Id.ToString(),
                    EntityType = "BlogPost",
                    Tags = Tags.Split(",").Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToList()
                });
            }

            // This is reached only when every step succeeded; on a failure the user stays on the
            // page.
            NavigationManager.NavigateTo($"{CulturePrefix}/Cms/BlogPosts");
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }
}
