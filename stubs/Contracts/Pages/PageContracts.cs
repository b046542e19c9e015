// Stand-in for the CMS's page admin application contracts: the page service and its DTOs.
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectExtending;

namespace Volo.CmsKit.Admin.Pages;

public interface IPageAdminAppService : IApplicationService
{
    Task<PagedResultDto<PageDto>> GetListAsync(GetPagesInputDto input);

    Task<PageDto> GetAsync(Guid id);

    Task<PageDto> CreateAsync(CreatePageInputDto input);

    Task<PageDto> UpdateAsync(Guid id, UpdatePageInputDto input);

    Task DeleteAsync(Guid id);
}

public class GetPagesInputDto : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class PageDto : ExtensibleAuditedEntityDto<Guid>, IHasConcurrencyStamp
{
    public string Title { get; set; }

    public string Slug { get; set; }

    public string Content { get; set; }

    public string Script { get; set; }

    public string Style { get; set; }

    public string ConcurrencyStamp { get; set; }
}

public class CreatePageInputDto : ExtensibleObject
{
    public string Title { get; set; }

    public string Slug { get; set; }

    public string Content { get; set; }

    public string Script { get; set; }

    public string Style { get; set; }
}

public class UpdatePageInputDto : ExtensibleObject, IHasConcurrencyStamp
{
    public string Title { get; set; }

    public string Slug { get; set; }

    public string Content { get; set; }

    public string Script { get; set; }

    public string Style { get; set; }

    public string ConcurrencyStamp { get; set; }
}
