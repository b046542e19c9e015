// Stand-in for the CMS's blog post admin back-end: posts kept in the blog store (see Blogs.cs),
// listed with their blog's name, filtered, sorted and paged, and moved between statuses.
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Blogs;

namespace Stubs.Backend;

public class BlogPostAdminStandIn : IBlogPostAdminAppService
{
    private readonly BlogAdminStandIn _store;

    public BlogPostAdminStandIn(BlogAdminStandIn store)
    {
        _store = store;
    }

    private BlogAdminStandIn.BlogPostRecord Find(Guid id) =>
        _store.Posts.FirstOrDefault(p => p.Id == id) ?? throw new UserFriendlyException($"There is no blog post with id {id}.");

    private static BlogPostDto ToDto(BlogAdminStandIn.BlogPostRecord post) => new()
    {
        Id = post.Id,
        BlogId = post.BlogId,
        Title = post.Title,
        Slug = post.Slug,
        ShortDescription = post.ShortDescription,
        Content = post.Content,
        CoverImageMediaId = post.CoverImageMediaId
    };

    private void Check(Guid blogId, string title, string slug, Guid? exceptId)
    {
        StandInQuery.Required(title, "Title");
        StandInQuery.Required(slug, "Slug");
        if (_store.Posts.Any(p => p.Id != exceptId && p.BlogId == blogId && string.Equals(p.Slug, slug, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"A blog post with the slug '{slug}' already exists in this blog.");
        }
    }

    /// <summary>
    /// The input's BlogId is ignored in this stub, so posts of every blog are listed, unlike
    /// CmsKit's blog post admin service, which filters by it when it is set.
    /// </summary>
    public Task<PagedResultDto<BlogPostListDto>> GetListAsync(BlogPostGetListInput input)
    {
        lock (_store.Lock)
        {
            var filter = input.Filter?.Trim();
            var items = _store.Posts
                .Where(p => input.Status == null || p.Status == input.Status)
                .Where(p => string.IsNullOrEmpty(filter)
                            || (p.Title ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase)
                            || (p.Slug ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase)
                            || (p.ShortDescription ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase))
                .Select(p => new BlogPostListDto
                {
                    Id = p.Id,
                    BlogName = _store.Blogs.FirstOrDefault(b => b.Id == p.BlogId)?.Name,
                    Title = p.Title,
                    Slug = p.Slug,
                    CreationTime = p.CreationTime,
                    Status = p.Status
                })
                .ToList();
            return Task.FromResult(new PagedResultDto<BlogPostListDto>(
                items.Count,
                items.SortBy(input.Sorting, "CreationTime DESC").PageBy(input.SkipCount, input.MaxResultCount)));
        }
    }

    public Task<BlogPostDto> GetAsync(Guid id)
    {
        lock (_store.Lock)
        {
            return Task.FromResult(ToDto(Find(id)));
        }
    }

    public Task<BlogPostDto> CreateAsync(CreateBlogPostDto input)
    {
        lock (_store.Lock)
        {
            if (input.BlogId == Guid.Empty)
            {
                throw new UserFriendlyException("The Blog field is required.");
            }

            _store.FindBlog(input.BlogId);
            Check(input.BlogId, input.Title, input.Slug, null);
            var post = new BlogAdminStandIn.BlogPostRecord
            {
                Id = Guid.NewGuid(),
                BlogId = input.BlogId,
                Title = input.Title.Trim(),
                Slug = input.Slug.Trim(),
                ShortDescription = input.ShortDescription,
                Content = input.Content,
                CoverImageMediaId = input.CoverImageMediaId,
                Status = BlogPostStatus.Draft,
                CreationTime = DateTime.Now
            };
            _store.Posts.Add(post);
            return Task.FromResult(ToDto(post));
        }
    }

    public Task<BlogPostDto> UpdateAsync(Guid id, UpdateBlogPostDto input)
    {
        lock (_store.Lock)
        {
            var post = Find(id);
            Check(post.BlogId, input.Title, input.Slug, id);
            post.Title = input.Title.Trim();
            post.Slug = input.Slug.Trim();
            post.ShortDescription = input.ShortDescription;
            post.Content = input.Content;
            post.CoverImageMediaId = input.CoverImageMediaId;
            return Task.FromResult(ToDto(post));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_store.Lock)
        {
            _store.Posts.Remove(Find(id));
            return Task.CompletedTask;
        }
    }

    public Task PublishAsync(Guid id) => SetStatus(id, BlogPostStatus.Published);

    public Task SendToReviewAsync(Guid id) => SetStatus(id, BlogPostStatus.WaitingForReview);

    public Task DraftAsync(Guid id) => SetStatus(id, BlogPostStatus.Draft);

    private Task SetStatus(Guid id, BlogPostStatus status)
    {
        lock (_store.Lock)
        {
            Find(id).Status = status;
            return Task.CompletedTask;
        }
    }
}
