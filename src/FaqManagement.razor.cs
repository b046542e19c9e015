/*
 * Renders an admin page that lists FAQ sections in a server-paged MudBlazor table and lets the
 * user create, edit and delete sections or copy a widget shortcode. All markup is built by hand in
 * BuildRenderTree and its helper builders. The table pulls each page through ServerData, which
 * reads the shared Filter and GroupFilter fields, and each search or successful change reloads it
 * through the captured table reference. Permission flags and the group list are loaded once in
 * OnInitializedAsync and decide which buttons, menu items and dialogs are rendered at all. Each
 * dialog works on page-level state (NewEntity, EditingEntity with EditingEntityId, DeletingEntity)
 * that its Open method sets before showing it and its Save or Delete action sends to the section
 * service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization.Permissions;
using Volo.CmsKit.Admin.Faqs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// Both routes render the same page, and the second one captures a culture segment into the Culture
/// parameter. Opening the page requires the CmsKit.Faq policy, while create, update and delete
/// rights are checked separately in SetPermissionsAsync.
/// </summary>
[Route("/Cms/Faqs")]
[Route("/{culture}/Cms/Faqs")]
[Authorize("CmsKit.Faq")]
public class FaqManagement : CmsKitProMudBlazorComponentBase
{
    /// <summary>
    /// Component references filled by AddComponentReferenceCapture during rendering. They stay null
    /// until the matching component has rendered. A dialog reference stays null permanently when
    /// the permission that renders that dialog is missing, which is why every use of these fields
    /// is null-checked.
    /// </summary>
    private MudTable<FaqSectionWithQuestionCountDto> _table;
    private MudDialog _createDialog;
    private MudDialog _editDialog;
    private MudDialog _deleteDialog;
    private MudForm _createForm;
    private MudForm _editForm;
    /// <summary>
    /// Row chosen for deletion. OpenDeleteDialogAsync sets it, the dialog's message and
    /// ConfirmDeleteAsync read it, and CloseDeleteDialogAsync resets it to null, both on cancel and
    /// after a successful delete.
    /// </summary>
    private FaqSectionWithQuestionCountDto DeletingEntity;
    /// <summary>
    /// Search text bound to the toolbar field. ServerData reads it only when the table loads, so
    /// typing alone does not change the list until a reload is triggered.
    /// </summary>
    private string Filter;
    /// <summary>
    /// Selected group for the list filter. Null stands for the All entry and sends no group
    /// restriction to the service.
    /// </summary>
    private Guid? GroupFilter;

    [Parameter]
    public string Culture { get; set; }

    [Inject]
    protected IFaqSectionAdminAppService FaqSectionAdminAppService { get; set; }

    [Inject]
    protected IFaqGroupAdminAppService FaqGroupAdminAppService { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// All three flags start false and are set only after SetPermissionsAsync finishes. A render
    /// that happens before then shows no create button, no edit or delete menu items and no
    /// dialogs.
    /// </summary>
    protected bool HasCreatePermission { get; set; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }

    /// <summary>
    /// Loaded once at initialization and shared by the toolbar filter and both form dialogs. Groups
    /// added after that appear only when the page is initialized again.
    /// </summary>
    protected List<FaqGroupWithSectionCountDto> Groups { get; set; } = new();
    /// <summary>
    /// Form models bound to the dialog fields through ValueChanged callbacks. Each is replaced with
    /// a fresh instance when its dialog opens, so input left over from a cancelled dialog is not
    /// reused.
    /// </summary>
    protected CreateFaqSectionDto NewEntity { get; set; } = new();
    protected UpdateFaqSectionDto EditingEntity { get; set; } = new();
    /// <summary>
    /// Id of the section being edited. It is kept beside EditingEntity and passed to UpdateAsync as
    /// a separate argument.
    /// </summary>
    protected Guid EditingEntityId { get; set; }

    /// <summary>
    /// Permissions are resolved first, then the groups are fetched, with one awaited call after the
    /// other.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        Groups = await FaqGroupAdminAppService.GetAllAsync();
    }

    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.Faq.Create");
        HasUpdatePermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.Faq.Update");
        HasDeletePermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.Faq.Delete");
    }

    /// <summary>
    /// Callback the table invokes for the first load, each page or sort change, and each
    /// ReloadServerData call. It turns the table state plus the current filters into a paged query
    /// and hands back the service's items.
    /// </summary>
    private async Task<TableData<FaqSectionWithQuestionCountDto>> ServerData(
        TableState state,
        CancellationToken cancellationToken)
    {
        // Paging example: page index 2 with page size 10 gives SkipCount 20 and MaxResultCount 10,
        // so the service returns rows 21 to 30.
        var input = new FaqSectionListFilterDto
        {
            Filter = Filter,
            GroupId = GroupFilter,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
            Sorting = GetSortingString(state)
        };

        var result = await FaqSectionAdminAppService.GetListAsync(input);

        // TotalCount is narrowed to int because TableData expects an int. The pager uses it to
        // work out the number of pages.
        return new TableData<FaqSectionWithQuestionCountDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items
        };
    }

    /// <summary>
    /// Builds the sorting text sent to the service. A blank label or no direction gives null, which
    /// leaves the order to the service. Descending appends DESC, so Name becomes "Name DESC", and
    /// ascending sends the bare label. The labels come from the sortable headers in BuildTable and
    /// use the same names as the DTO properties shown in the rows.
    /// </summary>
    private static string? GetSortingString(TableState state)
    {
        if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
        {
            return null;
        }

        return state.SortDirection == SortDirection.Descending
            ? $"{state.SortLabel} DESC"
            : state.SortLabel;
    }

    /// <summary>
    /// Shared reload used by the search button, the Enter key and the group filter. InvokeAsync
    /// runs the reload on the component's dispatcher. Nothing happens before the table has
    /// rendered.
    /// </summary>
    protected virtual async Task SearchAsync()
    {
        if (_table != null)
        {
            await InvokeAsync(() =>
            {
                return _table.ReloadServerData();
            });
        }
    }

    /// <summary>
    /// Only Enter starts a search. Because the text field is Immediate, Filter already tracks each
    /// keystroke when the key arrives.
    /// </summary>
    protected virtual async Task OnSearchKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    /// <summary>
    /// Unlike the text filter, changing the group reloads the table at once.
    /// </summary>
    protected virtual async Task OnGroupFilterChangedAsync(Guid? groupId)
    {
        GroupFilter = groupId;
        await SearchAsync();
    }

    /// <summary>
    /// The path has no leading slash, so NavigationManager resolves it against the app's base URI
    /// rather than the current page's path.
    /// </summary>
    protected virtual void NavigateToQuestions(FaqSectionWithQuestionCountDto section)
    {
        NavigationManager.NavigateTo($"Cms/Faqs/Questions/{section.Id}");
    }

    /// <summary>
    /// Builds a Widget shortcode from the section's group name and section name. For example, group
    /// Help and section Billing give [Widget Type="Faq" groupName="Help" sectionName="Billing"].
    /// The code writes it to the browser clipboard through JS interop and then shows a success
    /// notification. Any exception from the interop call or the notifier goes to HandleErrorAsync
    /// instead of escaping the click handler.
    /// </summary>
    protected virtual async Task CopyWidgetCodeAsync(FaqSectionWithQuestionCountDto section)
    {
        try
        {
            // Both names are inserted exactly as they are stored.
            var shortcode = $"[Widget Type=\"Faq\" groupName=\"{section.GroupName}\" sectionName=\"{section.Name}\"]";
            
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", shortcode);
            
            await Notify.Success(L["CopiedWidgetCode"]);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Resets the create model and preselects the first loaded group. If no groups are loaded,
    /// GroupId becomes Guid.Empty, and no item in the group select matches that value.
    /// </summary>
    protected virtual async Task OpenCreateDialogAsync()
    {
        NewEntity = new CreateFaqSectionDto
        {
            GroupId = Groups.FirstOrDefault()?.Id ?? Guid.Empty
        };
        if (_createDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _createDialog.ShowAsync();
            });
        }
    }

    /// <summary>
    /// Closes the create dialog without touching NewEntity, because the next OpenCreateDialogAsync
    /// replaces it anyway.
    /// </summary>
    protected virtual async Task CloseCreateDialogAsync()
    {
        if (_createDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _createDialog.CloseAsync();
            });
        }
    }

    /// <summary>
    /// Order matters here. The dialog closes and the table reloads only after CreateAsync returns.
    /// A failing create therefore leaves the dialog open with the user's input and the list
    /// unchanged, and the error goes to HandleErrorAsync.
    /// </summary>
    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            await FaqSectionAdminAppService.CreateAsync(NewEntity);
            await CloseCreateDialogAsync();
            if (_table != null)
            {
                await InvokeAsync(() =>
                {
                    return _table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Stores the id, then copies the row into a new update model through ObjectMapper. Edits in
    /// the dialog change only that copy, not the row object shown in the table, until the save
    /// reloads the data.
    /// </summary>
    protected virtual async Task OpenEditDialogAsync(FaqSectionWithQuestionCountDto entity)
    {
        EditingEntityId = entity.Id;
        EditingEntity = ObjectMapper.Map<FaqSectionWithQuestionCountDto, UpdateFaqSectionDto>(entity);
        if (_editDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _editDialog.ShowAsync();
            });
        }
    }

    protected virtual async Task CloseEditDialogAsync()
    {
        if (_editDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _editDialog.CloseAsync();
            });
        }
    }

    /// <summary>
    /// Follows the same sequence as CreateEntityAsync: update with the stored id, then close, then
    /// reload. A failure keeps the dialog open with the edited values.
    /// </summary>
    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            await FaqSectionAdminAppService.UpdateAsync(EditingEntityId, EditingEntity);
            await CloseEditDialogAsync();
            if (_table != null)
            {
                await InvokeAsync(() =>
                {
                    return _table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Remembers the row before showing the dialog, so the dialog's content fragment can put the
    /// section name into the confirmation text.
    /// </summary>
    protected virtual async Task OpenDeleteDialogAsync(FaqSectionWithQuestionCountDto entity)
    {
        DeletingEntity = entity;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _deleteDialog.ShowAsync();
            });
        }
    }

    /// <summary>
    /// Clearing DeletingEntity here means a later ConfirmDeleteAsync without a fresh selection
    /// returns early, and it hides the dialog message on the next render.
    /// </summary>
    protected virtual async Task CloseDeleteDialogAsync()
    {
        DeletingEntity = null;
        if (_deleteDialog != null)
        {
            await InvokeAsync(() =>
            {
                return _deleteDialog.CloseAsync();
            });
        }
    }

    /// <summary>
    /// The guard covers a confirm with no selected row, for example after the dialog has already
    /// been closed.
    /// </summary>
    protected virtual async Task ConfirmDeleteAsync()
    {
        if (DeletingEntity == null)
        {
            return;
        }

        try
        {
            await FaqSectionAdminAppService.DeleteAsync(DeletingEntity.Id);
            // Closing the dialog clears DeletingEntity, so the id must be read before this call,
            // which it is.
            await CloseDeleteDialogAsync();
            if (_table != null)
            {
                await InvokeAsync(() =>
                {
                    return _table.ReloadServerData();
                });
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Emits the page in a fixed order: the header, the optional create button, the toolbar card,
    /// the table card, and then each dialog only when its permission flag is set. Sequence numbers
    /// here run from 0 to 10, while the dialog builders use the 20s, 40s and 60s on the same
    /// builder. Each conditional block therefore keeps its own stable numbers for render diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["Faqs"].Value);
        builder.CloseComponent();

        // The create button appears only with create rights, matching the create dialog that is
        // rendered below under the same check.
        if (HasCreatePermission)
        {
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "mt-4 d-flex justify-end");
            builder.AddAttribute(4, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudButton>(0);
                item.AddComponentParameter(1, "Variant", Variant.Filled);
                item.AddComponentParameter(2, "Color", Color.Primary);
                // The click opens the create dialog, which resets NewEntity first.
                item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateDialogAsync));
                item.AddAttribute(4, "ChildContent", Localized("NewFaq"));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCard>(5);
        builder.AddComponentParameter(6, "Class", "mt-4");
        builder.AddAttribute(7, "ChildContent", new RenderFragment(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", new RenderFragment(BuildToolbar));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(8);
        builder.AddComponentParameter(9, "Class", "mt-4");
        builder.AddAttribute(10, "ChildContent", new RenderFragment(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", new RenderFragment(BuildTable));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // Each dialog exists in the tree only with its permission, so its reference capture, and
        // with it the Open method's null check, depends on that flag.
        if (HasCreatePermission)
        {
            BuildCreateDialog(builder);
        }

        if (HasUpdatePermission)
        {
            BuildEditDialog(builder);
        }

        if (HasDeletePermission)
        {
            BuildDeleteDialog(builder);
        }
    }

    /// <summary>
    /// Wraps a localization key as a fragment. The lookup happens when the fragment renders, so it
    /// writes the text for the current culture.
    /// </summary>
    private RenderFragment Localized(string name)
    {
        return builder => builder.AddContent(0, L[name].Value);
    }

    /// <summary>
    /// Lays out two navigation buttons, with Sections filled as the current page, and then a grid
    /// holding the search field, the group select and the search button. Widths of 5, 5 and 2 fill
    /// the 12-column row from sm upward, and each item takes the full width on xs.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", new RenderFragment(stack =>
        {
            stack.OpenComponent<MudButton>(0);
            stack.AddComponentParameter(1, "Variant", Variant.Text);
            stack.AddComponentParameter(2, "Href", "/Cms/Faqs/Groups");
            stack.AddAttribute(3, "ChildContent", Localized("Groups"));
            stack.CloseComponent();

            stack.OpenComponent<MudButton>(4);
            stack.AddComponentParameter(5, "Variant", Variant.Filled);
            stack.AddComponentParameter(6, "Color", Color.Primary);
            stack.AddComponentParameter(7, "Href", "/Cms/Faqs");
            stack.AddAttribute(8, "ChildContent", Localized("Sections"));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(4);
        builder.AddComponentParameter(5, "Class", "mb-4");
        builder.AddAttribute(6, "ChildContent", new RenderFragment(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddComponentParameter(2, "sm", 5);
            grid.AddComponentParameter(3, "md", 5);
            grid.AddAttribute(4, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Margin", Margin.Dense);
                item.AddComponentParameter(2, "Placeholder", L["Search"].Value);
                item.AddComponentParameter(3, "Adornment", Adornment.Start);
                item.AddComponentParameter(4, "AdornmentIcon", Icons.Material.Filled.Search);
                // Immediate pushes each keystroke into Filter through ValueChanged, so the Enter
                // handler and the search button both see the latest text.
                item.AddComponentParameter(5, "Immediate", true);
                item.AddComponentParameter(6, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                item.AddComponentParameter(7, "Value", Filter);
                item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Filter = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(5);
            grid.AddComponentParameter(6, "xs", 12);
            grid.AddComponentParameter(7, "sm", 5);
            grid.AddComponentParameter(8, "md", 5);
            grid.AddAttribute(9, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudSelect<Guid?>>(0);
                item.AddComponentParameter(1, "Margin", Margin.Dense);
                item.AddComponentParameter(2, "Value", GroupFilter);
                item.AddComponentParameter(3, "Label", L["GroupName"].Value);
                // The group filter's change handler stores the value and reloads the table right
                // away.
                item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, OnGroupFilterChangedAsync));
                item.AddAttribute(5, "ChildContent", new RenderFragment(select =>
                {
                    select.OpenComponent<MudSelectItem<Guid?>>(0);
                    // The null entry is the All option, and choosing it clears GroupFilter.
                    select.AddComponentParameter(1, "Value", (Guid?)null);
                    select.AddAttribute(2, "ChildContent", Localized("All"));
                    select.CloseComponent();

                    // Every group item reuses sequence numbers 3 to 5, which is how Blazor numbers
                    // siblings generated in a loop. Each fragment captures its own loop variable,
                    // so it shows its own group name.
                    foreach (var group in Groups)
                    {
                        select.OpenComponent<MudSelectItem<Guid?>>(3);
                        select.AddComponentParameter(4, "Value", group.Id);
                        select.AddAttribute(5, "ChildContent", new RenderFragment(text => text.AddContent(0, group.Name)));
                        select.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(10);
            grid.AddComponentParameter(11, "xs", 12);
            grid.AddComponentParameter(12, "sm", 2);
            grid.AddComponentParameter(13, "md", 2);
            grid.AddComponentParameter(14, "Class", "d-flex align-end");
            grid.AddAttribute(15, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudButton>(0);
                item.AddComponentParameter(1, "Variant", Variant.Filled);
                item.AddComponentParameter(2, "Color", Color.Primary);
                item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchAsync));
                item.AddComponentParameter(4, "FullWidth", true);
                item.AddAttribute(5, "ChildContent", Localized("Search"));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passing ServerData makes the table fetch its own pages. The pager in PagerContent and the
    /// sortable headers drive TableState, and the reference capture stores the instance in _table
    /// for later reloads.
    /// </summary>
    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<FaqSectionWithQuestionCountDto>>(0);
        builder.AddComponentParameter(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<FaqSectionWithQuestionCountDto>>>(ServerData));
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Bordered", true);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddAttribute(6, "HeaderContent", new RenderFragment(header =>
        {
            header.OpenComponent<MudTh>(0);
            header.AddAttribute(1, "ChildContent", Localized("Actions"));
            header.CloseComponent();

            // AddSortableHeader uses two sequence slots per call, so the headers are numbered 2,
            // 4, 6 and 8 after the Actions header at 0 and 1.
            AddSortableHeader(header, 2, "Order");
            AddSortableHeader(header, 4, "Name");
            AddSortableHeader(header, 6, "QuestionCount");
            AddSortableHeader(header, 8, "CreationTime");
        }));
        // RowTemplate is a generic fragment, so context is the row's DTO and the menu and cells
        // read it directly.
        builder.AddAttribute(7, "RowTemplate", new RenderFragment<FaqSectionWithQuestionCountDto>(context => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "ChildContent", new RenderFragment(cell => BuildActionsMenu(cell, context)));
            row.CloseComponent();

            // AddDataCell uses three slots (sequence, +1 and +2), which places the cells at 2, 5,
            // 8 and 11 after the actions cell at 0 and 1.
            AddDataCell(row, 2, "Order", context.Order);
            AddDataCell(row, 5, "Name", context.Name);
            AddDataCell(row, 8, "QuestionCount", context.QuestionCount);
            AddDataCell(row, 11, "CreationTime", context.CreationTime);
        }));
        builder.AddAttribute(8, "PagerContent", new RenderFragment(pager =>
        {
            pager.OpenComponent<MudTablePager>(0);
            pager.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(9, value => _table = (MudTable<FaqSectionWithQuestionCountDto>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The sort label doubles as the localization key for the header text and as the string
    /// GetSortingString sends to the service.
    /// </summary>
    private void AddSortableHeader(RenderTreeBuilder builder, int sequence, string sortLabel)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", new RenderFragment(th =>
        {
            th.OpenComponent<MudTableSortLabel<FaqSectionWithQuestionCountDto>>(0);
            th.AddComponentParameter(1, "SortLabel", sortLabel);
            th.AddAttribute(2, "ChildContent", Localized(sortLabel));
            th.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The value arrives as an object and is written through AddContent, which renders its string
    /// form. DataLabel carries the localized column caption for the cell.
    /// </summary>
    private void AddDataCell(RenderTreeBuilder builder, int sequence, string label, object value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", L[label].Value);
        builder.AddAttribute(sequence + 2, "ChildContent", new RenderFragment(cell => cell.AddContent(0, value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each row's menu offers Edit and Manage questions only with update rights and Delete only
    /// with delete rights, while Copy widget code is always offered. Every callback closes over
    /// that row's context, so it acts on the clicked row.
    /// </summary>
    private void BuildActionsMenu(RenderTreeBuilder builder, FaqSectionWithQuestionCountDto context)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Icon", Icons.Material.Filled.MoreVert);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "AnchorOrigin", Origin.BottomLeft);
        builder.AddAttribute(4, "ChildContent", new RenderFragment(menu =>
        {
            if (HasUpdatePermission)
            {
                menu.OpenComponent<MudMenuItem>(0);
                menu.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialogAsync(context)));
                menu.AddAttribute(2, "ChildContent", Localized("Edit"));
                menu.CloseComponent();

                menu.OpenComponent<MudMenuItem>(3);
                menu.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToQuestions(context)));
                menu.AddAttribute(5, "ChildContent", Localized("ManageQuestions"));
                menu.CloseComponent();
            }

            if (HasDeletePermission)
            {
                menu.OpenComponent<MudMenuItem>(6);
                menu.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteDialogAsync(context)));
                menu.AddAttribute(8, "ChildContent", Localized("Delete"));
                menu.CloseComponent();
            }

            menu.OpenComponent<MudMenuItem>(9);
            menu.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyWidgetCodeAsync(context)));
            menu.AddAttribute(11, "ChildContent", Localized("CopyWidgetCode"));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The create dialog's fields write straight into NewEntity, and Save calls CreateEntityAsync.
    /// Clicking the backdrop does not close it, but the Escape key does, and the next open resets
    /// NewEntity anyway.
    /// </summary>
    private void BuildCreateDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(20);
        builder.AddComponentParameter(21, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(22, "Options", new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseOnEscapeKey = true
        });
        builder.AddAttribute(23, "TitleContent", new RenderFragment(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddAttribute(2, "ChildContent", Localized("NewFaq"));
            title.CloseComponent();
        }));
        builder.AddAttribute(24, "DialogContent", new RenderFragment(content =>
        {
            content.OpenComponent<MudForm>(0);
            content.AddAttribute(1, "ChildContent", new RenderFragment(form =>
            {
                form.OpenComponent<MudSelect<Guid>>(0);
                form.AddComponentParameter(1, "Margin", Margin.Dense);
                form.AddComponentParameter(2, "Label", $"{L["GroupName"]} *");
                // The initial value is the group preselected in OpenCreateDialogAsync. The items
                // come from Groups, so the choice is limited to the groups loaded at
                // initialization.
                form.AddComponentParameter(3, "Value", NewEntity.GroupId);
                form.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => NewEntity.GroupId = value));
                form.AddAttribute(5, "ChildContent", new RenderFragment(select =>
                {
                    foreach (var group in Groups)
                    {
                        select.OpenComponent<MudSelectItem<Guid>>(0);
                        select.AddComponentParameter(1, "Value", group.Id);
                        select.AddAttribute(2, "ChildContent", new RenderFragment(text => text.AddContent(0, group.Name)));
                        select.CloseComponent();
                    }
                }));
                form.CloseComponent();

                form.OpenComponent<MudTextField<string>>(6);
                form.AddComponentParameter(7, "Margin", Margin.Dense);
                form.AddComponentParameter(8, "Label", $"{L["Name"]} *");
                form.AddComponentParameter(9, "Required", true);
                form.AddComponentParameter(10, "Value", NewEntity.Name);
                form.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewEntity.Name = value));
                form.CloseComponent();

                form.OpenComponent<MudNumericField<int>>(12);
                form.AddComponentParameter(13, "Margin", Margin.Dense);
                form.AddComponentParameter(14, "Label", $"{L["Order"]} *");
                form.AddComponentParameter(15, "Value", NewEntity.Order);
                form.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => NewEntity.Order = value));
                form.CloseComponent();
            }));
            content.AddComponentReferenceCapture(2, value => _createForm = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(25, "DialogActions", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDialogAsync));
            actions.AddAttribute(2, "ChildContent", Localized("Cancel"));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(3);
            actions.AddComponentParameter(4, "Color", Color.Primary);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateEntityAsync));
            actions.AddAttribute(7, "ChildContent", Localized("Save"));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(26, value => _createDialog = (MudDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Mirrors the create dialog but binds to EditingEntity and saves through UpdateEntityAsync.
    /// Its 40 to 46 sequence range keeps it apart from the create dialog in the same builder.
    /// </summary>
    private void BuildEditDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(40);
        builder.AddComponentParameter(41, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(42, "Options", new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseOnEscapeKey = true
        });
        builder.AddAttribute(43, "TitleContent", new RenderFragment(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddAttribute(2, "ChildContent", Localized("Edit"));
            title.CloseComponent();
        }));
        builder.AddAttribute(44, "DialogContent", new RenderFragment(content =>
        {
            content.OpenComponent<MudForm>(0);
            content.AddAttribute(1, "ChildContent", new RenderFragment(form =>
            {
                form.OpenComponent<MudSelect<Guid>>(0);
                form.AddComponentParameter(1, "Margin", Margin.Dense);
                form.AddComponentParameter(2, "Label", $"{L["GroupName"]} *");
                // Starts at the group copied from the row in OpenEditDialogAsync.
                form.AddComponentParameter(3, "Value", EditingEntity.GroupId);
                form.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => EditingEntity.GroupId = value));
                form.AddAttribute(5, "ChildContent", new RenderFragment(select =>
                {
                    foreach (var group in Groups)
                    {
                        select.OpenComponent<MudSelectItem<Guid>>(0);
                        select.AddComponentParameter(1, "Value", group.Id);
                        select.AddAttribute(2, "ChildContent", new RenderFragment(text => text.AddContent(0, group.Name)));
                        select.CloseComponent();
                    }
                }));
                form.CloseComponent();

                form.OpenComponent<MudTextField<string>>(6);
                form.AddComponentParameter(7, "Margin", Margin.Dense);
                form.AddComponentParameter(8, "Label", $"{L["Name"]} *");
                form.AddComponentParameter(9, "Required", true);
                form.AddComponentParameter(10, "Value", EditingEntity.Name);
                form.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Name = value));
                form.CloseComponent();

                form.OpenComponent<MudNumericField<int>>(12);
                form.AddComponentParameter(13, "Margin", Margin.Dense);
                form.AddComponentParameter(14, "Label", $"{L["Order"]} *");
                form.AddComponentParameter(15, "Value", EditingEntity.Order);
                form.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => EditingEntity.Order = value));
                form.CloseComponent();
            }));
            content.AddComponentReferenceCapture(2, value => _editForm = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(45, "DialogActions", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditDialogAsync));
            actions.AddAttribute(2, "ChildContent", Localized("Cancel"));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(3);
            actions.AddComponentParameter(4, "Color", Color.Primary);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEntityAsync));
            actions.AddAttribute(7, "ChildContent", Localized("Save"));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(46, value => _editDialog = (MudDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The confirmation dialog sets no FullWidth or Escape option, unlike the form dialogs. Delete
    /// calls ConfirmDeleteAsync, and Cancel clears the selection through CloseDeleteDialogAsync.
    /// </summary>
    private void BuildDeleteDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(60);
        builder.AddComponentParameter(61, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(62, "Options", new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Large
        });
        builder.AddAttribute(63, "TitleContent", new RenderFragment(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddAttribute(2, "ChildContent", Localized("AreYouSure"));
            title.CloseComponent();
        }));
        builder.AddAttribute(64, "DialogContent", new RenderFragment(content =>
        {
            // The message is rendered only while a row is selected, since it needs the name. The
            // localizer formats that name into the FaqDeletionConfirmationMessage text.
            if (DeletingEntity != null)
            {
                content.OpenComponent<MudText>(0);
                content.AddAttribute(1, "ChildContent", new RenderFragment(text =>
                    text.AddContent(0, L["FaqDeletionConfirmationMessage", DeletingEntity.Name].Value)));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(65, "DialogActions", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialogAsync));
            actions.AddAttribute(2, "ChildContent", Localized("Cancel"));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(3);
            actions.AddComponentParameter(4, "Color", Color.Error);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            // The red Delete button goes through ConfirmDeleteAsync, which deletes, closes and
            // reloads in that order.
            actions.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteAsync));
            actions.AddAttribute(7, "ChildContent", Localized("Delete"));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(66, value => _deleteDialog = (MudDialog)value);
        builder.CloseComponent();
    }
}
