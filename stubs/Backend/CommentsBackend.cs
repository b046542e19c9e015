// Stand-in for the CMS's comment admin back-end: an in-memory store of comments (written by the
// public site, so they start from the "comments" key of stubs/seed.json; tests add their own with
// AddComment) that lists, gets and deletes them as the admin service does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.CmsKit.Admin.Comments;

namespace Stubs.Backend;

public class CommentAdminAppService : ICommentAdminAppService, IStandInSeeded
{
    private readonly object _lock = new();
    private readonly List<CommentRow> _comments = new();
    private readonly Dictionary<string, Guid> _userIds = new(StringComparer.OrdinalIgnoreCase);

    public Task<PagedResultDto<CommentWithAuthorDto>> GetListAsync(CommentGetListInput input)
    {
        lock (_lock)
        {
            IEnumerable<CommentRow> query = _comments;
            if (input.CreationStartDate.HasValue)
            {
                // The start is a point in time (the page sends local midnight of the chosen day).
                query = query.Where(c => c.CreationTime >= input.CreationStartDate.Value);
            }

            if (input.CreationEndDate.HasValue)
            {
                // The page's date pickers send the chosen day at midnight, so the end date takes in
                // the whole end day: everything before the next midnight.
                var endExclusive = input.CreationEndDate.Value.Date.AddDays(1);
                query = query.Where(c => c.CreationTime < endExclusive);
            }

            if (!string.IsNullOrWhiteSpace(input.Author))
            {
                var author = input.Author.Trim();
                query = query.Where(c => c.UserName.Contains(author, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(input.EntityType))
            {
                var entityType = input.EntityType.Trim();
                query = query.Where(c => string.Equals(c.EntityType, entityType, StringComparison.OrdinalIgnoreCase));
            }

            if (input.RepliedCommentId.HasValue)
            {
                query = query.Where(c => c.RepliedCommentId == input.RepliedCommentId);
            }

            var filtered = query.ToList();
            var items = filtered
                .SortBy(input.Sorting, "CreationTime DESC")
                .PageBy(input.SkipCount, input.MaxResultCount)
                .Select(ToDto)
                .ToList();
            return Task.FromResult(new PagedResultDto<CommentWithAuthorDto>(filtered.Count, items));
        }
    }

    public Task<CommentWithAuthorDto> GetAsync(Guid id)
    {
        lock (_lock)
        {
            return Task.FromResult(ToDto(Find(id)));
        }
    }

    /// <summary>Deletes the comment together with its replies (and theirs).</summary>
    public Task DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            var doomed = new HashSet<Guid> { Find(id).Id };
            int before;
            do
            {
                before = doomed.Count;
                foreach (var reply in _comments.Where(c => c.RepliedCommentId.HasValue && doomed.Contains(c.RepliedCommentId.Value)))
                {
                    doomed.Add(reply.Id);
                }
            } while (doomed.Count != before);

            _comments.RemoveAll(c => doomed.Contains(c.Id));
        }

        return Task.CompletedTask;
    }

    /// <summary>Adds a comment as the public site would (for the seed and for tests).</summary>
    public CommentWithAuthorDto AddComment(string entityType, string entityId, string text, string userName,
        DateTime creationTime, Guid? repliedCommentId = null, Guid? id = null)
    {
        StandInQuery.Required(entityType, "EntityType");
        StandInQuery.Required(entityId, "EntityId");
        StandInQuery.Required(text, "Text");
        StandInQuery.Required(userName, "UserName");
        lock (_lock)
        {
            if (repliedCommentId.HasValue)
            {
                Find(repliedCommentId.Value);
            }

            if (id.HasValue && _comments.Any(c => c.Id == id.Value))
            {
                throw new UserFriendlyException($"A comment with id {id} already exists.");
            }

            var row = new CommentRow
            {
                Id = id ?? Guid.NewGuid(),
                EntityType = entityType,
                EntityId = entityId,
                Text = text,
                RepliedCommentId = repliedCommentId,
                CreatorId = GetUserId(userName),
                UserName = userName,
                CreationTime = creationTime
            };
            _comments.Add(row);
            return ToDto(row);
        }
    }

    /// <summary>
    /// Reads "comments": { "authors": [{ "id", "userName" }], "items": [{ "id", "entityType",
    /// "entityId", "author", "text", "daysAgo", "repliedCommentId" }] }; "daysAgo" (may be
    /// fractional) dates each comment back from now. Replies come after the comments they answer.
    /// </summary>
    public void Seed(JsonElement seed)
    {
        if (!seed.TryGetProperty("comments", out var comments))
        {
            return;
        }

        if (comments.TryGetProperty("authors", out var authors))
        {
            lock (_lock)
            {
                foreach (var author in authors.EnumerateArray())
                {
                    _userIds[author.GetProperty("userName").GetString()] = author.GetProperty("id").GetGuid();
                }
            }
        }

        var now = DateTime.Now;
        foreach (var item in comments.GetProperty("items").EnumerateArray())
        {
            AddComment(
                item.GetProperty("entityType").GetString(),
                item.GetProperty("entityId").GetString(),
                item.GetProperty("text").GetString(),
                item.GetProperty("author").GetString(),
                now.AddDays(-item.GetProperty("daysAgo").GetDouble()),
                item.TryGetProperty("repliedCommentId", out var replied) && replied.ValueKind == JsonValueKind.String ? replied.GetGuid() : null,
                item.TryGetProperty("id", out var id) ? id.GetGuid() : null);
        }
    }

    private Guid GetUserId(string userName)
    {
        if (!_userIds.TryGetValue(userName, out var userId))
        {
            userId = Guid.NewGuid();
            _userIds[userName] = userId;
        }

        return userId;
    }

    private CommentRow Find(Guid id)
    {
        return _comments.FirstOrDefault(c => c.Id == id)
               ?? throw new UserFriendlyException($"There is no comment with id {id}.");
    }

    private static CommentWithAuthorDto ToDto(CommentRow row)
    {
        return new CommentWithAuthorDto
        {
            Id = row.Id,
            EntityType = row.EntityType,
            EntityId = row.EntityId,
            Text = row.Text,
            RepliedCommentId = row.RepliedCommentId,
            CreatorId = row.CreatorId,
            CreationTime = row.CreationTime,
            Author = new CmsUserDto { Id = row.CreatorId, UserName = row.UserName }
        };
    }

    private sealed class CommentRow
    {
        public Guid Id { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Text { get; set; }
        public Guid? RepliedCommentId { get; set; }
        public Guid CreatorId { get; set; }
        public string UserName { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
