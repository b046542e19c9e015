// Stand-in for the CMS admin FAQ application contracts: group, section and question services and their DTOs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Admin.Faqs;

public class FaqGroupWithSectionCountDto : AuditedEntityDto<Guid>
{
    public string Name { get; set; }

    public int SectionCount { get; set; }
}

public class FaqGroupListFilterDto : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class CreateFaqGroupDto
{
    public string Name { get; set; }
}

public class UpdateFaqGroupDto
{
    public string Name { get; set; }
}

public interface IFaqGroupAdminAppService : IApplicationService
{
    Task<PagedResultDto<FaqGroupWithSectionCountDto>> GetListAsync(FaqGroupListFilterDto input);

    Task<List<FaqGroupWithSectionCountDto>> GetAllAsync();

    Task<FaqGroupWithSectionCountDto> CreateAsync(CreateFaqGroupDto input);

    Task<FaqGroupWithSectionCountDto> UpdateAsync(Guid id, UpdateFaqGroupDto input);

    Task DeleteAsync(Guid id);
}

public class FaqSectionDto : AuditedEntityDto<Guid>
{
    public Guid GroupId { get; set; }

    public string Name { get; set; }

    public int Order { get; set; }
}

public class FaqSectionWithQuestionCountDto : FaqSectionDto
{
    public string GroupName { get; set; }

    public int QuestionCount { get; set; }
}

public class FaqSectionListFilterDto : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }

    public Guid? GroupId { get; set; }
}

public class CreateFaqSectionDto
{
    public Guid GroupId { get; set; }

    public string Name { get; set; }

    public int Order { get; set; }
}

public class UpdateFaqSectionDto
{
    public Guid GroupId { get; set; }

    public string Name { get; set; }

    public int Order { get; set; }
}

public interface IFaqSectionAdminAppService : IApplicationService
{
    Task<PagedResultDto<FaqSectionWithQuestionCountDto>> GetListAsync(FaqSectionListFilterDto input);

    Task<FaqSectionDto> GetAsync(Guid id);

    Task<FaqSectionDto> CreateAsync(CreateFaqSectionDto input);

    Task<FaqSectionDto> UpdateAsync(Guid id, UpdateFaqSectionDto input);

    Task DeleteAsync(Guid id);
}

public class FaqQuestionDto : AuditedEntityDto<Guid>
{
    public Guid SectionId { get; set; }

    public string Title { get; set; }

    public string Text { get; set; }

    public int Order { get; set; }
}

public class FaqQuestionListFilterDto : PagedAndSortedResultRequestDto
{
    public Guid SectionId { get; set; }
}

public class CreateFaqQuestionDto
{
    public Guid SectionId { get; set; }

    public string Title { get; set; }

    public string Text { get; set; }

    public int Order { get; set; }
}

public class UpdateFaqQuestionDto
{
    public string Title { get; set; }

    public string Text { get; set; }

    public int Order { get; set; }
}

public interface IFaqQuestionAdminAppService : IApplicationService
{
    Task<PagedResultDto<FaqQuestionDto>> GetListAsync(FaqQuestionListFilterDto input);

    Task<FaqQuestionDto> CreateAsync(CreateFaqQuestionDto input);

    Task<FaqQuestionDto> UpdateAsync(Guid id, UpdateFaqQuestionDto input);

    Task DeleteAsync(Guid id);

    /// <summary>Swaps the question's order with the one before it; the first question is refused.</summary>
    Task MoveUpAsync(Guid id);

    /// <summary>Swaps the question's order with the one after it; the last question is refused.</summary>
    Task MoveDownAsync(Guid id);
}
