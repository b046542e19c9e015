// Stand-in for the CMS's blog back-end: the in-memory store of blogs, their features and their
// posts (one store shared by all users), with the blog and blog feature admin services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Blogs;
using Volo.CmsKit.GlobalFeatures;

namespace Stubs.Backend;

public class BlogAdminStandIn : IBlogAdminAppService, IBlogFeatureAdminAppService
{
    internal class BlogRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public DateTime CreationTime { get; set; }
        public Dictionary<string, bool> Features { get; } = new();
    }

    internal class BlogPostRecord
    {
        public Guid Id { get; set; }
        public Guid BlogId { get; set; }
        public string Title { get; set; }
        public string Slug { get; set; }
        public string ShortDescription { get; set; }
        public string Content { get; set; }
        public Guid? CoverImageMediaId { get; set; }
        public BlogPostStatus Status { get; set; }
        public DateTime CreationTime { get; set; }
    }

    /// <summary>Guards both lists; the blog post service works on the same store under it.</summary>
    internal readonly object Lock = new();
    internal readonly List<BlogRecord> Blogs = new();
    internal readonly List<BlogPostRecord> Posts = new();

    internal BlogRecord FindBlog(Guid id) =>
        Blogs.FirstOrDefault(b => b.Id == id) ?? throw new UserFriendlyException($"There is no blog with id {id}.");

    private BlogDto ToDto(BlogRecord blog) => new()
    {
        Id = blog.Id,
        Name = blog.Name,
        Slug = blog.Slug,
        BlogPostCount = Posts.Count(p => p.BlogId == blog.Id)
    };

    private void CheckBlog(string name, string slug, Guid? exceptId)
    {
        StandInQuery.Required(name, "Name");
        StandInQuery.Required(slug, "Slug");
        if (Blogs.Any(b => b.Id != exceptId && string.Equals(b.Slug, slug, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"A blog with the slug '{slug}' already exists.");
        }
    }

    /// <summary>
    /// The input's Filter is not applied in this stub, unlike CmsKit's blog admin service, which
    /// narrows both the list and the total count by it; only sorting and paging are used here.
    /// </summary>
    public Task<PagedResultDto<BlogDto>> GetListAsync(BlogGetListInput input)
    {
        lock (Lock)
        {
            var items = Blogs.OrderBy(b => b.CreationTime).Select(ToDto).ToList();
            return Task.FromResult(new PagedResultDto<BlogDto>(
                items.Count,
                items.SortBy(input.Sorting, "Name").PageBy(input.SkipCount, input.MaxResultCount)));
        }
    }

    public Task<ListResultDto<BlogDto>> GetAllListAsync()
    {
        lock (Lock)
        {
            return Task.FromResult(new ListResultDto<BlogDto>(Blogs.Select(ToDto).SortBy(null, "Name").ToList()));
        }
    }

    public Task<BlogDto> GetAsync(Guid id)
    {
        lock (Lock)
        {
            return Task.FromResult(ToDto(FindBlog(id)));
        }
    }

    public Task<BlogDto> CreateAsync(CreateBlogDto input)
    {
        lock (Lock)
        {
            CheckBlog(input.Name, input.Slug, null);
            var blog = new BlogRecord
            {
                Id = Guid.NewGuid(),
                Name = input.Name.Trim(),
                Slug = input.Slug.Trim(),
                CreationTime = DateTime.Now
            };
            Blogs.Add(blog);
            return Task.FromResult(ToDto(blog));
        }
    }

    public Task<BlogDto> UpdateAsync(Guid id, UpdateBlogDto input)
    {
        lock (Lock)
        {
            var blog = FindBlog(id);
            CheckBlog(input.Name, input.Slug, id);
            blog.Name = input.Name.Trim();
            blog.Slug = input.Slug.Trim();
            return Task.FromResult(ToDto(blog));
        }
    }

    /// <summary>Deletes the blog; posts still in it go with it.</summary>
    public Task DeleteAsync(Guid id)
    {
        lock (Lock)
        {
            Blogs.Remove(FindBlog(id));
            Posts.RemoveAll(p => p.BlogId == id);
            return Task.CompletedTask;
        }
    }

    public Task MoveAllBlogPostsAsync(Guid blogId, Guid? assignToBlogId)
    {
        lock (Lock)
        {
            FindBlog(blogId);
            if (assignToBlogId == null)
            {
                Posts.RemoveAll(p => p.BlogId == blogId);
                return Task.CompletedTask;
            }

            if (assignToBlogId == blogId)
            {
                throw new UserFriendlyException("The posts cannot be moved to the blog they are in.");
            }

            FindBlog(assignToBlogId.Value);
            foreach (var post in Posts.Where(p => p.BlogId == blogId))
            {
                post.BlogId = assignToBlogId.Value;
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>One feature per global feature name, enabled until set otherwise.</summary>
    public Task<List<BlogFeatureDto>> GetListAsync(Guid blogId)
    {
        lock (Lock)
        {
            var blog = FindBlog(blogId);
            return Task.FromResult(GlobalCmsKitFeatures.FeatureNames
                .Select(name => new BlogFeatureDto
                {
                    FeatureName = name,
                    IsEnabled = !blog.Features.TryGetValue(name, out var isEnabled) || isEnabled
                })
                .ToList());
        }
    }

    public Task SetAsync(Guid blogId, BlogFeatureInputDto dto)
    {
        lock (Lock)
        {
            var blog = FindBlog(blogId);
            StandInQuery.Required(dto.FeatureName, "FeatureName");
            if (!GlobalCmsKitFeatures.FeatureNames.Contains(dto.FeatureName))
            {
                throw new UserFriendlyException($"There is no blog feature named '{dto.FeatureName}'.");
            }

            blog.Features[dto.FeatureName] = dto.IsEnabled;
            return Task.CompletedTask;
        }
    }
}
