/*
 * Loads one blog post by its route id, lets the user edit its fields, cover image and
 * comma-separated tags, then saves everything and goes back to the post list. OnInitializedAsync
 * fills BlogPost, Tags and CoverImageUrl. BuildRenderTree renders nothing until BlogPost is set,
 * then builds a MudBlazor card whose fields write straight back into BlogPost and Tags through
 * their ValueChanged callbacks. UpdateBlogPostAsync validates the captured form and uploads any
 * newly picked cover image first, so its media id goes into the post update. It then replaces the
 * tags and navigates; if any step throws, it calls HandleErrorAsync and skips the navigation.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Admin.MediaDescriptors;
using Volo.CmsKit.Admin.Tags;
using Volo.CmsKit.Tags;
using Volo.Abp.Content;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// The page answers with or without a culture segment. Under the second route Culture stays unset,
/// so CulturePrefix is empty.
/// </summary>
[Route("/{culture}/Cms/BlogPosts/Update/{Id:guid}")]
[Route("/Cms/BlogPosts/Update/{Id:guid}")]
[Authorize("CmsKit.BlogPosts.Update")]
public class BlogPostUpdate : CmsKitProMudBlazorComponentBase
{
    private const string CoverImageUploadIcon = Icons.Material.Filled.CloudUpload;

    /// <summary>
    /// Set by the reference capture in BuildRenderTree and null until the form first renders;
    /// UpdateBlogPostAsync skips validation while it is null.
    /// </summary>
    private MudForm form;

    [Parameter]
    public string Culture { get; set; }

    [Parameter]
    public Guid Id { get; set; }

    /// <summary>
    /// With Culture "en" this is "/en", so saving navigates to "/en/Cms/BlogPosts"; without a
    /// culture it goes to "/Cms/BlogPosts".
    /// </summary>
    protected string CulturePrefix => !string.IsNullOrEmpty(Culture) ? $"/{Culture}" : string.Empty;

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    protected IBlogPostAdminAppService BlogPostAdminAppService { get; set; }

    [Inject]
    protected IMediaDescriptorAdminAppService MediaDescriptorAdminAppService { get; set; }

    [Inject]
    protected IEntityTagAdminAppService EntityTagAdminAppService { get; set; }

    [Inject]
    protected ITagAppService TagAppService { get; set; }

    protected UpdateBlogPostDto BlogPost { get; set; }

    /// <summary>
    /// Holds the picked file only; it is uploaded when the user submits, not when it is chosen.
    /// </summary>
    protected IBrowserFile CoverImage { get; set; }

    protected string CoverImageUrl { get; set; }

    /// <summary>
    /// The tag names joined by commas, for example "news,tech". The user edits it as free text, and
    /// it is split again on save.
    /// </summary>
    protected string Tags { get; set; }


    protected override async Task OnInitializedAsync()
    {
        var blogPostDto = await BlogPostAdminAppService.GetAsync(Id);
        BlogPost = ObjectMapper.Map<BlogPostDto, UpdateBlogPostDto>(blogPostDto);

        // The "BlogPost" entity type must match the one used when tags are set and media is
        // uploaded, or the lists would not line up.
        var tagsList = await TagAppService.GetAllRelatedTagsAsync("BlogPost", Id.ToString());
        Tags = string.Join(",", tagsList.Select(x => x.Name));

        // Null when the post has no cover. BuildFormContent shows the preview only while
        // CoverImageMediaId has a value.
        CoverImageUrl = BlogPost.CoverImageMediaId.HasValue ? $"/api/cms-kit/media/{BlogPost.CoverImageMediaId}" : null;
    }

    /// <summary>
    /// Each title edit overwrites the slug, so a slug typed by hand is lost on the next title
    /// change. Only spaces are replaced: "My First Post" becomes "My-First-Post", and case and
    /// other characters are kept.
    /// </summary>
    protected virtual void OnTitleChanged(string value)
    {
        if (BlogPost is null) return;
        BlogPost.Title = value;
        BlogPost.Slug = value.Replace(" ", "-");
    }

    /// <summary>
    /// A space typed into the slug becomes a hyphen at once, for example "a b" becomes "a-b".
    /// </summary>
    protected virtual void OnSlugChanged(string value)
    {
        if (BlogPost is null) return;
        BlogPost.Slug = value.Replace(" ", "-");
    }

    /// <summary>
    /// Picking again replaces the earlier choice; nothing is sent to the server here.
    /// </summary>
    protected virtual void OnCoverImageChanged(IBrowserFile file)
    {
        CoverImage = file;
    }

    /// <summary>
    /// This only changes the local DTO and preview. The removal is stored when UpdateBlogPostAsync
    /// sends the post.
    /// </summary>
    protected virtual void RemoveCoverImage()
    {
        if (BlogPost is not null)
        {
            BlogPost.CoverImageMediaId = null;
            CoverImageUrl = null;
        }
    }

    protected virtual async Task UpdateBlogPostAsync()
    {
        // Guards a submit that comes before OnInitializedAsync has loaded the post.
        if (BlogPost is null) return;

        try
        {
            if (form != null)
            {
                await form.Validate();
                // Stops before any upload or save if a required field, such as Title or Slug, is
                // empty.
                if (!form.IsValid) return;
            }

            if (CoverImage != null)
            {
                // The limit is 10 × 1024 × 1024 = 10,485,760 bytes; a larger file makes the read
                // throw, which the catch below handles. The copy is rewound to position 0 so the
                // upload reads from the start instead of from the end.
                using var stream = CoverImage.OpenReadStream(10 * 1024 * 1024);
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0;

                var mediaInput = new CreateMediaInputWithStream
                {
                    Name = CoverImage.Name,
                    File = new RemoteStreamContent(memoryStream, CoverImage.Name)
                };

                // The upload runs before UpdateAsync so the new media id is part of the DTO that
                // gets saved.
                var uploadedMedia = await MediaDescriptorAdminAppService.CreateAsync("BlogPost", mediaInput);
                // This overrides any earlier removal or existing id. A picked file always wins
                // over RemoveCoverImage.
                BlogPost.CoverImageMediaId = uploadedMedia.Id;
            }

            // Sends the whole DTO, including a cover id nulled by RemoveCoverImage. The tag step
            // below trims and drops empty entries, so " a, ,b " becomes ["a", "b"].
            await BlogPostAdminAppService.UpdateAsync(Id, BlogPost);

            // A blank Tags string sends an empty list, which removes every tag from the post.
            await EntityTagAdminAppService.SetEntityTagsAsync(new EntityTagSetDto
            {
                EntityId = Id.ToString(),
                EntityType = "BlogPost",
                Tags = (Tags ?? string.Empty).Split(",").Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToList()
            });

            // Reached only after the post update and the tag replacement have both succeeded.
            NavigationManager.NavigateTo($"{CulturePrefix}/Cms/BlogPosts");
        }
        catch (Exception ex)
        {
            // Errors from validation, reading the file, uploading, updating or tagging all land
            // here. Nothing in this method deletes media that was already uploaded before a later
            // step failed.
            await HandleErrorAsync(ex);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor renders again once OnInitializedAsync finishes, and the card appears then.
        if (BlogPost is null) return;

        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardContent>(2);
            cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudForm>(4);
                contentBuilder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFormContent);
                // This runs on each render, so form always points at the current MudForm instance.
                contentBuilder.AddComponentReferenceCapture(67, value => form = (MudForm)value);
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();

            cardBuilder.OpenComponent<MudCardActions>(69);
            cardBuilder.AddComponentParameter(70, "Class", "pa-4");
            cardBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(actionsBuilder =>
            {
                actionsBuilder.OpenComponent<MudButton>(72);
                actionsBuilder.AddComponentParameter(73, "Variant", Variant.Filled);
                actionsBuilder.AddComponentParameter(74, "Color", Color.Primary);
                // The only submit path; the form has no submit handler of its own.
                actionsBuilder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateBlogPostAsync));
                actionsBuilder.AddAttribute(76, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(77, (string)L["Submit"])));
                actionsBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // A newly picked file does not get a preview; only its name is shown further down.
        if (BlogPost.CoverImageMediaId.HasValue)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "mb-2");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "height", "120");
            builder.AddAttribute(10, "src", CoverImageUrl);
            builder.AddAttribute(11, "alt");
            builder.CloseElement();
            builder.AddMarkupContent(12, "<br>");
            builder.OpenComponent<MudButton>(13);
            builder.AddComponentParameter(14, "Variant", Variant.Text);
            builder.AddComponentParameter(15, "Color", Color.Primary);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveCoverImage));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(18, (string)L["RemoveCoverImage"])));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<MudFileUpload<IBrowserFile>>(19);
        builder.AddComponentParameter(20, "Accept", "image/*");
        // Each pick goes through OnCoverImageChanged, which stores the file for upload on submit.
        builder.AddComponentParameter(21, "FilesChanged", EventCallback.Factory.Create<IBrowserFile>(this, OnCoverImageChanged));
        builder.AddAttribute(22, "ActivatorContent", (RenderFragment)(uploadBuilder =>
        {
            uploadBuilder.OpenComponent<MudButton>(24);
            uploadBuilder.AddComponentParameter(25, "Color", Color.Primary);
            uploadBuilder.AddComponentParameter(26, "StartIcon", CoverImageUploadIcon);
            uploadBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(28, (string)L["CoverImage"])));
            uploadBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if (CoverImage != null)
        {
            builder.OpenComponent<MudText>(29);
            builder.AddComponentParameter(30, "Typo", Typo.body2);
            builder.AddComponentParameter(31, "Class", "mt-1");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(33, CoverImage.Name)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTextField<string>>(34);
        builder.AddComponentParameter(35, "Margin", Margin.Dense);
        // Value and ValueChanged are bound one way each. OnTitleChanged also changes Slug, so the
        // slug field shows the new value on the next render.
        builder.AddComponentParameter(36, "Value", BlogPost.Title);
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTitleChanged));
        builder.AddComponentParameter(38, "Label", $"{L["Title"]} *");
        builder.AddComponentParameter(39, "Required", true);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(41);
        builder.AddComponentParameter(42, "Margin", Margin.Dense);
        builder.AddComponentParameter(43, "Value", BlogPost.Slug);
        builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSlugChanged));
        builder.AddComponentParameter(45, "Label", $"{L["Slug"]} *");
        builder.AddComponentParameter(46, "Required", true);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(48);
        builder.AddComponentParameter(49, "Margin", Margin.Dense);
        builder.AddComponentParameter(50, "Label", (string)L["ShortDescription"]);
        builder.AddComponentParameter(51, "Value", BlogPost.ShortDescription);
        // These lambdas write straight into the DTO, with no change to the text.
        builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => BlogPost.ShortDescription = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(54);
        builder.AddComponentParameter(55, "Margin", Margin.Dense);
        builder.AddComponentParameter(56, "Label", (string)L["Content"]);
        builder.AddComponentParameter(57, "Lines", 10);
        builder.AddComponentParameter(58, "Value", BlogPost.Content);
        builder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => BlogPost.Content = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(61);
        builder.AddComponentParameter(62, "Margin", Margin.Dense);
        builder.AddComponentParameter(63, "Label", (string)L["Tags"]);
        builder.AddComponentParameter(64, "HelperText", (string)L["TagsHelperText"]);
        builder.AddComponentParameter(65, "Value", Tags);
        // Tags are kept as raw text here; splitting and trimming happen only in
        // UpdateBlogPostAsync.
        builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => Tags = value));
        builder.CloseComponent();
    }
}
