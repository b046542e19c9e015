// Stand-in for the CMS's tag contracts: the tag DTO and the public tag service (tags of an entity).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.Tags;

public class TagDto : ExtensibleEntityDto<Guid>
{
    public string EntityType { get; set; }

    public string Name { get; set; }
}

public interface ITagAppService : IApplicationService
{
    /// <summary>The tags set on one entity (entity type + id), in the order they were set.</summary>
    Task<List<TagDto>> GetAllRelatedTagsAsync(string entityType, string entityId);
}
