// Stand-in for the CMS's page feedback admin back-end: an in-memory store of page feedbacks (written
// by the public site, so they start from the "pageFeedbacks" key of stubs/seed.json; tests add their
// own with AddPageFeedback) and of the feedback mail settings (a default row and one per entity type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.PageFeedbacks;
using Volo.CmsKit.PageFeedbacks;

namespace Stubs.Backend;

/// <summary>
/// Any caller may use these methods, unlike the module's admin service, which checks the user's
/// permissions; all feedbacks and settings are held in memory only for the life of the process.
/// </summary>
public class PageFeedbackAdminAppService : IPageFeedbackAdminAppService, IStandInSeeded
{
    private readonly object _lock = new();
    private readonly List<PageFeedbackRow> _feedbacks = new();
    private readonly List<string> _entityTypes = new();

    // Email addresses by entity type; the empty key holds the default row.
    private readonly Dictionary<string, string> _settings = new();

    public Task<List<string>> GetEntityTypesAsync()
    {
        lock (_lock)
        {
            return Task.FromResult(AllEntityTypes());
        }
    }

    public Task<PagedResultDto<PageFeedbackDto>> GetListAsync(GetPageFeedbackListInput input)
    {
        lock (_lock)
        {
            IEnumerable<PageFeedbackRow> query = _feedbacks;
            if (!string.IsNullOrWhiteSpace(input.EntityType))
            {
                query = query.Where(f => string.Equals(f.EntityType, input.EntityType.Trim(), StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(input.EntityId))
            {
                query = query.Where(f => string.Equals(f.EntityId, input.EntityId.Trim(), StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(input.Url))
            {
                query = query.Where(f => f.Url != null && f.Url.Contains(input.Url.Trim(), StringComparison.OrdinalIgnoreCase));
            }

            if (input.IsUseful.HasValue)
            {
                query = query.Where(f => f.IsUseful == input.IsUseful.Value);
            }

            if (input.IsHandled.HasValue)
            {
                query = query.Where(f => f.IsHandled == input.IsHandled.Value);
            }

            var filtered = query.ToList();
            var items = filtered
                .SortBy(input.Sorting, "CreationTime DESC")
                .PageBy(input.SkipCount, input.MaxResultCount)
                .Select(ToDto)
                .ToList();
            return Task.FromResult(new PagedResultDto<PageFeedbackDto>(filtered.Count, items));
        }
    }

    public Task<PageFeedbackDto> GetAsync(Guid id)
    {
        lock (_lock)
        {
            return Task.FromResult(ToDto(Find(id)));
        }
    }

    public Task<PageFeedbackDto> UpdateAsync(Guid id, UpdatePageFeedbackDto input)
    {
        lock (_lock)
        {
            var row = Find(id);
            row.IsHandled = input.IsHandled;
            row.AdminNote = string.IsNullOrWhiteSpace(input.AdminNote) ? null : input.AdminNote;
            return Task.FromResult(ToDto(row));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            _feedbacks.Remove(Find(id));
        }

        return Task.CompletedTask;
    }

    /// <summary>The default row first (entity type null), then one row per entity type that has addresses.</summary>
    public Task<List<PageFeedbackSettingDto>> GetSettingsAsync()
    {
        lock (_lock)
        {
            var result = new List<PageFeedbackSettingDto>();
            if (_settings.TryGetValue(string.Empty, out var defaultAddresses))
            {
                result.Add(new PageFeedbackSettingDto { EntityType = null, EmailAddresses = defaultAddresses });
            }

            var order = AllEntityTypes();
            foreach (var setting in _settings.Where(s => s.Key.Length > 0)
                         .OrderBy(s => order.IndexOf(s.Key) < 0 ? int.MaxValue : order.IndexOf(s.Key))
                         .ThenBy(s => s.Key, StringComparer.OrdinalIgnoreCase))
            {
                result.Add(new PageFeedbackSettingDto { EntityType = setting.Key, EmailAddresses = setting.Value });
            }

            return Task.FromResult(result);
        }
    }

    /// <summary>
    /// Sets each given row's addresses (comma- or semicolon-separated); a blank list removes the row.
    /// Every row is checked before any is stored.
    /// </summary>
    public Task UpdateSettingsAsync(UpdatePageFeedbackSettingsInput input)
    {
        var changes = new List<KeyValuePair<string, string>>();
        foreach (var setting in input.Settings ?? new List<UpdatePageFeedbackSettingDto>())
        {
            changes.Add(new(setting.EntityType?.Trim() ?? string.Empty, NormalizeEmailAddresses(setting.EmailAddresses)));
        }

        lock (_lock)
        {
            foreach (var change in changes)
            {
                if (change.Value == null)
                {
                    _settings.Remove(change.Key);
                }
                else
                {
                    _settings[change.Key] = change.Value;
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>Adds a page feedback as the public site would (for the seed and for tests).</summary>
    public PageFeedbackDto AddPageFeedback(string entityType, string entityId, string url, bool isUseful, string userNote,
        DateTime creationTime, bool isHandled = false, string adminNote = null, Guid? id = null)
    {
        StandInQuery.Required(entityType, "EntityType");
        StandInQuery.Required(entityId, "EntityId");
        lock (_lock)
        {
            if (id.HasValue && _feedbacks.Any(f => f.Id == id.Value))
            {
                throw new UserFriendlyException($"A page feedback with id {id} already exists.");
            }

            var row = new PageFeedbackRow
            {
                Id = id ?? Guid.NewGuid(),
                EntityType = entityType,
                EntityId = entityId,
                Url = url,
                IsUseful = isUseful,
                UserNote = userNote,
                IsHandled = isHandled,
                AdminNote = adminNote,
                CreationTime = creationTime
            };
            _feedbacks.Add(row);
            return ToDto(row);
        }
    }

    /// <summary>Makes an entity type known (it is listed even before any feedback of that type exists).</summary>
    public void AddEntityType(string entityType)
    {
        StandInQuery.Required(entityType, "EntityType");
        lock (_lock)
        {
            if (!_entityTypes.Contains(entityType, StringComparer.OrdinalIgnoreCase))
            {
                _entityTypes.Add(entityType);
            }
        }
    }

    /// <summary>
    /// Reads "pageFeedbacks": { "entityTypes": [..], "settings": [{ "entityType" (null: default),
    /// "emailAddresses" }], "items": [{ "id", "entityType", "entityId", "url", "isUseful", "userNote",
    /// "isHandled", "adminNote", "daysAgo" }] }; "daysAgo" (may be fractional) dates each back from now.
    /// </summary>
    public void Seed(JsonElement seed)
    {
        if (!seed.TryGetProperty("pageFeedbacks", out var section))
        {
            return;
        }

        if (section.TryGetProperty("entityTypes", out var entityTypes))
        {
            foreach (var entityType in entityTypes.EnumerateArray())
            {
                AddEntityType(entityType.GetString());
            }
        }

        if (section.TryGetProperty("settings", out var settings))
        {
            UpdateSettingsAsync(new UpdatePageFeedbackSettingsInput(settings.EnumerateArray()
                .Select(s => new UpdatePageFeedbackSettingDto
                {
                    EntityType = GetString(s, "entityType"),
                    EmailAddresses = GetString(s, "emailAddresses")
                })
                .ToList())).GetAwaiter().GetResult();
        }

        var now = DateTime.Now;
        if (section.TryGetProperty("items", out var items))
        {
            foreach (var item in items.EnumerateArray())
            {
                AddPageFeedback(
                    GetString(item, "entityType"),
                    GetString(item, "entityId"),
                    GetString(item, "url"),
                    item.GetProperty("isUseful").GetBoolean(),
                    GetString(item, "userNote"),
                    now.AddDays(-item.GetProperty("daysAgo").GetDouble()),
                    item.TryGetProperty("isHandled", out var handled) && handled.GetBoolean(),
                    GetString(item, "adminNote"),
                    item.TryGetProperty("id", out var id) ? id.GetGuid() : null);
            }
        }
    }

    private static string GetString(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    /// <summary>Checks each address and returns the text as entered (trimmed), or null when it holds none.</summary>
    private static string NormalizeEmailAddresses(string emailAddresses)
    {
        if (string.IsNullOrWhiteSpace(emailAddresses))
        {
            return null;
        }

        if (emailAddresses.Length > PageFeedbackConst.MaxEmailAddressesLength)
        {
            throw new UserFriendlyException($"The email addresses may be at most {PageFeedbackConst.MaxEmailAddressesLength} characters long.");
        }

        var addresses = emailAddresses.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var address in addresses)
        {
            if (!MailAddress.TryCreate(address, out var parsed) || parsed.Address != address)
            {
                throw new UserFriendlyException($"'{address}' is not a valid email address.");
            }
        }

        return addresses.Length == 0 ? null : emailAddresses.Trim();
    }

    private List<string> AllEntityTypes()
    {
        var result = new List<string>(_entityTypes);
        foreach (var entityType in _feedbacks.Select(f => f.EntityType))
        {
            if (!result.Contains(entityType, StringComparer.OrdinalIgnoreCase))
            {
                result.Add(entityType);
            }
        }

        return result;
    }

    private PageFeedbackRow Find(Guid id)
    {
        return _feedbacks.FirstOrDefault(f => f.Id == id)
               ?? throw new UserFriendlyException($"There is no page feedback with id {id}.");
    }

    private static PageFeedbackDto ToDto(PageFeedbackRow row)
    {
        return new PageFeedbackDto
        {
            Id = row.Id,
            EntityType = row.EntityType,
            EntityId = row.EntityId,
            Url = row.Url,
            IsUseful = row.IsUseful,
            UserNote = row.UserNote,
            IsHandled = row.IsHandled,
            AdminNote = row.AdminNote,
            CreationTime = row.CreationTime
        };
    }

    private sealed class PageFeedbackRow
    {
        public Guid Id { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Url { get; set; }
        public bool IsUseful { get; set; }
        public string UserNote { get; set; }
        public bool IsHandled { get; set; }
        public string AdminNote { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
