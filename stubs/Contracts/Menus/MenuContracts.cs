// Stand-in for the CMS's menu item contracts: the admin menu item service, its inputs and the
// permission lookup (Volo.CmsKit.Admin.Menus), and the menu item DTO (Volo.CmsKit.Menus).
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectExtending;
using Volo.CmsKit.Menus;

namespace Volo.CmsKit.Menus
{
    /// <summary>
    /// Carries only ParentId, DisplayName and Icon, while the CMS Kit MenuItemDto also has Url,
    /// IsActive, Order and further menu item properties.
    /// </summary>
    public class MenuItemDto : EntityDto<Guid>
    {
        public Guid? ParentId { get; set; }

        public string DisplayName { get; set; }

        public string Icon { get; set; }
    }
}

namespace Volo.CmsKit.Admin.Menus
{
    public interface IMenuItemAdminAppService : IApplicationService
    {
        Task<ListResultDto<MenuItemDto>> GetListAsync();

        Task<MenuItemWithDetailsDto> GetAsync(Guid id);

        Task<MenuItemDto> CreateAsync(MenuItemCreateInput input);

        Task<MenuItemDto> UpdateAsync(Guid id, MenuItemUpdateInput input);

        Task DeleteAsync(Guid id);

        Task<ListResultDto<PermissionLookupDto>> GetPermissionLookupAsync(PermissionLookupInputDto input);
    }

    public class MenuItemWithDetailsDto : ExtensibleEntityDto<Guid>, IHasConcurrencyStamp
    {
        public string DisplayName { get; set; }

        public bool IsActive { get; set; }

        public string Url { get; set; }

        public string Icon { get; set; }

        public string Target { get; set; }

        public string ElementId { get; set; }

        public string CssClass { get; set; }

        public Guid? PageId { get; set; }

        public string PageTitle { get; set; }

        public string RequiredPermissionName { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class MenuItemCreateInput : ExtensibleObject
    {
        public Guid? ParentId { get; set; }

        public string DisplayName { get; set; }

        public bool IsActive { get; set; }

        public string Url { get; set; }

        public string Icon { get; set; }

        public int Order { get; set; }

        public string Target { get; set; }

        public string ElementId { get; set; }

        public string CssClass { get; set; }

        public Guid? PageId { get; set; }

        public string RequiredPermissionName { get; set; }
    }

    public class MenuItemUpdateInput : ExtensibleObject, IHasConcurrencyStamp
    {
        public string DisplayName { get; set; }

        public bool IsActive { get; set; }

        public string Url { get; set; }

        public string Icon { get; set; }

        public string Target { get; set; }

        public string ElementId { get; set; }

        public string CssClass { get; set; }

        public Guid? PageId { get; set; }

        public string RequiredPermissionName { get; set; }

        public string ConcurrencyStamp { get; set; }
    }

    public class PermissionLookupInputDto
    {
        public string Filter { get; set; }
    }

    public class PermissionLookupDto
    {
        public string Name { get; set; }
    }
}
