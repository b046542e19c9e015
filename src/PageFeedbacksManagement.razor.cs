/*
 * Serves an admin page that lists page feedback entries in a server-paged MudBlazor table, filters
 * them, and lets users with the right permissions view, edit, delete and configure notification
 * email addresses per entity type. OnInitializedAsync loads permission flags and the entity type
 * list first. Both drive which menu items, buttons and dialogs BuildRenderTree emits, and which
 * options the filters and settings rows show. The table pulls each page through ServerReload,
 * which turns the string-based SearchInput into the nullable filters on GetListInput. Dialogs are
 * captured by reference when rendered and opened by the async handlers. The edit and view dialogs
 * share SelectedPageFeedbackDto, and delete passes its target through _itemToDelete.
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
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.Abp.ObjectMapping;
using Volo.CmsKit.Admin.PageFeedbacks;
using Volo.CmsKit.PageFeedbacks;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// The page answers at both routes, with or without a leading culture segment, which binds to
/// Culture. The class-level policy only grants entry; update, delete and settings rights are
/// checked separately in SetPermissionsAsync.
/// </summary>
[Route("/{culture}/Cms/PageFeedbacks")]
[Route("/Cms/PageFeedbacks")]
[Authorize("CmsKit.PageFeedback")]
public class PageFeedbacksManagement : CmsKitProMudBlazorComponentBase
{
    private const string SearchIcon = Icons.Material.Filled.Search;
    private const string MailIcon = Icons.Material.Filled.Mail;
    private const string MoreVertIcon = Icons.Material.Filled.MoreVert;
    private const string ThumbUpIcon = Icons.Material.Filled.ThumbUp;
    private const string ThumbDownIcon = Icons.Material.Filled.ThumbDown;
    private const string CheckIcon = Icons.Material.Filled.Check;

    /// <summary>
    /// Localization keys for the header cells, rendered in this order by BuildTable; BuildRow adds
    /// its seven cells in the same order, so the two must change together.
    /// </summary>
    private static readonly string[] TableColumns = { "Actions", "EntityType", "EntityId", "URL", "IsUseful", "IsHandled", "CreationTime" };

    [Parameter]
    public string Culture { get; set; }

	[Inject]
	protected IPageFeedbackAdminAppService PageFeedbackAdminAppService { get; set; }

	/// <summary>
	/// Carries filters, paging and sorting to GetListAsync. Url and EntityId are bound straight
	/// from the filter text fields, while EntityType, IsUseful and IsHandled are overwritten from
	/// SearchInput on every reload.
	/// </summary>
	protected GetPageFeedbackListInput GetListInput { get; set; } = new GetPageFeedbackListInput();
	/// <summary>
	/// Holds the select values as strings so the sentinel NullSelectionValue can mean "no filter";
	/// ServerReload converts them.
	/// </summary>
	protected SearchViewModel SearchInput { get; set; } = new SearchViewModel();
	/// <summary>
	/// Filled once in OnInitializedAsync and reused for the entity type filter options and for the
	/// rows of the settings dialog.
	/// </summary>
	protected List<string> EntityTypes { get; set; } = new List<string>();

	/// <summary>
	/// Shared by the edit and view dialogs and replaced by each Open*DialogAsync call; the edit
	/// dialog's inputs write into it directly, and UpdatePageFeedbackAsync maps it for saving.
	/// </summary>
	protected PageFeedbackDto SelectedPageFeedbackDto { get; set; } = new PageFeedbackDto();
	/// <summary>
	/// One entry per known entity type, rebuilt each time the settings dialog opens; the row with a
	/// null EntityType is kept apart in DefaultSetting and appended again on save.
	/// </summary>
	protected List<UpdatePageFeedbackSettingDto> SettingDtos { get; set; } = new List<UpdatePageFeedbackSettingDto>();
	protected UpdatePageFeedbackSettingDto DefaultSetting { get; set; } = new UpdatePageFeedbackSettingDto();

    /// <summary>
    /// These stay false until SetPermissionsAsync completes, so any render before then shows none
    /// of the gated buttons, menu items or dialogs.
    /// </summary>
    protected bool HasUpdatePermission { get; set; }
	protected bool HasDeletePermission { get; set; }
	protected bool HasSettingsPermission { get; set; }

    /// <summary>
    /// Assigned by the reference captures in BuildTable and AddDialog. They are null before the
    /// first render, and a permission-gated dialog that is never rendered leaves its field null,
    /// hence the null checks before every call.
    /// </summary>
    private MudTable<PageFeedbackDto> Table;
    private MudDialog EditDialog;
    private MudDialog ViewDialog;
    private MudDialog DeleteDialog;
    private MudDialog SettingsDialog;

    /// <summary>
    /// Permissions are resolved before the entity types load, and both are in place before the
    /// filters and settings rows use them.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        EntityTypes = await PageFeedbackAdminAppService.GetEntityTypesAsync();
    }

    protected virtual async Task SetPermissionsAsync()
    {
        HasUpdatePermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.PageFeedback.Update");

        HasDeletePermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.PageFeedback.Delete");

        HasSettingsPermission = await AuthorizationService
            .IsGrantedAsync("CmsKit.PageFeedback.Settings");
    }

    /// <summary>
    /// Called by MudTable whenever it needs a page, including after ReloadServerData. The sentinel
    /// becomes null (no filter), "True" becomes true and any other value false. Paging is
    /// zero-based: page 2 with page size 10 gives SkipCount 20 and MaxResultCount 10.
    /// </summary>
    private async Task<TableData<PageFeedbackDto>> ServerReload(TableState state, CancellationToken token)
	{
		GetListInput.EntityType = SearchInput.EntityType == SearchViewModel.NullSelectionValue ? null : SearchInput.EntityType;
		GetListInput.IsUseful = SearchInput.IsUseful == SearchViewModel.NullSelectionValue ? null : SearchInput.IsUseful == "True";
		GetListInput.IsHandled = SearchInput.IsHandled == SearchViewModel.NullSelectionValue ? null : SearchInput.IsHandled == "True";

		GetListInput.SkipCount = state.Page * state.PageSize;
		GetListInput.MaxResultCount = state.PageSize;
		GetListInput.Sorting = GetSorting(state);

		// The long TotalCount from the paged result is cast to int for the table's pager.
		var result = await PageFeedbackAdminAppService.GetListAsync(GetListInput);
		return new TableData<PageFeedbackDto>
		{
			TotalItems = (int)result.TotalCount,
			Items = result.Items,
		};
	}

	/// <summary>
	/// Returns null when there is no sort label or no direction. Otherwise the label alone means
	/// ascending, and descending appends " DESC", e.g. label "CreationTime" descending gives
	/// "CreationTime DESC".
	/// </summary>
	private static string GetSorting(TableState state)
	{
		if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
		{
			return null;
		}

		return state.SortDirection == SortDirection.Descending ? $"{state.SortLabel} DESC" : state.SortLabel;
	}

	/// <summary>
	/// Filter edits only change state; nothing is queried until this reload makes the table call
	/// ServerReload with the current values. Table is null before the first render, so the call is
	/// skipped then.
	/// </summary>
	protected virtual async Task SearchPageFeedbacksAsync()
	{
		if (Table != null)
		{
			await InvokeAsync(() => Table.ReloadServerData());
		}
	}

	/// <summary>
	/// Keeps the first 128 characters and appends "...", so a 200-character URL shows as 131
	/// characters and one of 128 or fewer is unchanged. BuildRow only calls it for non-blank URLs.
	/// </summary>
	protected static string TruncateUrl(string url)
	{
		const int maxLength = 128;
		return url.Length > maxLength ? url.Substring(0, maxLength) + "..." : url;
	}

	/// <summary>
	/// The dialog works on the DTO returned by GetAsync for this id, not on the table row instance.
	/// On failure the error goes to HandleErrorAsync and the dialog is not shown. Without update
	/// permission EditDialog stays null, so the DTO is loaded but nothing opens.
	/// </summary>
	protected virtual async Task OpenEditDialogAsync(Guid id)
	{
		try
		{
			SelectedPageFeedbackDto = await PageFeedbackAdminAppService.GetAsync(id);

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
	/// The mapped input includes the IsHandled and AdminNote values edited in the dialog. The
	/// dialog closes and the table reloads only after UpdateAsync succeeds; on an exception the
	/// dialog stays open with the user's edits.
	/// </summary>
	protected virtual async Task UpdatePageFeedbackAsync()
	{
		try
		{
			var input = ObjectMapper.Map<PageFeedbackDto, UpdatePageFeedbackDto>(SelectedPageFeedbackDto);

			await PageFeedbackAdminAppService.UpdateAsync(SelectedPageFeedbackDto.Id, input);
			await CloseEditDialogAsync();

			if (Table != null)
			{
				await InvokeAsync(() => Table.ReloadServerData());
			}
		}
		catch (Exception ex)
		{
			await HandleErrorAsync(ex);
		}
	}

	/// <summary>
	/// Same load-then-show sequence as the edit dialog, but the view dialog is always rendered, so
	/// it opens for every user who reaches the page.
	/// </summary>
	protected virtual async Task OpenViewDialogAsync(Guid id)
	{
		try
		{
			SelectedPageFeedbackDto = await PageFeedbackAdminAppService.GetAsync(id);

			if (ViewDialog != null)
			{
				await InvokeAsync(() => ViewDialog.ShowAsync());
			}
		}
		catch (Exception ex)
		{
			await HandleErrorAsync(ex);
		}
	}

	protected virtual async Task CloseViewDialogAsync()
	{
		if (ViewDialog != null)
		{
			await InvokeAsync(() => ViewDialog.CloseAsync());
		}
	}

	/// <summary>
	/// Set when the delete confirmation opens and cleared when it closes; DeletePageFeedbackAsync
	/// acts only while it is set.
	/// </summary>
	private PageFeedbackDto _itemToDelete;
    protected virtual async Task OpenDeleteDialogAsync(PageFeedbackDto entity)
	{
		_itemToDelete = entity;

		if (DeleteDialog != null)
		{
			await InvokeAsync(() => DeleteDialog.ShowAsync());
		}
	}

	protected virtual async Task CloseDeleteDialogAsync()
	{
		_itemToDelete = null;

		if (DeleteDialog != null)
		{
			await InvokeAsync(() => DeleteDialog.CloseAsync());
		}
	}

	/// <summary>
	/// The early return covers a confirm with no pending item. After a successful delete,
	/// CloseDeleteDialogAsync clears _itemToDelete before the table reloads. On failure the item is
	/// kept so the user can try again.
	/// </summary>
	protected virtual async Task DeletePageFeedbackAsync()
	{
		if (_itemToDelete == null)
		{
			return;
		}

		try
		{
			await PageFeedbackAdminAppService.DeleteAsync(_itemToDelete.Id);
			await CloseDeleteDialogAsync();

			if (Table != null)
			{
				await InvokeAsync(() => Table.ReloadServerData());
			}
		}
		catch (Exception ex)
		{
			await HandleErrorAsync(ex);
		}
	}

	/// <summary>
	/// The stored entry with a null EntityType becomes DefaultSetting, or a blank one if there is
	/// none. Each known entity type takes the first stored entry with a matching type, or a new
	/// one. Example: EntityTypes [A, B] with stored entries for the default and A gives SettingDtos
	/// [stored A, new B]. Stored entries for types missing from EntityTypes are neither shown nor
	/// part of the list UpdateSettingsAsync sends.
	/// </summary>
	protected virtual async Task OpenSettingsDialogAsync()
	{
		try
		{
			// Clearing first keeps a reopened dialog from stacking a second set of rows on the
			// previous ones.
			SettingDtos.Clear();

			var storedSettings = ObjectMapper.Map<List<PageFeedbackSettingDto>, List<UpdatePageFeedbackSettingDto>>(await PageFeedbackAdminAppService.GetSettingsAsync());
			DefaultSetting = storedSettings.FirstOrDefault(x => x.EntityType == null) ?? new UpdatePageFeedbackSettingDto();

			foreach (var entityType in EntityTypes)
			{
				SettingDtos.Add(storedSettings.FirstOrDefault(x => x.EntityType == entityType) ?? new UpdatePageFeedbackSettingDto { EntityType = entityType });
			}

			if (SettingsDialog != null)
			{
				await InvokeAsync(() => SettingsDialog.ShowAsync());
			}
		}
		catch (Exception ex)
		{
			await HandleErrorAsync(ex);
		}
	}

	protected virtual async Task CloseSettingsDialogAsync()
	{
		if (SettingsDialog != null)
		{
			await InvokeAsync(() => SettingsDialog.CloseAsync());
		}
	}

	/// <summary>
	/// Sends the per-type settings followed by the default one. The dialog closes only if the
	/// update succeeds, so a failed save leaves the entered addresses in place.
	/// </summary>
	protected virtual async Task UpdateSettingsAsync()
	{
		try
		{
			var settings = SettingDtos.Append(DefaultSetting).ToList();
			await PageFeedbackAdminAppService.UpdateSettingsAsync(new UpdatePageFeedbackSettingsInput(settings));
			await CloseSettingsDialogAsync();
		}
		catch (Exception ex)
		{
			await HandleErrorAsync(ex);
		}
	}

    /// <summary>
    /// Sequence numbers are fixed per position, and the permission-gated blocks use their own
    /// numbers, so Blazor's diffing stays aligned when a gated block appears or disappears. Each
    /// dialog is wrapped in a region by AddDialog, so numbers inside the helpers can restart at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["PageFeedbacks"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)BuildFilters);
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // The mail settings button and its dialog share the same permission, so
        // OpenSettingsDialogAsync is only reachable when SettingsDialog can exist.
        if (HasSettingsPermission)
        {
            builder.OpenComponent<MudStack>(4);
            builder.AddComponentParameter(5, "Row", true);
            builder.AddComponentParameter(6, "Justify", Justify.FlexEnd);
            builder.AddComponentParameter(7, "Class", "mt-4 mb-2");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(0);
                stack.AddComponentParameter(1, "Variant", Variant.Filled);
                stack.AddComponentParameter(2, "Color", Color.Primary);
                stack.AddComponentParameter(3, "StartIcon", MailIcon);
                stack.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettingsDialogAsync));
                stack.AddAttribute(5, "ChildContent", TextFragment(L["MailSettings"]));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCard>(10);
        builder.AddComponentParameter(11, "Class", "mt-4");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)BuildTable);
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // The edit and delete dialogs are rendered only with their permissions, matching the menu
        // items BuildRow offers. The view dialog is always rendered.
        if (HasUpdatePermission)
        {
            AddDialog(builder, 20,
                new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.Medium, FullWidth = true, CloseOnEscapeKey = true },
                L["Edit"], BuildEditDialogContent, BuildEditDialogActions, dialog => EditDialog = dialog);
        }

        AddDialog(builder, 21,
            new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.Medium, FullWidth = true, CloseOnEscapeKey = true },
            L["Detail"], BuildViewDialogContent, BuildViewDialogActions, dialog => ViewDialog = dialog);

        if (HasDeletePermission)
        {
            AddDialog(builder, 22,
                new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.Small },
                L["AreYouSure"], BuildDeleteDialogContent, BuildDeleteDialogActions, dialog => DeleteDialog = dialog);
        }

        if (HasSettingsPermission)
        {
            AddDialog(builder, 23,
                new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.Large, FullWidth = true, CloseOnEscapeKey = true },
                L["MailSettings"], BuildSettingsDialogContent, BuildSettingsDialogActions, dialog => SettingsDialog = dialog);
        }
    }

    /// <summary>
    /// The select filters write to SearchInput and the text filters write straight into
    /// GetListInput. The last grid item is the Search button, aligned to the bottom of the row by
    /// its extra CSS class.
    /// </summary>
    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "align-items-end");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            AddFilterItem(grid, item => AddFilterSelect(item, L["IsHandled"], SearchInput.IsHandled, value => SearchInput.IsHandled = value, AddYesNoOptions));
            AddFilterItem(grid, item => AddFilterSelect(item, L["IsUseful"], SearchInput.IsUseful, value => SearchInput.IsUseful = value, AddYesNoOptions));
            AddFilterItem(grid, item => AddFilterTextField(item, L["URL"], GetListInput.Url, value => GetListInput.Url = value));
            AddFilterItem(grid, item => AddFilterSelect(item, L["EntityType"], SearchInput.EntityType, value => SearchInput.EntityType = value, AddEntityTypeOptions));
            AddFilterItem(grid, item => AddFilterTextField(item, L["EntityId"], GetListInput.EntityId, value => GetListInput.EntityId = value));
            AddFilterItem(grid, item =>
            {
                item.OpenComponent<MudButton>(0);
                item.AddComponentParameter(1, "Variant", Variant.Filled);
                item.AddComponentParameter(2, "Color", Color.Primary);
                item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchPageFeedbacksAsync));
                item.AddComponentParameter(4, "StartIcon", SearchIcon);
                item.AddComponentParameter(5, "FullWidth", true);
                item.AddAttribute(6, "ChildContent", TextFragment(L["Search"]));
                item.CloseComponent();
            }, "d-flex align-end");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each filter takes the full width on extra-small screens, half on small and 2 of 12 columns
    /// from medium up, so the five filters and the button fill one row. The optional CSS class is
    /// added only when given.
    /// </summary>
    private static void AddFilterItem(RenderTreeBuilder builder, RenderFragment content, string cssClass = null)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddComponentParameter(3, "md", 2);
        if (cssClass != null)
        {
            builder.AddComponentParameter(4, "Class", cssClass);
        }
        builder.AddAttribute(5, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Value plus ValueChanged stand in for two-way binding. The lambda updates the page state, and
    /// the EventCallback created with this re-renders the component afterwards.
    /// </summary>
    private void AddFilterSelect(RenderTreeBuilder builder, string label, string value, Action<string> valueChanged, RenderFragment options)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Margin", Margin.Dense);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddAttribute(5, "ChildContent", options);
        builder.CloseComponent();
    }

    private void AddFilterTextField(RenderTreeBuilder builder, string label, string value, Action<string> valueChanged)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Margin", Margin.Dense);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// "True" and "False" are the exact strings ServerReload compares against; the sentinel entry
    /// shown as "-" clears the filter.
    /// </summary>
    private void AddYesNoOptions(RenderTreeBuilder builder)
    {
        AddSelectItem(builder, SearchViewModel.NullSelectionValue, "-");
        AddSelectItem(builder, "True", L["Yes"]);
        AddSelectItem(builder, "False", L["No"]);
    }

    /// <summary>
    /// The sentinel entry comes first; each entity type then appears with its raw name as both
    /// value and text.
    /// </summary>
    private void AddEntityTypeOptions(RenderTreeBuilder builder)
    {
        AddSelectItem(builder, SearchViewModel.NullSelectionValue, "-");
        foreach (var entityType in EntityTypes)
        {
            AddSelectItem(builder, entityType, entityType);
        }
    }

    private static void AddSelectItem(RenderTreeBuilder builder, string value, string text)
    {
        builder.OpenComponent<MudSelectItem<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    }

    /// <summary>
    /// Supplying ServerData makes the table fetch every page through ServerReload. The reference
    /// capture fills Table, which the search, update and delete handlers use to force a reload.
    /// </summary>
    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<PageFeedbackDto>>(0);
        builder.AddComponentParameter(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<PageFeedbackDto>>>(ServerReload));
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Bordered", true);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddAttribute(6, "HeaderContent", (RenderFragment)(header =>
        {
            foreach (var column in TableColumns)
            {
                header.OpenComponent<MudTh>(0);
                header.AddAttribute(1, "ChildContent", TextFragment(L[column]));
                header.CloseComponent();
            }
        }));
        builder.AddAttribute(7, "RowTemplate", (RenderFragment<PageFeedbackDto>)BuildRow);
        builder.AddAttribute(8, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(0);
            pager.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(9, reference => Table = (MudTable<PageFeedbackDto>)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one row per DTO, with cells in TableColumns order. The closures capture this row's
    /// DTO: view and edit reload it by id, while delete keeps the DTO itself. View is always
    /// offered; edit and delete only with their permissions.
    /// </summary>
    private RenderFragment BuildRow(PageFeedbackDto context) => row =>
    {
        AddCell(row, cell =>
        {
            cell.OpenComponent<MudMenu>(0);
            cell.AddComponentParameter(1, "Icon", MoreVertIcon);
            cell.AddComponentParameter(2, "Dense", true);
            cell.AddComponentParameter(3, "AnchorOrigin", Origin.BottomLeft);
            cell.AddAttribute(4, "ChildContent", (RenderFragment)(menu =>
            {
                AddMenuItem(menu, L["View"], () => OpenViewDialogAsync(context.Id));
                if (HasUpdatePermission)
                {
                    AddMenuItem(menu, L["Edit"], () => OpenEditDialogAsync(context.Id));
                }
                if (HasDeletePermission)
                {
                    AddMenuItem(menu, L["Delete"], () => OpenDeleteDialogAsync(context));
                }
            }));
            cell.CloseComponent();
        });
        AddCell(row, cell => cell.AddContent(0, context.EntityType));
        AddCell(row, cell => cell.AddContent(0, context.EntityId));
        // The URL cell stays empty for a blank URL. Otherwise it opens the full URL in a new tab
        // and shows the truncated form.
        AddCell(row, cell =>
        {
            if (!string.IsNullOrWhiteSpace(context.Url))
            {
                cell.OpenComponent<MudLink>(0);
                cell.AddComponentParameter(1, "Href", context.Url);
                cell.AddComponentParameter(2, "Target", "_blank");
                cell.AddAttribute(3, "ChildContent", TextFragment(TruncateUrl(context.Url)));
                cell.CloseComponent();
            }
        });
        // A useful entry shows a primary thumbs-up; a not-useful one shows a thumbs-down at 25%
        // opacity.
        AddCell(row, cell =>
        {
            if (context.IsUseful)
            {
                AddIcon(cell, ThumbUpIcon, Color.Primary);
            }
            else
            {
                AddIcon(cell, ThumbDownIcon, Color.Default, "opacity: 0.25");
            }
        });
        // Only handled entries show a check; unhandled rows leave the cell empty.
        AddCell(row, cell =>
        {
            if (context.IsHandled)
            {
                AddIcon(cell, CheckIcon, Color.Success);
            }
        });
        AddCell(row, cell => cell.AddContent(0, context.CreationTime));
    };

    private static void AddCell(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", content);
        builder.CloseComponent();
    }

    private void AddMenuItem(RenderTreeBuilder builder, string text, Func<Task> onClick)
    {
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(2, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    }

    private static void AddIcon(RenderTreeBuilder builder, string icon, Color color, string style = null)
    {
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Size", Size.Small);
        if (style != null)
        {
            builder.AddComponentParameter(4, "Style", style);
        }
        builder.CloseComponent();
    }

    private static void AddDialog(RenderTreeBuilder builder, int sequence, DialogOptions options, string title,
        RenderFragment content, RenderFragment actions, Action<MudDialog> capture)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(2, "Options", options);
        builder.AddAttribute(3, "TitleContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenComponent<MudText>(0);
            titleBuilder.AddComponentParameter(1, "Typo", Typo.h6);
            titleBuilder.AddAttribute(2, "ChildContent", TextFragment(title));
            titleBuilder.CloseComponent();
        }));
        builder.AddAttribute(4, "DialogContent", content);
        builder.AddAttribute(5, "DialogActions", actions);
        builder.AddComponentReferenceCapture(6, reference => capture((MudDialog)reference));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Only IsHandled and AdminNote are editable, and their ValueChanged handlers write straight
    /// into SelectedPageFeedbackDto. Cancel just closes, so unsaved edits remain on that DTO until
    /// the next open reloads it.
    /// </summary>
    private void BuildEditDialogContent(RenderTreeBuilder builder)
    {
        // The creation time is formatted with the current UI culture.
        AddReadOnlyTextField(builder, L["CreationTime"], SelectedPageFeedbackDto.CreationTime.ToString(Thread.CurrentThread.CurrentUICulture));
        AddReadOnlyTextField(builder, L["EntityType"], SelectedPageFeedbackDto.EntityType);
        AddReadOnlyTextField(builder, L["EntityId"], SelectedPageFeedbackDto.EntityId);
        AddReadOnlyTextField(builder, L["URL"], SelectedPageFeedbackDto.Url);
        AddReadOnlyCheckBox(builder, L["IsUseful"], SelectedPageFeedbackDto.IsUseful);
        AddReadOnlyTextField(builder, L["UserNote"], SelectedPageFeedbackDto.UserNote, 4);

        builder.OpenComponent<MudCheckBox<bool>>(10);
        builder.AddComponentParameter(11, "Color", Color.Primary);
        builder.AddComponentParameter(12, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(13, "Label", L["IsHandled"].Value);
        builder.AddComponentParameter(14, "Value", SelectedPageFeedbackDto.IsHandled);
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => SelectedPageFeedbackDto.IsHandled = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(20);
        builder.AddComponentParameter(21, "Margin", Margin.Dense);
        builder.AddComponentParameter(22, "Label", L["AdminNote"].Value);
        builder.AddComponentParameter(23, "Lines", 4);
        builder.AddComponentParameter(24, "Placeholder", L["AdminNote"].Value);
        builder.AddComponentParameter(25, "Value", SelectedPageFeedbackDto.AdminNote);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedPageFeedbackDto.AdminNote = value));
        builder.CloseComponent();
    }

    private void BuildEditDialogActions(RenderTreeBuilder builder)
    {
        AddDialogButton(builder, L["Cancel"], CloseEditDialogAsync);
        AddDialogButton(builder, L["Save"], UpdatePageFeedbackAsync, Color.Primary);
    }

    /// <summary>
    /// Shows every field disabled, including IsHandled and AdminNote, so nothing here can change
    /// the selected entry.
    /// </summary>
    private void BuildViewDialogContent(RenderTreeBuilder builder)
    {
        AddReadOnlyTextField(builder, L["CreationTime"], SelectedPageFeedbackDto.CreationTime.ToString(Thread.CurrentThread.CurrentUICulture));
        AddReadOnlyTextField(builder, L["EntityType"], SelectedPageFeedbackDto.EntityType);
        AddReadOnlyTextField(builder, L["EntityId"], SelectedPageFeedbackDto.EntityId);
        AddReadOnlyTextField(builder, L["URL"], SelectedPageFeedbackDto.Url);
        AddReadOnlyCheckBox(builder, L["IsUseful"], SelectedPageFeedbackDto.IsUseful);
        AddReadOnlyTextField(builder, L["UserNote"], SelectedPageFeedbackDto.UserNote, 4);
        AddReadOnlyCheckBox(builder, L["IsHandled"], SelectedPageFeedbackDto.IsHandled);
        AddReadOnlyTextField(builder, L["AdminNote"], SelectedPageFeedbackDto.AdminNote, 4);
    }

    private void BuildViewDialogActions(RenderTreeBuilder builder)
    {
        AddDialogButton(builder, L["Close"], CloseViewDialogAsync);
    }

    /// <summary>
    /// The confirmation text is generic; the target is whatever OpenDeleteDialogAsync stored in
    /// _itemToDelete.
    /// </summary>
    private void BuildDeleteDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "ChildContent", TextFragment(L["PageFeedbackDeletionConfirmationMessage"]));
        builder.CloseComponent();
    }

    private void BuildDeleteDialogActions(RenderTreeBuilder builder)
    {
        AddDialogButton(builder, L["Cancel"], CloseDeleteDialogAsync);
        AddDialogButton(builder, L["Delete"], DeletePageFeedbackAsync, Color.Error);
    }

    /// <summary>
    /// An explanatory line sits above a simple table built by BuildSettingsTable.
    /// </summary>
    private void BuildSettingsDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", "mb-4");
        builder.AddAttribute(2, "ChildContent", TextFragment(L["EmailAddresses:Info"]));
        builder.CloseComponent();

        builder.OpenComponent<MudSimpleTable>(3);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Bordered", true);
        builder.AddComponentParameter(6, "Hover", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildSettingsTable);
        builder.CloseComponent();
    }

    /// <summary>
    /// The first body row edits DefaultSetting and carries the fallback note. Each following row is
    /// bound to one SettingDtos entry through its closure, so typing changes that object in place,
    /// which UpdateSettingsAsync later sends.
    /// </summary>
    private void BuildSettingsTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "thead");
        builder.OpenElement(1, "tr");
        builder.OpenElement(2, "th");
        builder.AddContent(3, L["EntityType"].Value);
        builder.CloseElement();
        builder.OpenElement(4, "th");
        builder.AddContent(5, L["EmailAddresses"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "tbody");
        builder.OpenElement(11, "tr");
        builder.OpenElement(12, "td");
        builder.AddContent(13, L["Default"].Value);
        builder.CloseElement();
        builder.OpenElement(14, "td");
        AddEmailAddressesField(builder, DefaultSetting.EmailAddresses, value => DefaultSetting.EmailAddresses = value);
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.button);
        builder.AddComponentParameter(17, "Color", Color.Secondary);
        builder.AddAttribute(18, "ChildContent", TextFragment(L["FallBackEmailAddressInfo"]));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        foreach (var setting in SettingDtos)
        {
            builder.OpenElement(20, "tr");
            builder.OpenElement(21, "td");
            builder.AddContent(22, setting.EntityType);
            builder.CloseElement();
            builder.OpenElement(23, "td");
            AddEmailAddressesField(builder, setting.EmailAddresses, value => setting.EmailAddresses = value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// MaxLength caps the input at PageFeedbackConst.MaxEmailAddressesLength.
    /// </summary>
    private void AddEmailAddressesField(RenderTreeBuilder builder, string value, Action<string> valueChanged)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Placeholder", L["PageFeedback:Settings:EmailAddresses:Placeholder"].Value);
        builder.AddComponentParameter(2, "MaxLength", PageFeedbackConst.MaxEmailAddressesLength);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }

    private void BuildSettingsDialogActions(RenderTreeBuilder builder)
    {
        AddDialogButton(builder, L["Cancel"], CloseSettingsDialogAsync);
        AddDialogButton(builder, L["Save"], UpdateSettingsAsync, Color.Primary);
    }

    /// <summary>
    /// Passing a color gives a filled button in that color, used for Save and Delete. Without one
    /// the button keeps MudButton's default look, used for Cancel and Close.
    /// </summary>
    private void AddDialogButton(RenderTreeBuilder builder, string text, Func<Task> onClick, Color? color = null)
    {
        builder.OpenComponent<MudButton>(0);
        if (color.HasValue)
        {
            builder.AddComponentParameter(1, "Color", color.Value);
            builder.AddComponentParameter(2, "Variant", Variant.Filled);
        }
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "ChildContent", TextFragment(text));
        builder.CloseComponent();
    }

    /// <summary>
    /// Disabled makes the field read-only. Lines is set only when given, as for the multi-line note
    /// fields.
    /// </summary>
    private static void AddReadOnlyTextField(RenderTreeBuilder builder, string label, string value, int? lines = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Margin", Margin.Dense);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "Label", label);
        if (lines.HasValue)
        {
            builder.AddComponentParameter(4, "Lines", lines.Value);
        }
        builder.AddComponentParameter(5, "Disabled", true);
        builder.CloseComponent();
    }

    /// <summary>
    /// A disabled checkbox used to display a boolean without letting the user change it.
    /// </summary>
    private static void AddReadOnlyCheckBox(RenderTreeBuilder builder, string label, bool value)
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "Label", label);
        builder.AddComponentParameter(5, "Disabled", true);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a string as a fragment so it can be passed wherever a ChildContent fragment is
    /// expected.
    /// </summary>
    private static RenderFragment TextFragment(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Holds the filter select values as strings, starting at the sentinel, so the first load
    /// applies no entity type, usefulness or handled filter.
    /// </summary>
    public class SearchViewModel
    {
        public const string NullSelectionValue = "empty_value";

        public string EntityType { get; set; } = NullSelectionValue;

        public string IsUseful { get; set; } = NullSelectionValue;

        public string IsHandled { get; set; } = NullSelectionValue;
    }
}
