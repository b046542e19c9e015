// Stand-in for the CMS's tag back-end: one in-memory store of tags (each for one entity type) and
// of the links from entities to tags, behind the tag admin, public tag and entity tag services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Admin.Tags;
using Volo.CmsKit.Tags;

namespace Stubs.Backend;

public class TagsStandIn : ITagAdminAppService, ITagAppService, IEntityTagAdminAppService
{
    /// <summary>The entity types that take tags (entity type, display name).</summary>
    public static readonly IReadOnlyList<(string EntityType, string DisplayName)> Definitions =
    [
        ("BlogPost", "Blog post"),
        ("Page", "Page")
    ];

    public class TagRow : ExtensibleObject
    {
        public Guid Id { get; set; }
        public string EntityType { get; set; }
        public string Name { get; set; }
        public DateTime CreationTime { get; set; }
    }

    private class EntityTagRow
    {
        public Guid TagId { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
    }

    private readonly object _lock = new();
    private readonly List<TagRow> _tags = new();
    private readonly List<EntityTagRow> _entityTags = new();

    public Task<PagedResultDto<TagDto>> GetListAsync(TagGetListInput input)
    {
        lock (_lock)
        {
            var query = _tags.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(input.Filter))
            {
                var filter = input.Filter.Trim();
                query = query.Where(t => t.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                         || t.EntityType.Contains(filter, StringComparison.OrdinalIgnoreCase));
            }

            var matching = query.ToList();
            var items = matching.SortBy(input.Sorting, "Name")
                .PageBy(input.SkipCount, input.MaxResultCount)
                .Select(ToDto)
                .ToList();
            return Task.FromResult(new PagedResultDto<TagDto>(matching.Count, items));
        }
    }

    /// <summary>
    /// Returns the fixed list above; CmsKit takes these entity types from the tag options the
    /// application configures.
    /// </summary>
    public Task<List<TagDefinitionDto>> GetTagDefinitionsAsync()
    {
        return Task.FromResult(Definitions
            .Select(d => new TagDefinitionDto { EntityType = d.EntityType, DisplayName = d.DisplayName })
            .ToList());
    }

    public Task<TagDto> CreateAsync(TagCreateDto input)
    {
        StandInQuery.Required(input.EntityType, "EntityType");
        StandInQuery.Required(input.Name, "Name");
        CheckEntityType(input.EntityType);

        lock (_lock)
        {
            var name = input.Name.Trim();
            CheckNameFree(input.EntityType, name, null);
            var row = AddTag(input.EntityType, name);
            input.MapExtraPropertiesTo(row);
            return Task.FromResult(ToDto(row));
        }
    }

    public Task<TagDto> UpdateAsync(Guid id, TagUpdateDto input)
    {
        StandInQuery.Required(input.Name, "Name");

        lock (_lock)
        {
            var row = _tags.FirstOrDefault(t => t.Id == id)
                      ?? throw new UserFriendlyException("There is no tag with this id.");
            var name = input.Name.Trim();
            CheckNameFree(row.EntityType, name, id);
            row.Name = name;
            input.MapExtraPropertiesTo(row);
            return Task.FromResult(ToDto(row));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_lock)
        {
            _tags.RemoveAll(t => t.Id == id);
            _entityTags.RemoveAll(e => e.TagId == id);
        }

        return Task.CompletedTask;
    }

    public Task<List<TagDto>> GetAllRelatedTagsAsync(string entityType, string entityId)
    {
        lock (_lock)
        {
            return Task.FromResult(_entityTags
                .Where(e => IsEntity(e, entityType, entityId))
                .Select(e => _tags.First(t => t.Id == e.TagId))
                .Select(ToDto)
                .ToList());
        }
    }

    public Task SetEntityTagsAsync(EntityTagSetDto input)
    {
        StandInQuery.Required(input.EntityType, "EntityType");
        StandInQuery.Required(input.EntityId, "EntityId");
        CheckEntityType(input.EntityType);

        var names = (input.Tags ?? new List<string>())
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        lock (_lock)
        {
            _entityTags.RemoveAll(e => IsEntity(e, input.EntityType, input.EntityId));
            foreach (var name in names)
            {
                var tag = FindTag(input.EntityType, name) ?? AddTag(input.EntityType, name);
                _entityTags.Add(new EntityTagRow { TagId = tag.Id, EntityType = input.EntityType, EntityId = input.EntityId });
            }
        }

        return Task.CompletedTask;
    }

    private static void CheckEntityType(string entityType)
    {
        if (Definitions.All(d => d.EntityType != entityType))
        {
            throw new UserFriendlyException($"The entity type '{entityType}' does not take tags.");
        }
    }

    private void CheckNameFree(string entityType, string name, Guid? exceptId)
    {
        var existing = FindTag(entityType, name);
        if (existing != null && existing.Id != exceptId)
        {
            throw new UserFriendlyException($"The tag '{name}' already exists for {entityType}.");
        }
    }

    private TagRow FindTag(string entityType, string name)
    {
        return _tags.FirstOrDefault(t => t.EntityType == entityType && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private TagRow AddTag(string entityType, string name)
    {
        var row = new TagRow { Id = Guid.NewGuid(), EntityType = entityType, Name = name, CreationTime = DateTime.Now };
        _tags.Add(row);
        return row;
    }

    private static bool IsEntity(EntityTagRow row, string entityType, string entityId)
    {
        return row.EntityType == entityType && string.Equals(row.EntityId, entityId, StringComparison.OrdinalIgnoreCase);
    }

    private static TagDto ToDto(TagRow row)
    {
        var dto = new TagDto { Id = row.Id, EntityType = row.EntityType, Name = row.Name };
        row.MapExtraPropertiesTo(dto);
        return dto;
    }
}
