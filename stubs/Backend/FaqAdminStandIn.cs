// Stand-in for the CMS admin FAQ back-end: groups, their sections and the sections' questions in one
// in-memory store shared by all users (a singleton), behind the three FAQ admin service interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Faqs;

namespace Stubs.Backend;

/// <summary>
/// Unlike the CmsKit admin application services, which carry Authorize attributes for their
/// permissions, no method of this stub checks a permission, so any caller that reaches it can read
/// and change the groups, sections and questions.
/// </summary>
public class FaqAdminStandIn : IFaqGroupAdminAppService, IFaqSectionAdminAppService, IFaqQuestionAdminAppService
{
    private sealed class GroupRow
    {
        public Guid Id;
        public string Name;
        public DateTime CreationTime;
        public DateTime? LastModificationTime;
    }

    private sealed class SectionRow
    {
        public Guid Id;
        public Guid GroupId;
        public string Name;
        public int Order;
        public DateTime CreationTime;
        public DateTime? LastModificationTime;
    }

    private sealed class QuestionRow
    {
        public Guid Id;
        public Guid SectionId;
        public string Title;
        public string Text;
        public int Order;
        public DateTime CreationTime;
        public DateTime? LastModificationTime;
    }

    private readonly object _lock = new();
    private readonly List<GroupRow> _groups = new();
    private readonly List<SectionRow> _sections = new();
    private readonly List<QuestionRow> _questions = new();

    // ---- groups ----

    public Task<PagedResultDto<FaqGroupWithSectionCountDto>> GetListAsync(FaqGroupListFilterDto input)
    {
        lock (_lock)
        {
            var items = _groups
                .Where(g => string.IsNullOrWhiteSpace(input.Filter) || g.Name.Contains(input.Filter.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(ToGroupDto)
                .ToList();
            var page = items.SortBy(input.Sorting, "Name").PageBy(input.SkipCount, input.MaxResultCount);
            return Task.FromResult(new PagedResultDto<FaqGroupWithSectionCountDto>(items.Count, page));
        }
    }

    public Task<List<FaqGroupWithSectionCountDto>> GetAllAsync()
    {
        lock (_lock)
        {
            return Task.FromResult(_groups.Select(ToGroupDto).SortBy(null, "Name").ToList());
        }
    }

    public Task<FaqGroupWithSectionCountDto> CreateAsync(CreateFaqGroupDto input)
    {
        lock (_lock)
        {
            StandInQuery.Required(input.Name, "Name");
            EnsureGroupNameFree(input.Name, null);
            var row = new GroupRow { Id = Guid.NewGuid(), Name = input.Name, CreationTime = DateTime.Now };
            _groups.Add(row);
            return Task.FromResult(ToGroupDto(row));
        }
    }

    public Task<FaqGroupWithSectionCountDto> UpdateAsync(Guid id, UpdateFaqGroupDto input)
    {
        lock (_lock)
        {
            var row = FindGroup(id);
            StandInQuery.Required(input.Name, "Name");
            EnsureGroupNameFree(input.Name, id);
            row.Name = input.Name;
            row.LastModificationTime = DateTime.Now;
            return Task.FromResult(ToGroupDto(row));
        }
    }

    /// <summary>Deletes the group with its sections and their questions.</summary>
    Task IFaqGroupAdminAppService.DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            var row = FindGroup(id);
            foreach (var section in _sections.Where(s => s.GroupId == id).ToList())
            {
                RemoveSection(section);
            }

            _groups.Remove(row);
            return Task.CompletedTask;
        }
    }

    // ---- sections ----

    public Task<PagedResultDto<FaqSectionWithQuestionCountDto>> GetListAsync(FaqSectionListFilterDto input)
    {
        lock (_lock)
        {
            var items = _sections
                .Where(s => input.GroupId == null || s.GroupId == input.GroupId)
                .Where(s => string.IsNullOrWhiteSpace(input.Filter) || s.Name.Contains(input.Filter.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(ToSectionWithCountDto)
                .ToList();
            var page = items.SortBy(input.Sorting, "GroupName, Order, Name").PageBy(input.SkipCount, input.MaxResultCount);
            return Task.FromResult(new PagedResultDto<FaqSectionWithQuestionCountDto>(items.Count, page));
        }
    }

    public Task<FaqSectionDto> GetAsync(Guid id)
    {
        lock (_lock)
        {
            return Task.FromResult(ToSectionDto(FindSection(id)));
        }
    }

    public Task<FaqSectionDto> CreateAsync(CreateFaqSectionDto input)
    {
        lock (_lock)
        {
            FindGroup(input.GroupId);
            StandInQuery.Required(input.Name, "Name");
            EnsureSectionNameFree(input.GroupId, input.Name, null);
            var row = new SectionRow
            {
                Id = Guid.NewGuid(),
                GroupId = input.GroupId,
                Name = input.Name,
                Order = input.Order,
                CreationTime = DateTime.Now
            };
            _sections.Add(row);
            return Task.FromResult(ToSectionDto(row));
        }
    }

    public Task<FaqSectionDto> UpdateAsync(Guid id, UpdateFaqSectionDto input)
    {
        lock (_lock)
        {
            var row = FindSection(id);
            FindGroup(input.GroupId);
            StandInQuery.Required(input.Name, "Name");
            EnsureSectionNameFree(input.GroupId, input.Name, id);
            row.GroupId = input.GroupId;
            row.Name = input.Name;
            row.Order = input.Order;
            row.LastModificationTime = DateTime.Now;
            return Task.FromResult(ToSectionDto(row));
        }
    }

    /// <summary>Deletes the section with its questions.</summary>
    Task IFaqSectionAdminAppService.DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            RemoveSection(FindSection(id));
            return Task.CompletedTask;
        }
    }

    // ---- questions ----

    public Task<PagedResultDto<FaqQuestionDto>> GetListAsync(FaqQuestionListFilterDto input)
    {
        lock (_lock)
        {
            var items = _questions.Where(q => q.SectionId == input.SectionId).Select(ToQuestionDto).ToList();
            var page = items.SortBy(input.Sorting, "Order").PageBy(input.SkipCount, input.MaxResultCount);
            return Task.FromResult(new PagedResultDto<FaqQuestionDto>(items.Count, page));
        }
    }

    public Task<FaqQuestionDto> CreateAsync(CreateFaqQuestionDto input)
    {
        lock (_lock)
        {
            FindSection(input.SectionId);
            StandInQuery.Required(input.Title, "Title");
            StandInQuery.Required(input.Text, "Text");
            var row = new QuestionRow
            {
                Id = Guid.NewGuid(),
                SectionId = input.SectionId,
                Title = input.Title,
                Text = input.Text,
                Order = input.Order,
                CreationTime = DateTime.Now
            };
            _questions.Add(row);
            return Task.FromResult(ToQuestionDto(row));
        }
    }

    public Task<FaqQuestionDto> UpdateAsync(Guid id, UpdateFaqQuestionDto input)
    {
        lock (_lock)
        {
            var row = FindQuestion(id);
            StandInQuery.Required(input.Title, "Title");
            StandInQuery.Required(input.Text, "Text");
            row.Title = input.Title;
            row.Text = input.Text;
            row.Order = input.Order;
            row.LastModificationTime = DateTime.Now;
            return Task.FromResult(ToQuestionDto(row));
        }
    }

    Task IFaqQuestionAdminAppService.DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            _questions.Remove(FindQuestion(id));
            return Task.CompletedTask;
        }
    }

    public Task MoveUpAsync(Guid id)
    {
        Move(id, -1);
        return Task.CompletedTask;
    }

    public Task MoveDownAsync(Guid id)
    {
        Move(id, +1);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Swaps the question's order with its neighbour in the section's order (ties keep the order
    /// they were added in). The first cannot move up and the last cannot move down: both are refused
    /// with an error the page shows, and nothing changes. When the two share one order number, the
    /// section is first numbered 1..n in its current order, so the swap is visible.
    /// </summary>
    private void Move(Guid id, int step)
    {
        lock (_lock)
        {
            var row = FindQuestion(id);
            var ordered = _questions.Where(q => q.SectionId == row.SectionId).OrderBy(q => q.Order).ToList();
            var index = ordered.IndexOf(row);
            var neighbourIndex = index + step;
            if (neighbourIndex < 0)
            {
                throw new UserFriendlyException("The first question cannot be moved up.");
            }

            if (neighbourIndex >= ordered.Count)
            {
                throw new UserFriendlyException("The last question cannot be moved down.");
            }

            var neighbour = ordered[neighbourIndex];
            if (neighbour.Order == row.Order)
            {
                for (var i = 0; i < ordered.Count; i++)
                {
                    ordered[i].Order = i + 1;
                }
            }

            (row.Order, neighbour.Order) = (neighbour.Order, row.Order);
            row.LastModificationTime = neighbour.LastModificationTime = DateTime.Now;
        }
    }

    // ---- helpers (called inside the lock) ----

    private GroupRow FindGroup(Guid id)
    {
        return _groups.FirstOrDefault(g => g.Id == id)
               ?? throw new UserFriendlyException("The FAQ group was not found.");
    }

    private SectionRow FindSection(Guid id)
    {
        return _sections.FirstOrDefault(s => s.Id == id)
               ?? throw new UserFriendlyException("The FAQ section was not found.");
    }

    private QuestionRow FindQuestion(Guid id)
    {
        return _questions.FirstOrDefault(q => q.Id == id)
               ?? throw new UserFriendlyException("The FAQ question was not found.");
    }

    private static bool SameName(string a, string b)
    {
        return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The widget finds a section by group name and section name, so group names are unique.</summary>
    private void EnsureGroupNameFree(string name, Guid? exceptId)
    {
        if (_groups.Any(g => g.Id != exceptId && SameName(g.Name, name)))
        {
            throw new UserFriendlyException($"A FAQ group named '{name}' already exists.");
        }
    }

    /// <summary>Section names are unique within their group, for the same reason.</summary>
    private void EnsureSectionNameFree(Guid groupId, string name, Guid? exceptId)
    {
        if (_sections.Any(s => s.GroupId == groupId && s.Id != exceptId && SameName(s.Name, name)))
        {
            throw new UserFriendlyException($"The group already has a section named '{name}'.");
        }
    }

    private void RemoveSection(SectionRow section)
    {
        _questions.RemoveAll(q => q.SectionId == section.Id);
        _sections.Remove(section);
    }

    private FaqGroupWithSectionCountDto ToGroupDto(GroupRow row)
    {
        return new FaqGroupWithSectionCountDto
        {
            Id = row.Id,
            Name = row.Name,
            SectionCount = _sections.Count(s => s.GroupId == row.Id),
            CreationTime = row.CreationTime,
            LastModificationTime = row.LastModificationTime
        };
    }

    private static FaqSectionDto ToSectionDto(SectionRow row)
    {
        return new FaqSectionDto
        {
            Id = row.Id,
            GroupId = row.GroupId,
            Name = row.Name,
            Order = row.Order,
            CreationTime = row.CreationTime,
            LastModificationTime = row.LastModificationTime
        };
    }

    private FaqSectionWithQuestionCountDto ToSectionWithCountDto(SectionRow row)
    {
        return new FaqSectionWithQuestionCountDto
        {
            Id = row.Id,
            GroupId = row.GroupId,
            GroupName = _groups.FirstOrDefault(g => g.Id == row.GroupId)?.Name,
            Name = row.Name,
            Order = row.Order,
            QuestionCount = _questions.Count(q => q.SectionId == row.Id),
            CreationTime = row.CreationTime,
            LastModificationTime = row.LastModificationTime
        };
    }

    private static FaqQuestionDto ToQuestionDto(QuestionRow row)
    {
        return new FaqQuestionDto
        {
            Id = row.Id,
            SectionId = row.SectionId,
            Title = row.Title,
            Text = row.Text,
            Order = row.Order,
            CreationTime = row.CreationTime,
            LastModificationTime = row.LastModificationTime
        };
    }
}
