// Stand-in for the CMS's poll administration back-end: polls with their options and vote counts
// in memory, one store shared by all users. Votes are cast on the public site, so they come from
// the "polls" key of the seed file, or from AddVote (for tests).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Polls;

namespace Stubs.Backend;

/// <summary>
/// Any caller may use these methods, unlike the module's admin service, which checks the user's
/// permissions; polls and votes are held in memory only for the life of the process.
/// </summary>
public class PollAdminAppService : IPollAdminAppService, IStandInSeeded
{
    private readonly IConfiguration _configuration;
    private readonly List<PollRecord> _polls = new();

    public PollAdminAppService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public Task<PagedResultDto<PollDto>> GetListAsync(GetPollListInput input)
    {
        input ??= new GetPollListInput();
        lock (_polls)
        {
            var rows = _polls
                .Where(p => string.IsNullOrWhiteSpace(input.Filter)
                            || Contains(p.Question, input.Filter)
                            || Contains(p.Name, input.Filter)
                            || Contains(p.Code, input.Filter))
                .ToList();

            var page = rows
                .SortBy(input.Sorting, "CreationTime DESC")
                .PageBy(input.SkipCount, input.MaxResultCount)
                .Select(p => new PollDto
                {
                    Id = p.Id,
                    Question = p.Question,
                    Name = p.Name,
                    Code = p.Code,
                    VoteCount = p.VoteCount
                })
                .ToList();

            return Task.FromResult(new PagedResultDto<PollDto>(rows.Count, page));
        }
    }

    /// <summary>The widget names come from the host's settings, "Polls:Widgets" (a string array).</summary>
    public Task<ListResultDto<PollWidgetDto>> GetWidgetsAsync()
    {
        var widgets = _configuration.GetSection("Polls:Widgets").GetChildren()
            .Select(c => c.Value)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => new PollWidgetDto { Name = v })
            .ToList();

        return Task.FromResult(new ListResultDto<PollWidgetDto>(widgets));
    }

    public Task<PollWithDetailsDto> GetAsync(Guid id)
    {
        lock (_polls)
        {
            return Task.FromResult(ToDetails(Find(id)));
        }
    }

    public Task<PollWithDetailsDto> CreateAsync(CreatePollDto input)
    {
        StandInQuery.Required(input.Question, "Question");
        StandInQuery.Required(input.Code, "Code");
        lock (_polls)
        {
            CheckCodeIsFree(input.Code, null);
            var poll = new PollRecord
            {
                Id = Guid.NewGuid(),
                CreationTime = DateTime.Now,
                AllowMultipleVote = input.AllowMultipleVote
            };
            Apply(poll, input);
            _polls.Add(poll);
            return Task.FromResult(ToDetails(poll));
        }
    }

    public Task<PollWithDetailsDto> UpdateAsync(Guid id, UpdatePollDto input)
    {
        StandInQuery.Required(input.Question, "Question");
        StandInQuery.Required(input.Code, "Code");
        lock (_polls)
        {
            var poll = Find(id);
            CheckCodeIsFree(input.Code, id);
            Apply(poll, input);
            return Task.FromResult(ToDetails(poll));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_polls)
        {
            _polls.RemoveAll(p => p.Id == id);
        }

        return Task.CompletedTask;
    }

    public Task<GetResultDto> GetResultAsync(Guid id)
    {
        lock (_polls)
        {
            var poll = Find(id);
            var options = poll.Options.OrderBy(o => o.Order).ToList();
            return Task.FromResult(new GetResultDto
            {
                Question = poll.Question,
                PollVoteCount = options.Sum(o => o.VoteCount),
                PollResultDetails = options.Select(o => new PollResultDto { Text = o.Text, VoteCount = o.VoteCount }).ToList()
            });
        }
    }

    /// <summary>Counts votes for an option, as the public site does when someone votes (for tests).</summary>
    public void AddVote(Guid pollId, Guid optionId, int count = 1)
    {
        lock (_polls)
        {
            var option = Find(pollId).Options.FirstOrDefault(o => o.Id == optionId)
                         ?? throw new UserFriendlyException("There is no poll option with id " + optionId + ".");
            option.VoteCount += count;
        }
    }

    public void Seed(JsonElement seed)
    {
        if (!seed.TryGetProperty("polls", out var section))
        {
            return;
        }

        var polls = section.Deserialize<List<PollRecord>>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        lock (_polls)
        {
            _polls.AddRange(polls);
        }
    }

    private PollRecord Find(Guid id)
    {
        return _polls.FirstOrDefault(p => p.Id == id)
               ?? throw new UserFriendlyException("There is no poll with id " + id + ".");
    }

    private void CheckCodeIsFree(string code, Guid? exceptId)
    {
        if (_polls.Any(p => p.Id != exceptId && string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"The code \"{code}\" is already used by another poll.");
        }
    }

    /// <summary>
    /// Stores copies of what is sent. Options keep their votes when their id is sent again; options
    /// not sent any more are removed with their votes.
    /// </summary>
    private static void Apply(PollRecord poll, UpdatePollDto input)
    {
        poll.Question = input.Question;
        poll.Name = input.Name;
        poll.Code = input.Code;
        poll.Widget = input.Widget;
        poll.StartDate = input.StartDate;
        poll.EndDate = input.EndDate;
        poll.ResultShowingEndDate = input.ResultShowingEndDate;
        poll.ShowVoteCount = input.ShowVoteCount;
        poll.ShowResultWithoutGivingVote = input.ShowResultWithoutGivingVote;
        poll.ShowHoursLeft = input.ShowHoursLeft;
        poll.ExtraProperties = new Dictionary<string, object>(input.ExtraProperties);

        var kept = new List<OptionRecord>();
        foreach (var option in input.PollOptions ?? Enumerable.Empty<PollOptionDto>())
        {
            var existing = option.Id == Guid.Empty ? null : poll.Options.FirstOrDefault(o => o.Id == option.Id);
            kept.Add(new OptionRecord
            {
                Id = option.Id == Guid.Empty ? Guid.NewGuid() : option.Id,
                Text = option.Text,
                Order = option.Order,
                VoteCount = existing?.VoteCount ?? 0
            });
        }

        poll.Options = kept;
    }

    private static PollWithDetailsDto ToDetails(PollRecord poll)
    {
        var dto = new PollWithDetailsDto
        {
            Id = poll.Id,
            Question = poll.Question,
            Name = poll.Name,
            Code = poll.Code,
            Widget = poll.Widget,
            StartDate = poll.StartDate,
            EndDate = poll.EndDate,
            ResultShowingEndDate = poll.ResultShowingEndDate,
            ShowVoteCount = poll.ShowVoteCount,
            ShowResultWithoutGivingVote = poll.ShowResultWithoutGivingVote,
            ShowHoursLeft = poll.ShowHoursLeft,
            PollOptions = new Collection<PollOptionDto>(poll.Options
                .OrderBy(o => o.Order)
                .Select(o => new PollOptionDto { Id = o.Id, Text = o.Text, Order = o.Order })
                .ToList())
        };
        foreach (var property in poll.ExtraProperties)
        {
            dto.ExtraProperties[property.Key] = property.Value;
        }

        return dto;
    }

    private static bool Contains(string value, string filter)
    {
        return value != null && value.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private class PollRecord
    {
        public Guid Id { get; set; }
        public string Question { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Widget { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? ResultShowingEndDate { get; set; }
        public bool AllowMultipleVote { get; set; }
        public bool ShowVoteCount { get; set; }
        public bool ShowResultWithoutGivingVote { get; set; }
        public bool ShowHoursLeft { get; set; }
        public DateTime CreationTime { get; set; }
        public Dictionary<string, object> ExtraProperties { get; set; } = new();
        public List<OptionRecord> Options { get; set; } = new();

        public int VoteCount => Options.Sum(o => o.VoteCount);
    }

    private class OptionRecord
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
        public int VoteCount { get; set; }
    }
}
