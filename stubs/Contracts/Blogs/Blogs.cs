// Stand-in for the CMS's blog application contracts: blogs, blog features and blog posts (DTOs,
// the post status and the admin service interfaces) as the module's pages call them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Blogs
{
    public enum BlogPostStatus
    {
        Draft = 0,
        Published = 1,
        WaitingForReview = 2
    }

    public class BlogFeatureDto
    {
        public string FeatureName { get; set; }

        public bool IsEnabled { get; set; }
    }
}

namespace Volo.CmsKit.Admin.Blogs
{
    using Volo.CmsKit.Blogs;

    public class BlogDto : EntityDto<Guid>
    {
        public string Name { get; set; }

        public string Slug { get; set; }

        public long BlogPostCount { get; set; }
    }

    public class CreateBlogDto
    {
        public string Name { get; set; }

        public string Slug { get; set; }
    }

    public class UpdateBlogDto
    {
        public string Name { get; set; }

        public string Slug { get; set; }
    }

    public class BlogGetListInput : PagedAndSortedResultRequestDto
    {
    }

    public interface IBlogAdminAppService : IApplicationService
    {
        Task<PagedResultDto<BlogDto>> GetListAsync(BlogGetListInput input);

        Task<ListResultDto<BlogDto>> GetAllListAsync();

        Task<BlogDto> GetAsync(Guid id);

        Task<BlogDto> CreateAsync(CreateBlogDto input);

        Task<BlogDto> UpdateAsync(Guid id, UpdateBlogDto input);

        Task DeleteAsync(Guid id);

        /// <summary>Moves all posts of a blog to another blog, or deletes them when no target is given.</summary>
        Task MoveAllBlogPostsAsync(Guid blogId, Guid? assignToBlogId);
    }

    public class BlogFeatureInputDto
    {
        public string FeatureName { get; set; }

        public bool IsEnabled { get; set; }
    }

    public interface IBlogFeatureAdminAppService : IApplicationService
    {
        Task<List<BlogFeatureDto>> GetListAsync(Guid blogId);

        Task SetAsync(Guid blogId, BlogFeatureInputDto dto);
    }

    public class BlogPostListDto : EntityDto<Guid>
    {
        public string BlogName { get; set; }

        public string Title { get; set; }

        public string Slug { get; set; }

        public DateTime CreationTime { get; set; }

        public BlogPostStatus Status { get; set; }
    }

    public class BlogPostDto : EntityDto<Guid>
    {
        public Guid BlogId { get; set; }

        public string Title { get; set; }

        public string Slug { get; set; }

        public string ShortDescription { get; set; }

        public string Content { get; set; }

        public Guid? CoverImageMediaId { get; set; }
    }

    public class CreateBlogPostDto : UpdateBlogPostDto
    {
        public Guid BlogId { get; set; }
    }

    public class UpdateBlogPostDto
    {
        public string Title { get; set; }

        public string Slug { get; set; }

        public string ShortDescription { get; set; }

        public string Content { get; set; }

        public Guid? CoverImageMediaId { get; set; }
    }

    public class BlogPostGetListInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }

        public BlogPostStatus? Status { get; set; }
    }

    public interface IBlogPostAdminAppService : IApplicationService
    {
        Task<PagedResultDto<BlogPostListDto>> GetListAsync(BlogPostGetListInput input);

        Task<BlogPostDto> GetAsync(Guid id);

        Task<BlogPostDto> CreateAsync(CreateBlogPostDto input);

        Task<BlogPostDto> UpdateAsync(Guid id, UpdateBlogPostDto input);

        Task DeleteAsync(Guid id);

        Task PublishAsync(Guid id);

        Task SendToReviewAsync(Guid id);

        Task DraftAsync(Guid id);
    }
}
