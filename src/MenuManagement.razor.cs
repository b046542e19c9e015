/*
 * Runs an admin page that shows CMS menu items as a tree and lets users create, edit and delete
 * them through three dialogs. On start it resolves the page feature flag and the menu permissions,
 * then loads every menu item as a flat list and links the items into parent/child nodes held in
 * MenuTrees. The hand-built render tree draws that tree with a per-node actions menu, and it draws
 * each dialog only when the matching permission flag is set. Rendering captures the dialog
 * references that the Open and Close methods later use. Each save or delete calls the app service
 * first and, only if the call succeeds, patches the in-memory tree instead of reloading it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Features;
using Volo.Abp.GlobalFeatures;
using Volo.Abp.ObjectExtending;
using Volo.Abp.ObjectMapping;
using Volo.Abp.MudBlazorUI;
using Volo.Abp.MudBlazorUI.Components.ObjectExtending;
using Volo.CmsKit.Admin.Menus;
using Volo.CmsKit.Admin.Pages;
using Volo.CmsKit.GlobalFeatures;
using Volo.CmsKit.Localization;
using Volo.CmsKit.Menus;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// Access needs the "CmsKit.Menus" policy. The page answers on two routes, with and without a
/// leading culture segment.
/// </summary>
[Authorize("CmsKit.Menus")]
[Route("/{culture}/Cms/Menus/Items")]
[Route("/Cms/Menus/Items")]
public class MenuManagement : CmsKitProMudBlazorComponentBase
{
    /// <summary>
    /// Fallback icon drawn for any node whose stored icon is blank.
    /// </summary>
    private const string DefaultMenuItemIcon = Icons.Material.Filled.Folder;
    private const string MenuItemActionsIcon = Icons.Material.Filled.MoreVert;

    /// <summary>
    /// Filled from the {culture} route segment when the culture route matches, and left null on the
    /// plain route.
    /// </summary>
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    protected IMenuItemAdminAppService MenuItemAdminAppService { get; set; } = default!;

    [Inject]
    protected IPageAdminAppService PageAdminAppService { get; set; } = default!;

    [Inject]
    protected IFeatureChecker FeatureChecker { get; set; } = default!;

    [Inject]
    protected IStringLocalizer<CmsKitResource> CmsKitLocalizer { get; set; } = default!;

    /// <summary>
    /// After GetMenuTreesAsync this holds only root nodes, and deeper items hang off each node's
    /// Children. Create and delete change it in place, so a node object stays the same across
    /// renders until the next full load.
    /// </summary>
    protected ObservableCollection<MenuItemTreeViewModel> MenuTrees { get; set; } = new ObservableCollection<MenuItemTreeViewModel>();
    /// <summary>
    /// The flat list exactly as the service returned it, kept after the tree is built from it.
    /// </summary>
    protected ListResultDto<MenuItemDto> MenuItems { get; set; } = new ListResultDto<MenuItemDto>();
    /// <summary>
    /// Created in OnInitializedAsync and passed as "LH" to both extension-property editors, so it
    /// is null only before initialization.
    /// </summary>
    protected AbpMudBlazorMessageLocalizerHelper<CmsKitResource>? _localizerHelper;
    /// <summary>
    /// Set to true only when the global PagesFeature and the "CmsKit.PageEnable" feature are both
    /// on. It decides whether pages are fetched and whether the forms show the Url/Page tabs or a
    /// single Url field.
    /// </summary>
    protected bool IsPageFeatureEnabled { get; set; } = false;

    /// <summary>
    /// The three flags start false and are set once at initialization. Each flag gates its dialog's
    /// rendering as well as its buttons and menu entries, so a dialog whose flag is false never
    /// gets a captured reference.
    /// </summary>
    protected bool HasCreatePermission { get; set; } = false;
    protected bool HasUpdatePermission { get; set; } = false;
    protected bool HasDeletePermission { get; set; } = false;

    /// <summary>
    /// Replaced with a fresh instance each time the create dialog opens, so input from an earlier
    /// attempt is not carried over.
    /// </summary>
    protected MenuItemCreateViewModel NewMenuItem { get; set; } = new MenuItemCreateViewModel();
    /// <summary>
    /// Set when the edit dialog opens and sent to UpdateAsync. It stays Guid.Empty until the first
    /// edit.
    /// </summary>
    protected Guid EditingMenuItemId { get; set; } = Guid.Empty;
    protected MenuItemUpdateViewModel EditingMenuItem { get; set; } = new MenuItemUpdateViewModel();
    /// <summary>
    /// Choices for the Page select. It stays empty while the page feature is off, because
    /// GetPagesAsync then leaves it unchanged.
    /// </summary>
    protected IReadOnlyList<PageDto> Pages { get; set; } = Array.Empty<PageDto>();
    /// <summary>
    /// Names offered by the permission autocomplete, reloaded every time a create or edit dialog
    /// opens.
    /// </summary>
    protected IReadOnlyList<PermissionLookupDto> Permissions { get; set; } = Array.Empty<PermissionLookupDto>();

    /// <summary>
    /// The dialog fields are assigned by reference captures during rendering. They stay null before
    /// the first render, and for any dialog whose permission flag is false.
    /// </summary>
    private MudDialog? CreateDialog;
    private MudDialog? EditDialog;
    private MudDialog? DeleteDialog;
    private MudForm? CreateForm;
    private MudForm? EditForm;
    /// <summary>
    /// The node picked for deletion. It is set when the delete dialog opens and cleared when it
    /// closes, and the dialog shows the confirmation text only while it is set.
    /// </summary>
    private MenuItemTreeViewModel? DeletingMenuItem;
    /// <summary>
    /// One tab index shared by the create and edit forms. Each dialog open resets it to 0, the Url
    /// tab.
    /// </summary>
    private int ActivePanelIndex = 0;

    /// <summary>
    /// One node of the displayed tree. Each mutator handles the item at this node or searches the
    /// subtree depth-first, and returns true at the first node that takes it because Any
    /// short-circuits. Callers therefore loop over the roots and stop at the first true.
    /// </summary>
    public class MenuItemTreeViewModel
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Computed from Children, so the expand arrow follows later adds and removes without any
        /// extra bookkeeping.
        /// </summary>
        public bool HasChildren => Children.Any();
        public string Icon { get; set; } = string.Empty;
        /// <summary>
        /// Starts true, so every node, including ones rebuilt by a reload, is drawn expanded until
        /// the user collapses it.
        /// </summary>
        public bool IsExpanded { get; set; } = true;
        public List<MenuItemTreeViewModel> Children { get; set; }

        /// <summary>
        /// An icon that is null or only whitespace is stored as an empty string, and the renderer
        /// swaps in the default folder icon.
        /// </summary>
        public MenuItemTreeViewModel(Guid id, string name, Guid? parentId, string icon)
        {
            Id = id;
            DisplayName = name;
            ParentId = parentId;
            Children = new List<MenuItemTreeViewModel>();
            Icon = icon.IsNullOrWhiteSpace() ? string.Empty : icon;
        }

        /// <summary>
        /// Matches by Id and copies only DisplayName and Icon, while ParentId and Children stay as
        /// they were. Example: roots A and B, with C under B. A.Update(C) finds no match and
        /// returns false; B.Update(C) misses on B itself, then C matches and returns true.
        /// </summary>
        public bool Update(MenuItemTreeViewModel menuItem)
        {
            if (Id == menuItem.Id)
            {
                DisplayName = menuItem.DisplayName;
                Icon = menuItem.Icon;
                return true;
            }

            return Children.Any(item => item.Update(menuItem));
        }

        /// <summary>
        /// Attaches the child to the first node in depth-first order whose Id equals
        /// child.ParentId. It returns false when that parent is not in this subtree; if no root
        /// accepts the child, it does not appear until the next full load.
        /// </summary>
        public bool AddChild(MenuItemTreeViewModel child)
        {
            if (Id == child.ParentId)
            {
                Children.Add(child);
                return true;
            }

            return Children.Any(item => item.AddChild(child));
        }

        /// <summary>
        /// Looks only among descendants, never at this node itself, so callers handle roots
        /// separately. Contains and Remove use reference equality, because the class does not
        /// override Equals. Removing a node drops its whole subtree from view.
        /// </summary>
        public bool RemoveMenuItem(MenuItemTreeViewModel menuItem)
        {
            if (Children.Contains(menuItem))
            {
                Children.Remove(menuItem);
                return true;
            }

            return Children.Any(item => item.RemoveMenuItem(menuItem));
        }
    }

    /// <summary>
    /// Input model for the create dialog. A null ParentId makes a root item. Being an
    /// ExtensibleObject lets the extension-property editor store extra fields on it.
    /// </summary>
    public class MenuItemCreateViewModel : ExtensibleObject
    {
        public Guid? ParentId { get; set; }
        [Required]
        public string DisplayName { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        [Required]
        public string Url { get; set; } = string.Empty;
        public Guid? PageId { get; set; }
        public string? Icon { get; set; }
        public int Order { get; set; } = 0;
        public string? Target { get; set; }
        public string? ElementId { get; set; }
        public string? CssClass { get; set; }
        public string? RequiredPermissionName { get; set; }
    }

    /// <summary>
    /// Input model for the edit dialog. ConcurrencyStamp comes from the loaded item and goes back
    /// with the update input.
    /// </summary>
    public class MenuItemUpdateViewModel : ExtensibleObject, IHasConcurrencyStamp
    {
        [Required]
        public string DisplayName { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        [Required]
        public string Url { get; set; } = string.Empty;
        public string? Icon { get; set; }
        public string? Target { get; set; }
        public string? ElementId { get; set; }
        public string? CssClass { get; set; }
        public string ConcurrencyStamp { get; set; } = string.Empty;
        public Guid? PageId { get; set; }
        public string PageTitle { get; set; } = default!;
        public string? RequiredPermissionName { get; set; }
    }

    /// <summary>
    /// Order matters here. The localizer helper must exist before the forms render, and the flags
    /// are resolved before the tree loads. Blazor renders once at the first await, while every flag
    /// is still false, and renders again when this method completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _localizerHelper = new AbpMudBlazorMessageLocalizerHelper<CmsKitResource>(CmsKitLocalizer);

        await CheckIsPageFeatureEnabledAsync();
        await SetPermissionsAsync();
        await GetMenuTreesAsync();
    }
        
    /// <summary>
    /// Builds the tree from the flat list. Example: A (root), B (parent A) and C (parent B) give a
    /// lookup of null→[A], A→[B] and B→[C]. That yields A.Children=[B], B.Children=[C] and
    /// C.Children=[]. Removing every node with a ParentId then leaves [A]. Children keep the order
    /// the service returned them in.
    /// </summary>
    protected virtual async Task GetMenuTreesAsync()
    {
        MenuItems = await MenuItemAdminAppService.GetListAsync();
        MenuTrees = new ObservableCollection<MenuItemTreeViewModel>(MenuItems.Items.Select(x =>
            new MenuItemTreeViewModel(x.Id, x.DisplayName, x.ParentId, x.Icon)).ToList());

        // A lookup returns an empty sequence for a missing key, so leaves get an empty list rather
        // than null.
        var lookup = MenuTrees.ToLookup(item => item.ParentId);
        foreach (var menuItem in MenuTrees)
        {
            menuItem.Children = lookup[menuItem.Id].ToList();
        }

        // Keeps only roots in the top-level collection. A node whose ParentId names an item that
        // is not in the list is dropped here and is shown nowhere.
        MenuTrees.RemoveAll(x => x.ParentId.HasValue);
    }

    /// <summary>
    /// The global switch is tested first, and &amp;&amp; short-circuits, so the tenant feature
    /// check runs only when the global feature is enabled.
    /// </summary>
    protected virtual async Task CheckIsPageFeatureEnabledAsync()
    {
        IsPageFeatureEnabled = GlobalFeatureManager.Instance.IsEnabled<PagesFeature>()
                               && await FeatureChecker.IsEnabledAsync("CmsKit.PageEnable");
    }

    /// <summary>
    /// Fetches at most LimitedResultRequestDto.MaxMaxResultCount pages in one call, so pages beyond
    /// that count are not offered in the select.
    /// </summary>
    protected virtual async Task GetPagesAsync()
    {
        if (IsPageFeatureEnabled)
        {
            Pages = (await PageAdminAppService
                .GetListAsync(new GetPagesInputDto {MaxResultCount = LimitedResultRequestDto.MaxMaxResultCount}))
                .Items;
        }
    }

    protected virtual async Task GetPermissionLookupAsync()
    {
        Permissions = (await MenuItemAdminAppService.GetPermissionLookupAsync(new PermissionLookupInputDto())).Items;
    }

    /// <summary>
    /// Serves the autocomplete from the already loaded Permissions, and the cancellation token is
    /// not used. No loaded permissions gives no suggestions, and a blank query returns every name.
    /// Otherwise the match is a case-insensitive substring test, so "menu" matches "CmsKit.Menus".
    /// </summary>
    protected virtual Task<IEnumerable<string>> SearchPermissionsAsync(string value, CancellationToken cancellationToken)
    {
        if (Permissions == null || !Permissions.Any())
        {
            return Task.FromResult(Enumerable.Empty<string>());
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            return Task.FromResult(Permissions.Select(p => p.Name));
        }

        return Task.FromResult(Permissions
            .Where(p => p.Name.Contains(value, StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Name));
    }

    /// <summary>
    /// The three checks run one after another. Each result drives both a dialog's rendering and the
    /// matching buttons and menu entries.
    /// </summary>
    protected virtual async ValueTask SetPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Menus.Create");
        HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Menus.Update");
        HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Menus.Delete");
    }

    /// <summary>
    /// Pages and the permission lookup load first, then CheckAsync throws when create is not
    /// granted. Any failure goes to HandleErrorAsync and the dialog stays hidden. A null parentId
    /// creates a root, and a node's Id creates a child under it.
    /// </summary>
    protected virtual async Task OpenCreateDialogAsync(Guid? parentId = null)
    {
        try
        {
            ActivePanelIndex = 0;
            await GetPagesAsync();
            await GetPermissionLookupAsync();
            await AuthorizationService.CheckAsync("CmsKit.Menus.Create");
            NewMenuItem = new MenuItemCreateViewModel {ParentId = parentId};

            if (CreateDialog != null)
            {
                // Showing through InvokeAsync keeps the call on the renderer's synchronization
                // context.
                await InvokeAsync(() => CreateDialog.ShowAsync());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task CloseCreateDialogAsync()
    {
        if (CreateDialog != null)
        {
            await InvokeAsync(() => CreateDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Maps the form model to the service input and sends it. The tree is then patched from the
    /// server's result, not from the form. A root is appended to MenuTrees, while a child goes
    /// under the first root whose subtree contains its parent. On failure the error is handled and
    /// the dialog stays open with its input.
    /// </summary>
    protected virtual async Task CreateMenuItemAsync()
    {
        try
        {
            var createInput = ObjectMapper.Map<MenuItemCreateViewModel, MenuItemCreateInput>(NewMenuItem);
            var result = await MenuItemAdminAppService.CreateAsync(createInput);

            var menuItem = new MenuItemTreeViewModel(result.Id, result.DisplayName, result.ParentId, result.Icon);

            if (menuItem.ParentId == null)
            {
                MenuTrees.Add(menuItem);
            }
            else
            {
                foreach (var rootMenuItem in MenuTrees)
                {
                    if (rootMenuItem.AddChild(menuItem))
                    {
                        break;
                    }
                }
            }

            // Re-renders before closing, so the new node is visible once the dialog goes away.
            await InvokeAsync(StateHasChanged);
            await CloseCreateDialogAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Follows the same order as the create opener, with the permission check before any state
    /// changes. The stored id and the form model then come from a fresh GetAsync. If that call
    /// fails, the error is handled and the dialog is not shown, though EditingMenuItemId has
    /// already been set.
    /// </summary>
    protected virtual async Task OpenUpdateDialogAsync(Guid id)
    {
        try
        {
            ActivePanelIndex = 0;
            await GetPagesAsync();
            await GetPermissionLookupAsync();
            await AuthorizationService.CheckAsync("CmsKit.Menus.Update");
            EditingMenuItemId = id;
            var menuItemDto = await MenuItemAdminAppService.GetAsync(id);
            EditingMenuItem = ObjectMapper.Map<MenuItemWithDetailsDto, MenuItemUpdateViewModel>(menuItemDto);

            if (EditDialog != null)
            {
                await InvokeAsync(() => EditDialog.ShowAsync());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task CloseEditDialogAsync()
    {
        if (EditDialog != null)
        {
            await InvokeAsync(() => EditDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Sends the edited model under EditingMenuItemId. Only the display name and icon of the
    /// matching node are refreshed in the tree, using Update's depth-first search over the roots.
    /// </summary>
    protected virtual async Task UpdateMenuItemAsync()
    {
        try
        {
            var updateInput = ObjectMapper.Map<MenuItemUpdateViewModel, MenuItemUpdateInput>(EditingMenuItem);

            var result = await MenuItemAdminAppService.UpdateAsync(EditingMenuItemId, updateInput);
            var menuItem = new MenuItemTreeViewModel(result.Id, result.DisplayName, result.ParentId, result.Icon);

            foreach (var rootMenuItem in MenuTrees)
            {
                if (rootMenuItem.Update(menuItem))
                {
                    break;
                }
            }

            await InvokeAsync(StateHasChanged);
            await CloseEditDialogAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Runs no permission check of its own, because the Delete menu entry is rendered only when
    /// HasDeletePermission is set.
    /// </summary>
    protected virtual async Task OpenDeleteDialogAsync(MenuItemTreeViewModel menuItem)
    {
        DeletingMenuItem = menuItem;
        if (DeleteDialog != null)
        {
            await InvokeAsync(() => DeleteDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Returns silently when no node is pending. The service delete runs first, and the local
    /// removal happens only if it succeeds.
    /// </summary>
    protected virtual async Task ConfirmDeleteMenuItemAsync()
    {
        if (DeletingMenuItem == null)
        {
            return;
        }

        try
        {
            await MenuItemAdminAppService.DeleteAsync(DeletingMenuItem.Id);

            // Roots live directly in MenuTrees, which RemoveMenuItem never inspects, so they are
            // removed here by reference. Deeper nodes are searched for under each root.
            if (MenuTrees.Contains(DeletingMenuItem))
            {
                MenuTrees.Remove(DeletingMenuItem);
            }
            else
            {
                foreach (var rootMenuItem in MenuTrees)
                {
                    if (rootMenuItem.RemoveMenuItem(DeletingMenuItem))
                    {
                        break;
                    }
                }
            }

            // Closing clears DeletingMenuItem before the re-render, so the dialog body renders
            // empty.
            await CloseDeleteDialogAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual async Task CloseDeleteDialogAsync()
    {
        DeletingMenuItem = null;
        if (DeleteDialog != null)
        {
            await InvokeAsync(() => DeleteDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Render frames are written by hand. Each sequence number is a fixed constant tied to its call
    /// site, because Blazor's diff matches frames by sequence, so a new frame needs a new literal
    /// rather than a computed value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["Menus"].Value);
        builder.CloseComponent();

        // The "new menu item" button opens the create dialog with no parent, which makes a root
        // item.
        if (HasCreatePermission)
        {
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "mt-4 d-flex justify-end");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemContent =>
            {
                itemContent.OpenComponent<MudButton>(5);
                itemContent.AddComponentParameter(6, "Variant", Variant.Filled);
                itemContent.AddComponentParameter(7, "Color", Color.Primary);
                itemContent.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateDialogAsync()));
                itemContent.AddAttribute(9, "ChildContent", (RenderFragment)(buttonContent => buttonContent.AddContent(10, L["NewMenuItem"].Value)));
                itemContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCard>(11);
        builder.AddComponentParameter(12, "Class", "mt-4");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(cardContent =>
        {
            cardContent.OpenComponent<MudCardContent>(14);
            cardContent.AddAttribute(15, "ChildContent", (RenderFragment)BuildMenuTreeContent);
            cardContent.CloseComponent();
        }));
        builder.CloseComponent();

        // The create dialog exists in the tree only when the create permission is held. Its
        // reference, captured at the end, is what the create Open and Close methods act on.
        if (HasCreatePermission)
        {
            builder.OpenComponent<MudDialog>(75);
            // Clicking the backdrop does not close the dialog, but Escape does, and the delete
            // dialog below turns off only the backdrop click.
            builder.AddComponentParameter(76, "DefaultFocus", DefaultFocus.None);
            builder.AddComponentParameter(77, "Options", new DialogOptions
            {
                BackdropClick = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                CloseOnEscapeKey = true
            });
            builder.AddAttribute(78, "TitleContent", (RenderFragment)(titleContent =>
            {
                titleContent.OpenComponent<MudText>(79);
                titleContent.AddComponentParameter(80, "Typo", Typo.h6);
                titleContent.AddAttribute(81, "ChildContent", (RenderFragment)(text => text.AddContent(82, L["New"].Value)));
                titleContent.CloseComponent();
            }));
            builder.AddAttribute(83, "DialogContent", (RenderFragment)(dialogContent =>
            {
                dialogContent.OpenComponent<MudForm>(84);
                dialogContent.AddAttribute(85, "ChildContent", (RenderFragment)BuildCreateFormContent);
                // Captures the form inside the dialog into CreateForm on each render.
                dialogContent.AddComponentReferenceCapture(175, reference => CreateForm = (MudForm)reference);
                dialogContent.CloseComponent();
            }));
            builder.AddAttribute(176, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(177);
                // Cancel only closes the dialog. NewMenuItem keeps its values until the next open
                // replaces it.
                actions.AddComponentParameter(178, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDialogAsync));
                actions.AddAttribute(179, "ChildContent", (RenderFragment)(text => text.AddContent(180, L["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(182);
                actions.AddComponentParameter(183, "Color", Color.Primary);
                actions.AddComponentParameter(184, "Variant", Variant.Filled);
                // Save runs CreateMenuItemAsync, which closes the dialog only after a successful
                // create.
                actions.AddComponentParameter(185, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateMenuItemAsync));
                actions.AddAttribute(186, "ChildContent", (RenderFragment)(text => text.AddContent(187, L["Save"].Value)));
                actions.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(188, reference => CreateDialog = (MudDialog)reference);
            builder.CloseComponent();
        }

        // The edit dialog is built like the create dialog, but it binds EditingMenuItem and calls
        // UpdateMenuItemAsync on save.
        if (HasUpdatePermission)
        {
            builder.OpenComponent<MudDialog>(189);
            builder.AddComponentParameter(190, "DefaultFocus", DefaultFocus.None);
            builder.AddComponentParameter(191, "Options", new DialogOptions
            {
                BackdropClick = false,
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                CloseOnEscapeKey = true
            });
            builder.AddAttribute(192, "TitleContent", (RenderFragment)(titleContent =>
            {
                titleContent.OpenComponent<MudText>(193);
                titleContent.AddComponentParameter(194, "Typo", Typo.h6);
                titleContent.AddAttribute(195, "ChildContent", (RenderFragment)(text => text.AddContent(196, L["Edit"].Value)));
                titleContent.CloseComponent();
            }));
            builder.AddAttribute(197, "DialogContent", (RenderFragment)(dialogContent =>
            {
                dialogContent.OpenComponent<MudForm>(198);
                dialogContent.AddAttribute(199, "ChildContent", (RenderFragment)BuildEditFormContent);
                dialogContent.AddComponentReferenceCapture(289, reference => EditForm = (MudForm)reference);
                dialogContent.CloseComponent();
            }));
            builder.AddAttribute(290, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(291);
                actions.AddComponentParameter(292, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditDialogAsync));
                actions.AddAttribute(293, "ChildContent", (RenderFragment)(text => text.AddContent(294, L["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(296);
                actions.AddComponentParameter(297, "Color", Color.Primary);
                actions.AddComponentParameter(298, "Variant", Variant.Filled);
                actions.AddComponentParameter(299, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateMenuItemAsync));
                actions.AddAttribute(300, "ChildContent", (RenderFragment)(text => text.AddContent(301, L["Save"].Value)));
                actions.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(302, reference => EditDialog = (MudDialog)reference);
            builder.CloseComponent();
        }

        // The delete confirmation dialog, drawn only when the delete permission is held.
        if (HasDeletePermission)
        {
            builder.OpenComponent<MudDialog>(303);
            builder.AddComponentParameter(304, "DefaultFocus", DefaultFocus.None);
            builder.AddComponentParameter(305, "Options", new DialogOptions
            {
                BackdropClick = false,
                MaxWidth = MaxWidth.Large
            });
            builder.AddAttribute(306, "TitleContent", (RenderFragment)(titleContent =>
            {
                titleContent.OpenComponent<MudText>(307);
                titleContent.AddComponentParameter(308, "Typo", Typo.h6);
                titleContent.AddAttribute(309, "ChildContent", (RenderFragment)(text => text.AddContent(310, L["AreYouSure"].Value)));
                titleContent.CloseComponent();
            }));
            builder.AddAttribute(311, "DialogContent", (RenderFragment)(dialogContent =>
            {
                // DeletingMenuItem is cleared on close, so the body is built only while a node is
                // pending. The node's display name is passed as the format argument of the
                // localized message.
                if (DeletingMenuItem != null)
                {
                    dialogContent.OpenComponent<MudText>(312);
                    dialogContent.AddAttribute(313, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(314, L["MenuItemDeletionConfirmationMessage", DeletingMenuItem.DisplayName].Value)));
                    dialogContent.CloseComponent();
                }
            }));
            builder.AddAttribute(315, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(316);
                actions.AddComponentParameter(317, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialogAsync));
                actions.AddAttribute(318, "ChildContent", (RenderFragment)(text => text.AddContent(319, L["Cancel"].Value)));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(321);
                actions.AddComponentParameter(322, "Color", Color.Error);
                actions.AddComponentParameter(323, "Variant", Variant.Filled);
                actions.AddComponentParameter(324, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteMenuItemAsync));
                actions.AddAttribute(325, "ChildContent", (RenderFragment)(text => text.AddContent(326, L["Delete"].Value)));
                actions.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(327, reference => DeleteDialog = (MudDialog)reference);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Draws a heading, then either the tree or a "no items" text. The early return keeps the
    /// empty-state text from appearing under a tree.
    /// </summary>
    private void BuildMenuTreeContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Typo", Typo.h6);
        builder.AddComponentParameter(18, "Class", "mb-4");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, L["MenuItems"].Value)));
        builder.CloseComponent();

        if (MenuTrees.Any())
        {
            builder.OpenComponent<MudTreeView<MenuItemTreeViewModel>>(21);
            builder.AddComponentParameter(22, "Dense", true);
            builder.AddComponentParameter(23, "Hover", true);
            builder.AddComponentParameter(24, "Color", Color.Primary);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(tree => tree.AddContent(26, RenderMenuItems(MenuTrees))));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(27);
        builder.AddComponentParameter(28, "Typo", Typo.body2);
        builder.AddComponentParameter(29, "Color", Color.Default);
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, L["NoMenuItems"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one tree item per node and recurses into Children as the nested content. Each node
    /// object is bound as the item's value, and its own flags drive expansion.
    /// </summary>
    private RenderFragment RenderMenuItems(IEnumerable<MenuItemTreeViewModel> nodes) => builder =>
    {
        foreach (var node in nodes)
        {
            builder.OpenComponent<MudTreeViewItem<MenuItemTreeViewModel>>(32);
            builder.AddAttribute(34, "Value", node);
            // The expand state is stored on the node, so it survives re-renders for as long as
            // that node instance exists. A full reload creates new nodes that start expanded.
            builder.AddAttribute(35, "Expanded", node.IsExpanded);
            builder.AddAttribute(36, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, expanded => node.IsExpanded = expanded));
            builder.AddAttribute(37, "CanExpand", node.HasChildren);
            builder.AddAttribute(38, "BodyContent", (RenderFragment<MudTreeViewItem<MenuItemTreeViewModel>>)(item => body => {
            body.OpenComponent<MudStack>(39);
            body.AddComponentParameter(40, "Row", true);
            body.AddComponentParameter(41, "AlignItems", AlignItems.Center);
            body.AddComponentParameter(42, "Class", "flex-grow-1");
            body.AddAttribute(43, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudIcon>(44);
                // A blank icon falls back to the default folder icon.
                stack.AddComponentParameter(45, "Icon", node.Icon.IsNullOrWhiteSpace() ? DefaultMenuItemIcon : node.Icon);
                stack.AddComponentParameter(46, "Color", Color.Primary);
                stack.AddComponentParameter(47, "Size", Size.Small);
                stack.CloseComponent();

                stack.OpenComponent<MudText>(49);
                stack.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, node.DisplayName)));
                stack.CloseComponent();

                stack.OpenComponent<MudMenu>(53);
                stack.AddComponentParameter(54, "Icon", MenuItemActionsIcon);
                stack.AddComponentParameter(55, "Dense", true);
                stack.AddComponentParameter(56, "Size", Size.Small);
                stack.AddComponentParameter(57, "AnchorOrigin", Origin.BottomLeft);
                stack.AddAttribute(58, "ChildContent", (RenderFragment)(menu =>
                {
                    // Both Edit and "add sub-item" depend on the update permission. The create
                    // opener still checks the create permission and reports an error when it is
                    // missing.
                    if (HasUpdatePermission)
                    {
                        menu.OpenComponent<MudMenuItem>(59);
                        // Each lambda captures that iteration's node, because a foreach variable
                        // is fresh per iteration, so every entry acts on its own node.
                        menu.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenUpdateDialogAsync(node.Id)));
                        menu.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, L["Edit"].Value)));
                        menu.CloseComponent();

                        menu.OpenComponent<MudMenuItem>(64);
                        menu.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateDialogAsync(node.Id)));
                        menu.AddAttribute(66, "ChildContent", (RenderFragment)(text => text.AddContent(67, L["AddSubMenuItem"].Value)));
                        menu.CloseComponent();
                    }

                    if (HasDeletePermission)
                    {
                        menu.OpenComponent<MudMenuItem>(68);
                        menu.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteDialogAsync(node)));
                        menu.AddAttribute(70, "ChildContent", (RenderFragment)(text => text.AddContent(71, L["Delete"].Value)));
                        menu.CloseComponent();
                    }
                }));
                stack.CloseComponent();
            }));
            body.CloseComponent();
            }));

            // Leaves get null content. Nodes with children get a nested fragment from the same
            // method, which is how the tree reaches any depth.
            builder.AddAttribute(73, "ChildContent", node.HasChildren ? RenderMenuItems(node.Children) : null);
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// Fields write straight into NewMenuItem through ValueChanged. With the page feature on, the
    /// Url and Page inputs sit on two tabs whose active index is ActivePanelIndex. With it off,
    /// there is a single Url field. The shared fields and the extension-property editor follow in
    /// both cases.
    /// </summary>
    private void BuildCreateFormContent(RenderTreeBuilder builder)
    {
        if (IsPageFeatureEnabled)
        {
            builder.OpenComponent<MudTabs>(86);
            builder.AddComponentParameter(87, "KeepPanelsAlive", true);
            builder.AddComponentParameter(88, "ActivePanelIndex", ActivePanelIndex);
            builder.AddComponentParameter(89, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, index => ActivePanelIndex = index));
            builder.AddAttribute(90, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(91);
                tabs.AddComponentParameter(92, "Text", L["Url"].Value);
                tabs.AddAttribute(93, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudTextField<string>>(94);
                    panel.AddComponentParameter(95, "Margin", Margin.Dense);
                    panel.AddComponentParameter(96, "Label", $"{L["Url"]} *");
                    // The Url box is disabled while a page is selected.
                    panel.AddComponentParameter(97, "Disabled", NewMenuItem.PageId.HasValue);
                    panel.AddComponentParameter(98, "Class", "mt-2");
                    panel.AddComponentParameter(99, "Value", NewMenuItem.Url);
                    panel.AddComponentParameter(100, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.Url = value));
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(102);
                tabs.AddComponentParameter(103, "Text", L["Page"].Value);
                tabs.AddAttribute(104, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudSelect<Guid?>>(105);
                    panel.AddComponentParameter(106, "Margin", Margin.Dense);
                    panel.AddComponentParameter(107, "Label", L["Page"].Value);
                    panel.AddComponentParameter(108, "Class", "mt-2");
                    panel.AddComponentParameter(109, "Value", NewMenuItem.PageId);
                    panel.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => NewMenuItem.PageId = value));
                    panel.AddAttribute(111, "ChildContent", (RenderFragment)(select =>
                    {
                        select.OpenComponent<MudSelectItem<Guid?>>(112);
                        // The "-" entry carries a null value, so picking it clears PageId and
                        // enables the Url box again.
                        select.AddComponentParameter(113, "Value", (Guid?)null);
                        select.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, "-")));
                        select.CloseComponent();

                        foreach (var page in Pages)
                        {
                            select.OpenComponent<MudSelectItem<Guid?>>(116);
                            select.AddComponentParameter(117, "Value", page.Id);
                            select.AddAttribute(118, "ChildContent", (RenderFragment)(text => text.AddContent(119, page.Title)));
                            select.CloseComponent();
                        }
                    }));
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudTextField<string>>(120);
            builder.AddComponentParameter(121, "Margin", Margin.Dense);
            builder.AddComponentParameter(122, "Label", $"{L["Url"]} *");
            builder.AddComponentParameter(123, "Value", NewMenuItem.Url);
            builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.Url = value));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTextField<string>>(125);
        builder.AddComponentParameter(126, "Margin", Margin.Dense);
        builder.AddComponentParameter(127, "Label", $"{L["DisplayName"]} *");
        builder.AddComponentParameter(128, "Required", true);
        builder.AddComponentParameter(129, "Value", NewMenuItem.DisplayName);
        builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.DisplayName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudAutocomplete<string>>(132);
        builder.AddComponentParameter(133, "Margin", Margin.Dense);
        builder.AddComponentParameter(134, "Label", L["RequiredPermissionName"].Value);
        // The autocomplete searches the permission names loaded when the dialog opened.
        builder.AddComponentParameter(135, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchPermissionsAsync));
        builder.AddComponentParameter(136, "Dense", true);
        builder.AddComponentParameter(137, "Value", NewMenuItem.RequiredPermissionName);
        builder.AddComponentParameter(138, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.RequiredPermissionName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(140);
        builder.AddComponentParameter(141, "Color", Color.Primary);
        builder.AddComponentParameter(142, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(143, "Label", L["Active"].Value);
        builder.AddComponentParameter(144, "Value", NewMenuItem.IsActive);
        builder.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewMenuItem.IsActive = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(147);
        builder.AddComponentParameter(148, "Margin", Margin.Dense);
        builder.AddComponentParameter(149, "Label", L["Icon"].Value);
        builder.AddComponentParameter(150, "Value", NewMenuItem.Icon);
        builder.AddComponentParameter(151, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.Icon = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(153);
        builder.AddComponentParameter(154, "Margin", Margin.Dense);
        builder.AddComponentParameter(155, "Label", L["Target"].Value);
        builder.AddComponentParameter(156, "Value", NewMenuItem.Target);
        builder.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.Target = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(159);
        builder.AddComponentParameter(160, "Margin", Margin.Dense);
        builder.AddComponentParameter(161, "Label", L["ElementId"].Value);
        builder.AddComponentParameter(162, "Value", NewMenuItem.ElementId);
        builder.AddComponentParameter(163, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.ElementId = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(165);
        builder.AddComponentParameter(166, "Margin", Margin.Dense);
        builder.AddComponentParameter(167, "Label", L["CssClass"].Value);
        builder.AddComponentParameter(168, "Value", NewMenuItem.CssClass);
        builder.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewMenuItem.CssClass = value));
        builder.CloseComponent();

        // Editor for the ExtensibleObject's extra properties, labelled through the shared
        // localizer helper and run in create mode.
        builder.OpenComponent<MudExtensionProperties<MenuItemCreateViewModel, CmsKitResource>>(171);
        builder.AddComponentParameter(172, "Entity", NewMenuItem);
        builder.AddComponentParameter(173, "LH", _localizerHelper);
        builder.AddComponentParameter(174, "ModalType", ExtensionPropertyModalType.CreateModal);
        builder.CloseComponent();
    }

    /// <summary>
    /// Mirrors the create form but binds EditingMenuItem, and its Url label has no required marker.
    /// </summary>
    private void BuildEditFormContent(RenderTreeBuilder builder)
    {
        if (IsPageFeatureEnabled)
        {
            builder.OpenComponent<MudTabs>(200);
            builder.AddComponentParameter(201, "KeepPanelsAlive", true);
            builder.AddComponentParameter(202, "ActivePanelIndex", ActivePanelIndex);
            builder.AddComponentParameter(203, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, index => ActivePanelIndex = index));
            builder.AddAttribute(204, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(205);
                tabs.AddComponentParameter(206, "Text", L["Url"].Value);
                tabs.AddAttribute(207, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudTextField<string>>(208);
                    panel.AddComponentParameter(209, "Margin", Margin.Dense);
                    panel.AddComponentParameter(210, "Label", L["Url"].Value);
                    // As in the create form, choosing a page disables the Url box.
                    panel.AddComponentParameter(211, "Disabled", EditingMenuItem.PageId.HasValue);
                    panel.AddComponentParameter(212, "Class", "mt-2");
                    panel.AddComponentParameter(213, "Value", EditingMenuItem.Url);
                    panel.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.Url = value));
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(216);
                tabs.AddComponentParameter(217, "Text", L["Page"].Value);
                tabs.AddAttribute(218, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudSelect<Guid?>>(219);
                    panel.AddComponentParameter(220, "Margin", Margin.Dense);
                    panel.AddComponentParameter(221, "Label", L["Page"].Value);
                    panel.AddComponentParameter(222, "Class", "mt-2");
                    panel.AddComponentParameter(223, "Value", EditingMenuItem.PageId);
                    panel.AddComponentParameter(224, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => EditingMenuItem.PageId = value));
                    panel.AddAttribute(225, "ChildContent", (RenderFragment)(select =>
                    {
                        select.OpenComponent<MudSelectItem<Guid?>>(226);
                        select.AddComponentParameter(227, "Value", (Guid?)null);
                        select.AddAttribute(228, "ChildContent", (RenderFragment)(text => text.AddContent(229, "-")));
                        select.CloseComponent();

                        foreach (var page in Pages)
                        {
                            select.OpenComponent<MudSelectItem<Guid?>>(230);
                            select.AddComponentParameter(231, "Value", page.Id);
                            select.AddAttribute(232, "ChildContent", (RenderFragment)(text => text.AddContent(233, page.Title)));
                            select.CloseComponent();
                        }
                    }));
                    panel.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudTextField<string>>(234);
            builder.AddComponentParameter(235, "Margin", Margin.Dense);
            builder.AddComponentParameter(236, "Label", L["Url"].Value);
            builder.AddComponentParameter(237, "Value", EditingMenuItem.Url);
            builder.AddComponentParameter(238, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.Url = value));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTextField<string>>(239);
        builder.AddComponentParameter(240, "Margin", Margin.Dense);
        builder.AddComponentParameter(241, "Label", $"{L["DisplayName"]} *");
        builder.AddComponentParameter(242, "Required", true);
        builder.AddComponentParameter(243, "Value", EditingMenuItem.DisplayName);
        builder.AddComponentParameter(244, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.DisplayName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudAutocomplete<string>>(246);
        builder.AddComponentParameter(247, "Margin", Margin.Dense);
        builder.AddComponentParameter(248, "Label", L["RequiredPermissionName"].Value);
        builder.AddComponentParameter(249, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(SearchPermissionsAsync));
        builder.AddComponentParameter(250, "Dense", true);
        builder.AddComponentParameter(251, "Value", EditingMenuItem.RequiredPermissionName);
        builder.AddComponentParameter(252, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.RequiredPermissionName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(254);
        builder.AddComponentParameter(255, "Color", Color.Primary);
        builder.AddComponentParameter(256, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(257, "Label", L["Active"].Value);
        builder.AddComponentParameter(258, "Value", EditingMenuItem.IsActive);
        builder.AddComponentParameter(259, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingMenuItem.IsActive = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(261);
        builder.AddComponentParameter(262, "Margin", Margin.Dense);
        builder.AddComponentParameter(263, "Label", L["Icon"].Value);
        builder.AddComponentParameter(264, "Value", EditingMenuItem.Icon);
        builder.AddComponentParameter(265, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.Icon = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(267);
        builder.AddComponentParameter(268, "Margin", Margin.Dense);
        builder.AddComponentParameter(269, "Label", L["Target"].Value);
        builder.AddComponentParameter(270, "Value", EditingMenuItem.Target);
        builder.AddComponentParameter(271, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.Target = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(273);
        builder.AddComponentParameter(274, "Margin", Margin.Dense);
        builder.AddComponentParameter(275, "Label", L["ElementId"].Value);
        builder.AddComponentParameter(276, "Value", EditingMenuItem.ElementId);
        builder.AddComponentParameter(277, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.ElementId = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(279);
        builder.AddComponentParameter(280, "Margin", Margin.Dense);
        builder.AddComponentParameter(281, "Label", L["CssClass"].Value);
        builder.AddComponentParameter(282, "Value", EditingMenuItem.CssClass);
        builder.AddComponentParameter(283, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingMenuItem.CssClass = value));
        builder.CloseComponent();

        // The same extension-property editor as in the create form, run in edit mode against the
        // loaded item.
        builder.OpenComponent<MudExtensionProperties<MenuItemUpdateViewModel, CmsKitResource>>(285);
        builder.AddComponentParameter(286, "Entity", EditingMenuItem);
        builder.AddComponentParameter(287, "LH", _localizerHelper);
        builder.AddComponentParameter(288, "ModalType", ExtensionPropertyModalType.EditModal);
        builder.CloseComponent();
    }
}
