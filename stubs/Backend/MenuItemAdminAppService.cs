// Stand-in for the CMS's menu item admin back-end: an in-memory store of menu items shared by all
// users. Items sit at the root or under a parent; deleting an item deletes its children too. An
// item may point at a page of the page service, whose slug then gives its URL and whose title the
// item's details show. The permission lookup offers the stand-in sign-in's permission names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Admin.Menus;
using Volo.CmsKit.Admin.Pages;
using Volo.CmsKit.Menus;

namespace Stubs.Backend;

/// <summary>
/// Unlike the CmsKit menu item admin service, which carries Authorize attributes for the menu
/// permissions, no method of this stub checks a permission, so any caller that reaches it can read,
/// add, change and delete menu items.
/// </summary>
public class MenuItemAdminAppService : IMenuItemAdminAppService
{
    private readonly IPageAdminAppService _pageAdminAppService;
    private readonly List<StoredMenuItem> _items = new();

    public MenuItemAdminAppService(IPageAdminAppService pageAdminAppService)
    {
        _pageAdminAppService = pageAdminAppService;
    }

    public Task<ListResultDto<MenuItemDto>> GetListAsync()
    {
        lock (_items)
        {
            return Task.FromResult(new ListResultDto<MenuItemDto>(_items.OrderBy(i => i.Order).Select(ToDto).ToList()));
        }
    }

    public async Task<MenuItemWithDetailsDto> GetAsync(Guid id)
    {
        MenuItemWithDetailsDto details;
        lock (_items)
        {
            var item = Find(id);
            details = new MenuItemWithDetailsDto
            {
                Id = item.Id,
                DisplayName = item.DisplayName,
                IsActive = item.IsActive,
                Url = item.Url,
                Icon = item.Icon,
                Target = item.Target,
                ElementId = item.ElementId,
                CssClass = item.CssClass,
                PageId = item.PageId,
                RequiredPermissionName = item.RequiredPermissionName,
                ConcurrencyStamp = item.ConcurrencyStamp
            };
            item.MapExtraPropertiesTo(details);
        }

        if (details.PageId.HasValue)
        {
            try
            {
                details.PageTitle = (await _pageAdminAppService.GetAsync(details.PageId.Value)).Title;
            }
            catch (UserFriendlyException)
            {
                // The page was deleted after the item was linked to it: the item keeps its URL.
            }
        }

        return details;
    }

    public async Task<MenuItemDto> CreateAsync(MenuItemCreateInput input)
    {
        StandInQuery.Required(input.DisplayName, "DisplayName");
        var url = await GetUrlAsync(input.PageId, input.Url);
        lock (_items)
        {
            if (input.ParentId.HasValue)
            {
                Find(input.ParentId.Value);
            }

            var siblings = _items.Where(i => i.ParentId == input.ParentId).ToList();
            var item = new StoredMenuItem
            {
                Id = Guid.NewGuid(),
                ParentId = input.ParentId,
                DisplayName = input.DisplayName,
                IsActive = input.IsActive,
                Url = url,
                Icon = input.Icon,
                Order = input.Order > 0 ? input.Order : siblings.Select(i => i.Order).DefaultIfEmpty(0).Max() + 1,
                Target = input.Target,
                ElementId = input.ElementId,
                CssClass = input.CssClass,
                PageId = input.PageId,
                RequiredPermissionName = input.RequiredPermissionName,
                ConcurrencyStamp = Guid.NewGuid().ToString("N")
            };
            input.MapExtraPropertiesTo(item);
            _items.Add(item);
            return ToDto(item);
        }
    }

    public async Task<MenuItemDto> UpdateAsync(Guid id, MenuItemUpdateInput input)
    {
        StandInQuery.Required(input.DisplayName, "DisplayName");
        var url = await GetUrlAsync(input.PageId, input.Url);
        lock (_items)
        {
            var item = Find(id);
            if (!string.IsNullOrEmpty(input.ConcurrencyStamp) && input.ConcurrencyStamp != item.ConcurrencyStamp)
            {
                throw new UserFriendlyException("The menu item has been changed by someone else since it was loaded. Reload it and try again.");
            }

            item.DisplayName = input.DisplayName;
            item.IsActive = input.IsActive;
            item.Url = url;
            item.Icon = input.Icon;
            item.Target = input.Target;
            item.ElementId = input.ElementId;
            item.CssClass = input.CssClass;
            item.PageId = input.PageId;
            item.RequiredPermissionName = input.RequiredPermissionName;
            input.MapExtraPropertiesTo(item);
            item.ConcurrencyStamp = Guid.NewGuid().ToString("N");
            return ToDto(item);
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_items)
        {
            var subtree = new HashSet<Guid>();
            CollectSubtree(Find(id).Id, subtree);
            _items.RemoveAll(i => subtree.Contains(i.Id));
        }

        return Task.CompletedTask;
    }

    public Task<ListResultDto<PermissionLookupDto>> GetPermissionLookupAsync(PermissionLookupInputDto input)
    {
        var filter = input?.Filter;
        var names = StandInPermissions.All
            .Where(name => string.IsNullOrWhiteSpace(filter) || name.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(name => new PermissionLookupDto { Name = name })
            .ToList();
        return Task.FromResult(new ListResultDto<PermissionLookupDto>(names));
    }

    /// <summary>An item linked to a page takes the page's URL; any other item needs its own URL.</summary>
    private async Task<string> GetUrlAsync(Guid? pageId, string url)
    {
        if (pageId.HasValue)
        {
            return "/" + (await _pageAdminAppService.GetAsync(pageId.Value)).Slug;
        }

        StandInQuery.Required(url, "Url");
        return url;
    }

    /// <summary>Adds the item and all its descendants.</summary>
    private void CollectSubtree(Guid id, HashSet<Guid> ids)
    {
        ids.Add(id);
        foreach (var child in _items.Where(i => i.ParentId == id))
        {
            CollectSubtree(child.Id, ids);
        }
    }

    private StoredMenuItem Find(Guid id)
    {
        return _items.FirstOrDefault(i => i.Id == id)
               ?? throw new UserFriendlyException($"There is no menu item with id {id}.");
    }

    private static MenuItemDto ToDto(StoredMenuItem item)
    {
        return new MenuItemDto
        {
            Id = item.Id,
            ParentId = item.ParentId,
            DisplayName = item.DisplayName,
            Icon = item.Icon
        };
    }

    private class StoredMenuItem : MenuItemCreateInput
    {
        public Guid Id { get; set; }

        public string ConcurrencyStamp { get; set; }
    }
}
