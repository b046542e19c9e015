// Stand-in for the application framework's data transfer objects: list and page results,
// paged-and-sorted requests and entity DTO bases, with the members the module's pages use.
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectExtending;

namespace Volo.Abp.Application.Dtos;

public class ListResultDto<T>
{
    /// <summary>
    /// A null assigned to Items stays null here; ABP's getter replaces null with an empty list.
    /// </summary>
    public IReadOnlyList<T> Items { get; set; } = new List<T>();

    public ListResultDto()
    {
    }

    public ListResultDto(IReadOnlyList<T> items)
    {
        Items = items;
    }
}

public class PagedResultDto<T> : ListResultDto<T>
{
    public long TotalCount { get; set; }

    public PagedResultDto()
    {
    }

    public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items)
    {
        TotalCount = totalCount;
    }
}

public class LimitedResultRequestDto
{
    public static int DefaultMaxResultCount { get; set; } = 10;

    public static int MaxMaxResultCount { get; set; } = 1000;

    /// <summary>
    /// No range check here; ABP validates this value to lie between 1 and MaxMaxResultCount.
    /// </summary>
    public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;
}

public class PagedResultRequestDto : LimitedResultRequestDto
{
    public virtual int SkipCount { get; set; }
}

public class PagedAndSortedResultRequestDto : PagedResultRequestDto
{
    public virtual string Sorting { get; set; }
}

public class EntityDto<TKey>
{
    public TKey Id { get; set; }
}

public class ExtensibleObjectDto : ExtensibleObject
{
}

public class ExtensibleEntityDto<TKey> : ExtensibleObject
{
    public TKey Id { get; set; }
}

public class ExtensibleCreationAuditedEntityDto<TKey> : ExtensibleEntityDto<TKey>
{
    public DateTime CreationTime { get; set; }

    public Guid? CreatorId { get; set; }
}

public class ExtensibleAuditedEntityDto<TKey> : ExtensibleCreationAuditedEntityDto<TKey>
{
    public DateTime? LastModificationTime { get; set; }

    public Guid? LastModifierId { get; set; }
}

public class ExtensibleFullAuditedEntityDto<TKey> : ExtensibleAuditedEntityDto<TKey>
{
}

public class AuditedEntityDto<TKey> : EntityDto<TKey>
{
    public DateTime CreationTime { get; set; }

    public DateTime? LastModificationTime { get; set; }
}
