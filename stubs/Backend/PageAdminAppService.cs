// Stand-in for the CMS's page admin back-end: an in-memory store of pages shared by all users.
// Lists are filtered by title or slug, sorted by the sorting string and paged; a blank title or
// slug, a slug already taken and a stale concurrency stamp are refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Admin.Pages;

namespace Stubs.Backend;

/// <summary>
/// Every method runs for any caller here, while the CmsKit page admin service requires the module's
/// page permissions; pages also live only in this process's memory rather than in a database.
/// </summary>
public class PageAdminAppService : IPageAdminAppService
{
    private readonly List<PageDto> _pages = new();

    public Task<PagedResultDto<PageDto>> GetListAsync(GetPagesInputDto input)
    {
        input ??= new GetPagesInputDto();
        lock (_pages)
        {
            var filtered = _pages.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(input.Filter))
            {
                var filter = input.Filter.Trim();
                filtered = filtered.Where(p => p.Title.Contains(filter, StringComparison.OrdinalIgnoreCase)
                                               || p.Slug.Contains(filter, StringComparison.OrdinalIgnoreCase));
            }

            var matches = filtered.ToList();
            var items = matches.SortBy(input.Sorting, nameof(PageDto.Title))
                .PageBy(input.SkipCount, input.MaxResultCount)
                .Select(Copy)
                .ToList();
            return Task.FromResult(new PagedResultDto<PageDto>(matches.Count, items));
        }
    }

    public Task<PageDto> GetAsync(Guid id)
    {
        lock (_pages)
        {
            return Task.FromResult(Copy(Find(id)));
        }
    }

    public Task<PageDto> CreateAsync(CreatePageInputDto input)
    {
        StandInQuery.Required(input.Title, "Title");
        StandInQuery.Required(input.Slug, "Slug");
        lock (_pages)
        {
            CheckSlugIsFree(input.Slug, null);
            // CreatorId and LastModifierId are never filled in here, whereas ABP's auditing sets
            // them from the current user when it saves an audited entity.
            var page = new PageDto
            {
                Id = Guid.NewGuid(),
                Title = input.Title,
                Slug = input.Slug,
                Content = input.Content,
                Script = input.Script,
                Style = input.Style,
                CreationTime = DateTime.Now,
                ConcurrencyStamp = Guid.NewGuid().ToString("N")
            };
            input.MapExtraPropertiesTo(page);
            _pages.Add(page);
            return Task.FromResult(Copy(page));
        }
    }

    public Task<PageDto> UpdateAsync(Guid id, UpdatePageInputDto input)
    {
        StandInQuery.Required(input.Title, "Title");
        StandInQuery.Required(input.Slug, "Slug");
        lock (_pages)
        {
            var page = Find(id);
            if (!string.IsNullOrEmpty(input.ConcurrencyStamp) && input.ConcurrencyStamp != page.ConcurrencyStamp)
            {
                throw new UserFriendlyException("The page has been changed by someone else since it was loaded. Reload it and try again.");
            }

            CheckSlugIsFree(input.Slug, id);
            page.Title = input.Title;
            page.Slug = input.Slug;
            page.Content = input.Content;
            page.Script = input.Script;
            page.Style = input.Style;
            input.MapExtraPropertiesTo(page);
            page.LastModificationTime = DateTime.Now;
            page.ConcurrencyStamp = Guid.NewGuid().ToString("N");
            return Task.FromResult(Copy(page));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_pages)
        {
            _pages.Remove(Find(id));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// An unknown id gives a UserFriendlyException here, whereas ABP's repository GetAsync, which
    /// the CmsKit service uses for lookups by id, throws EntityNotFoundException.
    /// </summary>
    private PageDto Find(Guid id)
    {
        return _pages.FirstOrDefault(p => p.Id == id)
               ?? throw new UserFriendlyException($"There is no page with id {id}.");
    }

    private void CheckSlugIsFree(string slug, Guid? exceptId)
    {
        if (_pages.Any(p => p.Id != exceptId && string.Equals(p.Slug, slug, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"The slug \"{slug}\" is already used by another page.");
        }
    }

    private static PageDto Copy(PageDto page)
    {
        var copy = new PageDto
        {
            Id = page.Id,
            Title = page.Title,
            Slug = page.Slug,
            Content = page.Content,
            Script = page.Script,
            Style = page.Style,
            CreationTime = page.CreationTime,
            CreatorId = page.CreatorId,
            LastModificationTime = page.LastModificationTime,
            LastModifierId = page.LastModifierId,
            ConcurrencyStamp = page.ConcurrencyStamp
        };
        page.MapExtraPropertiesTo(copy);
        return copy;
    }
}
