// Stand-in for the CMS's comment admin contracts: the admin comment service, its list input and the
// comment-with-author DTO, with the members the comment pages use.
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Admin.Comments;

public interface ICommentAdminAppService : IApplicationService
{
    Task<PagedResultDto<CommentWithAuthorDto>> GetListAsync(CommentGetListInput input);

    Task<CommentWithAuthorDto> GetAsync(Guid id);

    Task DeleteAsync(Guid id);
}

public class CommentGetListInput : PagedAndSortedResultRequestDto
{
    public string EntityType { get; set; }

    /// <summary>The author's user name.</summary>
    public string Author { get; set; }

    public Guid? RepliedCommentId { get; set; }

    public DateTime? CreationStartDate { get; set; }

    public DateTime? CreationEndDate { get; set; }
}

public class CommentWithAuthorDto : EntityDto<Guid>
{
    public string EntityType { get; set; }

    public string EntityId { get; set; }

    public string Text { get; set; }

    public Guid? RepliedCommentId { get; set; }

    public Guid CreatorId { get; set; }

    public DateTime CreationTime { get; set; }

    public CmsUserDto Author { get; set; }
}

public class CmsUserDto : EntityDto<Guid>
{
    public string UserName { get; set; }
}
