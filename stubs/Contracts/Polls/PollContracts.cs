// Stand-in for the CMS's poll administration contracts: the admin poll service and its DTOs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.ObjectExtending;

namespace Volo.CmsKit.Admin.Polls;

public interface IPollAdminAppService : IApplicationService
{
    Task<PagedResultDto<PollDto>> GetListAsync(GetPollListInput input);

    Task<ListResultDto<PollWidgetDto>> GetWidgetsAsync();

    Task<PollWithDetailsDto> GetAsync(Guid id);

    Task<PollWithDetailsDto> CreateAsync(CreatePollDto input);

    Task<PollWithDetailsDto> UpdateAsync(Guid id, UpdatePollDto input);

    Task DeleteAsync(Guid id);

    Task<GetResultDto> GetResultAsync(Guid id);
}

public class GetPollListInput : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class PollDto : EntityDto<Guid>
{
    public string Question { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public int VoteCount { get; set; }
}

public class PollWidgetDto
{
    public string Name { get; set; }
}

public class PollOptionDto : EntityDto<Guid>
{
    public string Text { get; set; }

    public int Order { get; set; }
}

public class PollWithDetailsDto : ExtensibleEntityDto<Guid>
{
    public string Question { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public string Widget { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? ResultShowingEndDate { get; set; }

    public bool ShowVoteCount { get; set; }

    public bool ShowResultWithoutGivingVote { get; set; }

    public bool ShowHoursLeft { get; set; }

    public Collection<PollOptionDto> PollOptions { get; set; } = new();
}

public class CreatePollDto : UpdatePollDto
{
    public bool AllowMultipleVote { get; set; }
}

public class UpdatePollDto : ExtensibleObject
{
    public string Question { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public string Widget { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? ResultShowingEndDate { get; set; }

    public bool ShowVoteCount { get; set; }

    public bool ShowResultWithoutGivingVote { get; set; }

    public bool ShowHoursLeft { get; set; }

    public Collection<PollOptionDto> PollOptions { get; set; } = new();
}

public class GetResultDto
{
    public string Question { get; set; }

    public int PollVoteCount { get; set; }

    public List<PollResultDto> PollResultDetails { get; set; } = new();
}

public class PollResultDto
{
    public string Text { get; set; }

    public int VoteCount { get; set; }
}
