// Stand-in for the CMS's tag admin contracts: tag management (list, definitions, create, update,
// delete) and setting the tags of an entity.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Tags;

namespace Volo.CmsKit.Admin.Tags;

public class TagGetListInput : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class TagCreateDto : ExtensibleObject
{
    public string EntityType { get; set; }

    public string Name { get; set; }
}

public class TagUpdateDto : ExtensibleObject
{
    public string Name { get; set; }
}

/// <summary>An entity type that takes tags, with its display name.</summary>
public class TagDefinitionDto
{
    public string EntityType { get; set; }

    public string DisplayName { get; set; }
}

public class EntityTagSetDto
{
    public string EntityType { get; set; }

    public string EntityId { get; set; }

    public List<string> Tags { get; set; } = new();
}

public interface ITagAdminAppService : IApplicationService
{
    Task<PagedResultDto<TagDto>> GetListAsync(TagGetListInput input);

    Task<List<TagDefinitionDto>> GetTagDefinitionsAsync();

    Task<TagDto> CreateAsync(TagCreateDto input);

    Task<TagDto> UpdateAsync(Guid id, TagUpdateDto input);

    Task DeleteAsync(Guid id);
}

public interface IEntityTagAdminAppService : IApplicationService
{
    /// <summary>Replaces the entity's tags by the given names, creating missing tags for its entity type.</summary>
    Task SetEntityTagsAsync(EntityTagSetDto input);
}
