/*
 * Provides an admin page for polls. It lists polls in a server-paged, sortable MudBlazor table,
 * and its modal dialogs create, edit and delete polls and show vote results. The create and edit
 * dialogs share one working option list, PollOptions, and each keeps its own set of nullable date
 * fields; these are copied into the request DTO only when Save is pressed. Permission flags are
 * read once during initialization, and they decide which buttons, row menu items and dialogs are
 * rendered at all. The render tree is built in code, and the dialog and table references it
 * captures are what the Open, Close and save methods act on; after every successful save or delete
 * the table reloads through ServerReload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.Abp.Guids;
using Volo.Abp.MudBlazorUI;
using Volo.Abp.MudBlazorUI.Components.ObjectExtending;
using Volo.CmsKit.Admin.Polls;
using Volo.CmsKit.Localization;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// The class-level policy gates the whole page; the separate create, update and delete permissions
/// are checked later in SetPermissionsAsync. The page answers both with and without a leading
/// culture segment.
/// </summary>
[Authorize("CmsKit.Poll")]
[Route("/Cms/Polls")]
[Route("/{culture}/Cms/Polls")]
public class PollManagement : CmsKitProMudBlazorComponentBase
{
    private const string SearchIcon = Icons.Material.Filled.Search;
    private const string MoreIcon = Icons.Material.Filled.MoreVert;
    private const string AddIcon = Icons.Material.Filled.Add;
    private const string ArrowUpIcon = Icons.Material.Filled.ArrowUpward;
    private const string ArrowDownIcon = Icons.Material.Filled.ArrowDownward;
    private const string DeleteIcon = Icons.Material.Filled.Delete;
    /// <summary>
    /// Shared by all six date pickers in the two dialogs; it shows minutes, so seconds are neither
    /// displayed nor entered.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm";

    /// <summary>
    /// Filled from the {culture} segment of the second route, and left null when the page is
    /// reached through /Cms/Polls.
    /// </summary>
    [Parameter]
    public string Culture { get; set; }

    /// <summary>
    /// Every server call on the page goes through this service: list, get, create, update, delete,
    /// results and widget lookup.
    /// </summary>
    [Inject]
    protected IPollAdminAppService AppService { get; set; }

    /// <summary>
    /// Gives each option added in the dialogs an Id on the client, before the poll itself is sent
    /// to the server.
    /// </summary>
    [Inject]
    protected IGuidGenerator GuidGenerator { get; set; }

    /// <summary>
    /// Used only by CopyWidgetCodeAsync, to reach the browser clipboard.
    /// </summary>
    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// Passed to the localizer helper used by the extension-property blocks; the rest of the page
    /// text goes through the inherited L.
    /// </summary>
    [Inject]
    protected IStringLocalizer<CmsKitResource> CmsKitLocalizer { get; set; }

    /// <summary>
    /// All three flags start false, so any render that happens before SetPermissionsAsync finishes
    /// hides the New button, the Edit and Delete menu items and the matching dialogs.
    /// </summary>
    protected bool HasCreatePermission { get; set; }
    protected bool HasUpdatePermission { get; set; }
    protected bool HasDeletePermission { get; set; }

    /// <summary>
    /// OpenCreateDialogAsync replaces this with a fresh DTO on every open; the initial instance
    /// lets the create tab render before the dialog is first opened.
    /// </summary>
    protected CreatePollDto NewEntity { get; set; } = new CreatePollDto();
    /// <summary>
    /// OpenEditDialogAsync replaces this with a mapped copy of the selected poll; the id travels
    /// separately in EditingEntityId because UpdateAsync takes it as its own argument.
    /// </summary>
    protected UpdatePollDto EditingEntity { get; set; } = new UpdatePollDto();
    protected Guid EditingEntityId { get; set; }

    /// <summary>
    /// Fed into the Widget select of both dialogs; GetWidgetsAsync reloads it each time one of them
    /// opens.
    /// </summary>
    protected IReadOnlyList<PollWidgetDto> Widgets { get; set; } = Array.Empty<PollWidgetDto>();

    /// <summary>
    /// Bound to the new-option text field in both options tabs; AddNewOptionsAsync consumes it and
    /// resets it to empty.
    /// </summary>
    protected string NewOption { get; set; }
    /// <summary>
    /// Working option list shared by the create and edit dialogs. The add, move and remove helpers
    /// expect Order values to run 1..n without gaps; removing Order 2 from 1,2,3, for example,
    /// leaves 1,2. The list reaches a DTO only when Save is pressed.
    /// </summary>
    protected List<PollOptionDto> PollOptions { get; set; } = new();

    /// <summary>
    /// Set by OpenResultDialogAsync and read by the result dialog; it keeps the last fetched result
    /// until the next fetch succeeds.
    /// </summary>
    protected GetResultDto PollResultDetails { get; set; } = new();

    /// <summary>
    /// Built in OnInitializedAsync and handed to both extension-property blocks as their LH
    /// parameter.
    /// </summary>
    protected AbpMudBlazorMessageLocalizerHelper<CmsKitResource> _localizerHelper;

    /// <summary>
    /// Builds the localizer helper before the first await, so it already exists for any render that
    /// happens while the permission checks are still running.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _localizerHelper =
            new AbpMudBlazorMessageLocalizerHelper<CmsKitResource>(
                CmsKitLocalizer);

        await SetPermissionsAsync();
    }

    /// <summary>
    /// Makes three checks one after another against the policy names; the flags control rendering
    /// only, and the page's own authorization policy still applies.
    /// </summary>
    protected virtual async Task SetPermissionsAsync()
    {
        HasCreatePermission =
            await AuthorizationService.IsGrantedAsync(
                "CmsKit.Poll.Create");

        HasUpdatePermission =
            await AuthorizationService.IsGrantedAsync(
                "CmsKit.Poll.Update");

        HasDeletePermission =
            await AuthorizationService.IsGrantedAsync(
                "CmsKit.Poll.Delete");
    }

    /// <summary>
    /// MudTable calls this on its first render, on page or sort changes, and whenever
    /// ReloadServerData runs. It turns the table state into a list query, and the server does the
    /// filtering, paging and sorting.
    /// </summary>
    private async Task<TableData<PollDto>> ServerReload(TableState state,
        CancellationToken token)
    {
        var query =
            new GetPollListInput
            {
                Filter =
                    EditFilter
            };

        // MudTable pages are zero-based, so page 2 with size 10 skips 20 rows and takes the next
        // 10.
        query.SkipCount =
            state.Page * state.PageSize;

        query.MaxResultCount = state.PageSize;

        query.Sorting = GetSorting(state);

        var result =
            await AppService.GetListAsync(query);

        // TotalCount is cast to int for the pager, which uses it to work out the number of pages.
        return
            new TableData<PollDto>
            {
                TotalItems = (int)result.TotalCount,
                Items = result.Items
            };
    }

    /// <summary>
    /// Turns the sort header state into a sorting string: "Question" when ascending, "Question
    /// DESC" when descending, and null when there is no label or no direction, so that the server
    /// applies its own default order.
    /// </summary>
    private static string GetSorting(TableState state)
    {
        if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
        {
            return null;
        }

        if (state.SortDirection != SortDirection.Descending)
        {
            return state.SortLabel;
        }

        return state.SortLabel + " DESC";
    }

    /// <summary>
    /// Holds the search box text. It changes on every keystroke, but the table only refetches on
    /// Search or Enter. Because ServerReload reads it at fetch time, a page change after typing
    /// also applies the new text.
    /// </summary>
    private string EditFilter;

    /// <summary>
    /// Table is set by a reference capture during rendering, so it is null until the table has
    /// rendered once; in that case the call does nothing.
    /// </summary>
    protected virtual async Task SearchAsync()
    {
        if (Table != null)
        {
            await InvokeAsync(Table.ReloadServerData);
        }
    }

    /// <summary>
    /// Only the Enter key starts a search; every other key just updates the text through the bound
    /// value.
    /// </summary>
    protected virtual async Task OnSearchKeyDown(
        KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    /// <summary>
    /// Fetched again on each dialog open, so the select shows the widgets the server reports at
    /// that moment.
    /// </summary>
    protected virtual async Task GetWidgetsAsync()
    {
        Widgets = (await AppService.GetWidgetsAsync()).Items;
    }

    /// <summary>
    /// These references are filled by reference captures when the components render. The create,
    /// edit and delete dialogs are not rendered without their permission, so those fields stay null
    /// and every Open and Close method checks for null first.
    /// </summary>
    private MudTable<PollDto> Table;
    private MudDialog CreateFormModalDialog;
    private MudDialog EditFormModalDialog;
    private MudDialog DeleteConfirmationModalDialog;
    private MudDialog ResultModalDialog;

    private MudForm CreateForm;
    private MudForm EditForm;

    /// <summary>
    /// The row awaiting confirmation. OpenDeleteDialogAsync sets it, CloseDeleteDialogAsync clears
    /// it, and ConfirmDeleteAsync does nothing while it is null.
    /// </summary>
    private PollDto DeletingEntity;

    /// <summary>
    /// Each question change also overwrites the poll name with a slug: the text is lowercased and
    /// only spaces become hyphens, so "Best Pet Ever" becomes "best-pet-ever" and "Why Not?"
    /// becomes "why-not?". A name typed by hand is replaced again on the next question keystroke.
    /// </summary>
    protected virtual Task OnQuestionTextChangedAsync(string value, bool isCreateModal)
    {
        var nameValue =
            value.ToLower().Replace(" ", "-");

        if (isCreateModal)
        {
            NewEntity.Question = value;

            NewEntity.Name = nameValue;
        }
        else
        {
            EditingEntity.Question = value;

            EditingEntity.Name = nameValue;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads widgets first, then resets every field the create dialog binds to, and only then shows
    /// the dialog, so it never opens with values left from an earlier attempt.
    /// </summary>
    protected virtual async Task OpenCreateDialogAsync()
    {
        await GetWidgetsAsync();

        // Path.GetRandomFileName returns eight random characters, a dot and three more, such as
        // "k3m9q2xz.a1b". Removing the dot and keeping the first eight gives "k3m9q2xz". The Code
        // field is read-only, so this is the value that gets sent.
        NewEntity = new CreatePollDto()
        {
            StartDate = DateTime.Now,
            Code = Path.GetRandomFileName().Replace(".", string.Empty).Substring(0, 8)
        };

        // The pickers bind to these fields rather than to NewEntity, so they are reset here: start
        // defaults to now, and end and result-showing start empty.
        StartDate = NewEntity.StartDate;
        EndDate = null;
        ResultShowingDate = null;

        // The list is shared with the edit dialog, so it is emptied here; otherwise a new poll
        // would begin with another poll's options.
        PollOptions.Clear();
        NewOption = string.Empty;

        if (CreateFormModalDialog != null)
        {
            await InvokeAsync(() => CreateFormModalDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Clears the shared options on cancel. NewEntity is left as it is, because the next open
    /// rebuilds it.
    /// </summary>
    protected virtual async Task CloseCreateDialogAsync()
    {
        PollOptions.Clear();

        if (CreateFormModalDialog != null)
        {
            await InvokeAsync(() => CreateFormModalDialog.CloseAsync());
        }
    }

    /// <summary>
    /// The option-count rule is checked before any server call; with fewer than two options a
    /// warning is shown, nothing is sent, and the dialog stays open with its input.
    /// </summary>
    protected virtual async Task CreateEntityAsync()
    {
        try
        {
            if (PollOptions.Count < 2)
            {
                await Message.Warn(L["Poll:YouShouldCreateAtLeastTwoOptions"]);

                return;
            }

            // A start picker the user cleared becomes the current time, so the request always
            // carries a start date; end and result-showing dates may stay null.
            NewEntity.StartDate = StartDate ?? DateTime.Now;
            NewEntity.EndDate = EndDate;
            NewEntity.ResultShowingEndDate = ResultShowingDate;
            // Collection<T> wraps the given list rather than copying it, so the Clear in
            // CloseCreateDialogAsync also empties NewEntity.PollOptions once the create call has
            // returned.
            NewEntity.PollOptions = new Collection<PollOptionDto>(PollOptions);

            await AppService.CreateAsync(NewEntity);

            // The dialog closes only after the server accepted the poll; if CreateAsync throws,
            // control jumps to the catch and the user's input stays in place.
            await CloseCreateDialogAsync();

            // Reloads so that the new poll appears under the current filter, page and sort.
            if (Table != null)
            {
                await InvokeAsync(Table.ReloadServerData);
            }
        }
        catch (Exception ex)
        {
            // Any failure from the server call or the reload is passed to the inherited error
            // handler instead of escaping the click handler.
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Fetches the full poll by id because the list row is a PollDto, and the edit form needs the
    /// mapped PollWithDetailsDto with its options.
    /// </summary>
    protected virtual async Task OpenEditDialogAsync(PollDto entity)
    {
        await GetWidgetsAsync();

        var poll = await AppService.GetAsync(entity.Id);

        // Stored apart from EditingEntity because UpdateAsync takes the id as a separate argument.
        EditingEntityId = entity.Id;

        EditingEntity =
            ObjectMapper.Map<PollWithDetailsDto, UpdatePollDto>(poll);

        // ToList gives the dialog its own list, so moves and removals leave
        // EditingEntity.PollOptions untouched until save. The option objects themselves are
        // shared, though, so inline text edits change them in place.
        PollOptions = EditingEntity.PollOptions.ToList();

        // Dates are copied out to the edit pickers' own fields and copied back in
        // UpdateEntityAsync.
        EditStartDate = EditingEntity.StartDate;
        EditEndDate = EditingEntity.EndDate;
        EditResultShowingDate = EditingEntity.ResultShowingEndDate;
        NewOption = string.Empty;

        if (EditFormModalDialog != null)
        {
            await InvokeAsync(() => EditFormModalDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Empties the shared option list on cancel. EditingEntity and EditingEntityId keep their
    /// values until the next OpenEditDialogAsync overwrites them.
    /// </summary>
    protected virtual async Task CloseEditDialogAsync()
    {
        PollOptions.Clear();

        if (EditFormModalDialog != null)
        {
            await InvokeAsync(() => EditFormModalDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Follows the same steps as CreateEntityAsync: check at least two options, copy picker values
    /// and options into the DTO, send, close, then reload the table.
    /// </summary>
    protected virtual async Task UpdateEntityAsync()
    {
        try
        {
            if (PollOptions.Count < 2)
            {
                await Message.Warn(L["Poll:YouShouldCreateAtLeastTwoOptions"]);

                return;
            }

            // A cleared start picker becomes the current time, so an edit that empties the start
            // date resets it to the moment of saving.
            EditingEntity.StartDate = EditStartDate ?? DateTime.Now;
            EditingEntity.EndDate = EditEndDate;
            EditingEntity.ResultShowingEndDate = EditResultShowingDate;
            // Because the collection wraps PollOptions, it reflects the dialog's order, removals
            // and text edits at the moment UpdateAsync is called.
            EditingEntity.PollOptions = new Collection<PollOptionDto>(PollOptions);

            await AppService.UpdateAsync(EditingEntityId, EditingEntity);

            await CloseEditDialogAsync();

            if (Table != null)
            {
                await InvokeAsync(Table.ReloadServerData);
            }
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with its edits, so Save can be pressed again.
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Stores the row first, because the dialog body shows the confirmation text only while
    /// DeletingEntity is set.
    /// </summary>
    protected virtual async Task OpenDeleteDialogAsync(PollDto entity)
    {
        DeletingEntity = entity;

        if (DeleteConfirmationModalDialog != null)
        {
            await InvokeAsync(() => DeleteConfirmationModalDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Clearing the row here makes any later ConfirmDeleteAsync call do nothing until another row
    /// is chosen.
    /// </summary>
    protected virtual async Task CloseDeleteDialogAsync()
    {
        DeletingEntity = null;

        if (DeleteConfirmationModalDialog != null)
        {
            await InvokeAsync(() => DeleteConfirmationModalDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Deletes by the stored row's Id. On success it closes the dialog and refreshes the table; on
    /// failure the dialog and DeletingEntity stay as they are, so the user can retry or cancel.
    /// </summary>
    protected virtual async Task ConfirmDeleteAsync()
    {
        if (DeletingEntity == null)
        {
            return;
        }

        try
        {
            await AppService.DeleteAsync(DeletingEntity.Id);

            await CloseDeleteDialogAsync();

            if (Table != null)
            {
                await InvokeAsync(Table.ReloadServerData);
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Fetches the results before showing the dialog. If the fetch throws, the dialog is not
    /// opened, and PollResultDetails still holds the earlier result.
    /// </summary>
    protected virtual async Task OpenResultDialogAsync(Guid id)
    {
        try
        {
            PollResultDetails = await AppService.GetResultAsync(id);

            if (ResultModalDialog != null)
            {
                await InvokeAsync(() => ResultModalDialog.ShowAsync());
            }
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Only hides the dialog; the loaded result stays until the next successful fetch replaces it.
    /// </summary>
    protected virtual async Task CloseResultDialogAsync()
    {
        if (ResultModalDialog != null)
        {
            await InvokeAsync(() => ResultModalDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Picks one of three localized texts by total votes: 0 gives "NoVotes", 1 gives
    /// "SingleVoteCount", and any other value, such as 7, formats "VoteCount{0}" with that number.
    /// </summary>
    protected virtual string GetVoteCountText(GetResultDto poll)
    {
        if (poll.PollVoteCount == 0)
            return L["NoVotes"];

        if (poll.PollVoteCount == 1)
            return L["SingleVoteCount"];

        return L["VoteCount{0}", poll.PollVoteCount];
    }

    /// <summary>
    /// Bound to the create dialog's date pickers and copied into NewEntity by CreateEntityAsync.
    /// </summary>
    private DateTime? StartDate;
    private DateTime? EndDate;
    private DateTime? ResultShowingDate;

    /// <summary>
    /// Bound to the edit dialog's date pickers; kept apart from the create fields so the two
    /// dialogs never share date values.
    /// </summary>
    private DateTime? EditStartDate;
    private DateTime? EditEndDate;
    private DateTime? EditResultShowingDate;

    /// <summary>
    /// Ignores empty or whitespace-only input and leaves the field as it is. Otherwise it appends
    /// an option after the current highest Order: with orders 1,2,3 the new one gets 4, and the
    /// first option gets 1. The text is added as typed, without trimming or comparing against
    /// existing options.
    /// </summary>
    protected virtual Task AddNewOptionsAsync()
    {
        if (string.IsNullOrWhiteSpace(NewOption))
            return Task.CompletedTask;

        var option = new PollOptionDto
        {
            Text = NewOption,
            Order = PollOptions.Any() ? PollOptions.Max(x => x.Order) + 1 : 1
        };

        // Each option gets its Id here, on the client, so it can be told apart before the poll is
        // saved.
        option.Id = GuidGenerator.Create();

        PollOptions.Add(option);

        // Clears the input so the next option starts from an empty field.
        NewOption = string.Empty;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Swaps the option with its neighbour by Order. Moving C up in A1,B2,C3 sets B to 3 and C to
    /// 2, so the table shows A,C,B. Moving the first option up or the last one down changes
    /// nothing. Each move needs an option with the adjacent Order, which holds while orders run
    /// 1..n.
    /// </summary>
    protected virtual async Task ChangeOptionOrderAsync(PollOptionDto option, bool up)
    {
        if (up && option.Order != 1)
        {
            // The neighbour is adjusted before this option, because First searches by the Order
            // values as they are before the swap.
            PollOptions.First(x => x.Order == option.Order - 1).Order++;

            option.Order--;
        }

        if (!up)
        {
            // The last position is the highest Order currently in the list, not the list count.
            if (option.Order != PollOptions.Max(x => x.Order))
            {
                PollOptions.First(x => x.Order == option.Order + 1).Order--;

                option.Order++;
            }
        }

        // Re-renders so that the options table, which sorts by Order on every render, shows the
        // new positions.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closes the gap left by the removed option: removing Order 2 from 1,2,3,4 turns 3 and 4 into
    /// 2 and 3, so later moves and additions still find contiguous values.
    /// </summary>
    protected virtual async Task RemoveOptionAsync(PollOptionDto option)
    {
        // The filter is strictly greater than, so the option being removed keeps its Order and is
        // left out of the shift.
        foreach (var pollOption in PollOptions.Where(x => x.Order > option.Order))
        {
            pollOption.Order--;
        }

        PollOptions.Remove(option);

        // Re-renders so the options table drops the removed row.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Builds the tag that embeds this poll's widget by code: code "k3m9q2xz" gives [Widget
    /// Type="Poll" Code="k3m9q2xz"]. It writes the tag to the clipboard through the browser's
    /// navigator.clipboard.writeText and notifies success only after that call returns.
    /// </summary>
    protected virtual async Task CopyWidgetCodeAsync(PollDto entity)
    {
        try
        {
            // In a verbatim interpolated string a doubled quote produces one literal quote, so the
            // attribute values come out quoted.
            var widget = @$"[Widget Type=""Poll"" Code=""{entity.Code}""]";

            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", widget);

            await Notify.Success(L["CopiedWidgetCode"]);
        }
        catch (Exception ex)
        {
            // If the browser rejects the clipboard write, the exception goes to the error handler
            // and no success notice is shown.
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Builds the page markup in code. Each integer is a Blazor sequence number that identifies its
    /// call site between renders, so each new call needs its own literal number. Output order:
    /// header, optional New button, search card, table, then the dialogs the user's permissions
    /// allow, with the result dialog always present.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["Polls"]);
        builder.CloseComponent();

        // The New Poll button appears only with create permission, and its click goes straight to
        // OpenCreateDialogAsync.
        if (HasCreatePermission)
        {
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "mt-4 d-flex justify-end");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(5);
                item.AddComponentParameter(6, "Variant", Variant.Filled);
                item.AddComponentParameter(7, "Color", Color.Primary);
                item.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateDialogAsync));
                item.AddAttribute(9, "ChildContent", (RenderFragment)(button => button.AddContent(10, (string)L["NewPoll"])));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        BuildSearchCard(builder);
        BuildPollTable(builder);

        // Dialogs for missing permissions are never rendered, so their references stay null and
        // the matching Open methods do nothing.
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

        // Rendered without a permission check, because the Show Results menu item is offered on
        // every row.
        BuildResultDialog(builder);
    }

    /// <summary>
    /// Lays out the search box and button in one grid row: on small screens and up the box takes 10
    /// of 12 columns and the button 2, and on extra-small screens each takes the full width.
    /// </summary>
    private void BuildSearchCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(11);
        builder.AddComponentParameter(12, "Class", "mt-4");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(14);
            card.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(16);
                content.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(18);
                    grid.AddComponentParameter(19, "xs", 12);
                    grid.AddComponentParameter(20, "sm", 10);
                    grid.AddComponentParameter(21, "md", 10);
                    grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(23);
                        item.AddComponentParameter(24, "Margin", Margin.Dense);
                        item.AddComponentParameter(25, "Placeholder", (string)L["Search"]);
                        item.AddComponentParameter(26, "Adornment", Adornment.Start);
                        item.AddComponentParameter(27, "AdornmentIcon", SearchIcon);
                        // Immediate makes the text field push each keystroke into EditFilter, so
                        // the value is already current when the Enter key handler or the Search
                        // button triggers a reload.
                        item.AddComponentParameter(28, "Immediate", true);
                        item.AddComponentParameter(29, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                        item.AddComponentParameter(30, "Value", EditFilter);
                        item.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditFilter = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(33);
                    grid.AddComponentParameter(34, "xs", 12);
                    grid.AddComponentParameter(35, "sm", 2);
                    grid.AddComponentParameter(36, "md", 2);
                    grid.AddComponentParameter(37, "Class", "d-flex align-end");
                    grid.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudButton>(39);
                        item.AddComponentParameter(40, "Variant", Variant.Filled);
                        item.AddComponentParameter(41, "Color", Color.Primary);
                        item.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchAsync));
                        item.AddComponentParameter(43, "FullWidth", true);
                        item.AddAttribute(44, "ChildContent", (RenderFragment)(button => button.AddContent(45, (string)L["Search"])));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the polls table. ServerData points it at ServerReload, so the table owns paging and
    /// sort state and asks the server for each page instead of holding all polls.
    /// </summary>
    private void BuildPollTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(47);
        builder.AddComponentParameter(48, "Class", "mt-4");
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(50);
            card.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTable<PollDto>>(52);
                content.AddComponentParameter(53, "ServerData", new Func<TableState, CancellationToken, Task<TableData<PollDto>>>(ServerReload));
                content.AddComponentParameter(54, "Hover", true);
                content.AddComponentParameter(55, "Dense", true);
                content.AddComponentParameter(56, "Bordered", true);
                content.AddComponentParameter(57, "Elevation", 0);
                content.AddAttribute(58, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(59);
                    header.AddAttribute(60, "ChildContent", (RenderFragment)(th => th.AddContent(61, (string)L["Actions"])));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(63);
                    header.AddAttribute(64, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<PollDto>>(65);
                        // Sort labels are sent as-is in the Sorting string built by GetSorting, so
                        // they must match names the server can sort by: Question, Name, Code and
                        // VoteCount.
                        th.AddComponentParameter(66, "SortLabel", "Question");
                        th.AddAttribute(67, "ChildContent", (RenderFragment)(label => label.AddContent(68, (string)L["Question"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(70);
                    header.AddAttribute(71, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<PollDto>>(72);
                        th.AddComponentParameter(73, "SortLabel", "Name");
                        th.AddAttribute(74, "ChildContent", (RenderFragment)(label => label.AddContent(75, (string)L["Name"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(77);
                    header.AddAttribute(78, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<PollDto>>(79);
                        th.AddComponentParameter(80, "SortLabel", "Code");
                        th.AddAttribute(81, "ChildContent", (RenderFragment)(label => label.AddContent(82, (string)L["Code"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(84);
                    header.AddAttribute(85, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<PollDto>>(86);
                        th.AddComponentParameter(87, "SortLabel", "VoteCount");
                        th.AddAttribute(88, "ChildContent", (RenderFragment)(label => label.AddContent(89, (string)L["VoteCount"])));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                // Each row's context is its PollDto. The action menu shows Edit and Delete only
                // with the matching permission, while Show Results and Copy Widget Code are shown
                // on every row.
                content.AddAttribute(90, "RowTemplate", (RenderFragment<PollDto>)(context => row =>
                {
                    row.OpenComponent<MudTd>(91);
                    row.AddAttribute(92, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudMenu>(93);
                        td.AddComponentParameter(94, "Icon", MoreIcon);
                        td.AddComponentParameter(95, "Dense", true);
                        td.AddComponentParameter(96, "AnchorOrigin", Origin.BottomLeft);
                        td.AddAttribute(97, "ChildContent", (RenderFragment)(menu =>
                        {
                            if (HasUpdatePermission)
                            {
                                menu.OpenComponent<MudMenuItem>(98);
                                // Each lambda captures the row's context, so the menu item acts on
                                // the poll in that row and not on whichever row rendered last.
                                menu.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialogAsync(context)));
                                menu.AddAttribute(100, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(101, (string)L["Edit"])));
                                menu.CloseComponent();
                            }

                            if (HasDeletePermission)
                            {
                                menu.OpenComponent<MudMenuItem>(102);
                                menu.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteDialogAsync(context)));
                                menu.AddAttribute(104, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(105, (string)L["Delete"])));
                                menu.CloseComponent();
                            }

                            menu.OpenComponent<MudMenuItem>(106);
                            menu.AddComponentParameter(107, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenResultDialogAsync(context.Id)));
                            menu.AddAttribute(108, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(109, (string)L["ShowResults"])));
                            menu.CloseComponent();

                            menu.OpenComponent<MudMenuItem>(111);
                            menu.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyWidgetCodeAsync(context)));
                            menu.AddAttribute(113, "ChildContent", (RenderFragment)(menuItem => menuItem.AddContent(114, (string)L["CopyWidgetCode"])));
                            menu.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(116);
                    row.AddComponentParameter(117, "DataLabel", (string)L["Question"]);
                    row.AddAttribute(118, "ChildContent", (RenderFragment)(td => td.AddContent(119, context.Question)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(121);
                    row.AddComponentParameter(122, "DataLabel", (string)L["Name"]);
                    row.AddAttribute(123, "ChildContent", (RenderFragment)(td => td.AddContent(124, context.Name)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(126);
                    row.AddComponentParameter(127, "DataLabel", (string)L["Code"]);
                    row.AddAttribute(128, "ChildContent", (RenderFragment)(td => td.AddContent(129, context.Code)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(131);
                    row.AddComponentParameter(132, "DataLabel", (string)L["VoteCount"]);
                    row.AddAttribute(133, "ChildContent", (RenderFragment)(td => td.AddContent(134, context.VoteCount)));
                    row.CloseComponent();
                }));
                // The pager changes page and page size through the table, and each change triggers
                // another ServerReload call.
                content.AddAttribute(135, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(136);
                    pager.CloseComponent();
                }));
                // The captured table is what SearchAsync and the save and delete methods use to
                // call ReloadServerData.
                content.AddComponentReferenceCapture(137, value => Table = (MudTable<PollDto>)value);
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the create dialog. With BackdropClick off, clicking outside does not close it; Cancel
    /// and a successful Save are the buttons that call CloseAsync, so typed fields and added
    /// options are not lost by a stray click.
    /// </summary>
    private void BuildCreateDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(138);
        builder.AddComponentParameter(139, "DefaultFocus", DefaultFocus.None);
        builder.AddComponentParameter(140, "Options", new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
        builder.AddAttribute(141, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(142);
            title.AddComponentParameter(143, "Typo", Typo.h6);
            title.AddAttribute(144, "ChildContent", (RenderFragment)(text => text.AddContent(145, (string)L["NewPoll"])));
            title.CloseComponent();
        }));
        builder.AddAttribute(146, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(147);
            content.AddAttribute(148, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTabs>(149);
                // KeepPanelsAlive keeps the inactive tab's panel rendered while switching between
                // the Question and Options tabs, instead of rebuilding it each time.
                form.AddComponentParameter(150, "KeepPanelsAlive", true);
                form.AddComponentParameter(151, "Elevation", 0);
                form.AddComponentParameter(152, "Rounded", true);
                form.AddComponentParameter(153, "PanelClass", "pa-3");
                form.AddAttribute(154, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<MudTabPanel>(155);
                    tabs.AddComponentParameter(156, "Text", (string)L["Question"]);
                    // The tab content comes from a method-group RenderFragment, so it reads
                    // NewEntity and the date fields fresh on each render of the dialog.
                    tabs.AddAttribute(157, "ChildContent", (RenderFragment)BuildCreateQuestionTab);
                    tabs.CloseComponent();

                    tabs.OpenComponent<MudTabPanel>(255);
                    tabs.AddComponentParameter(256, "Text", (string)L["Options"]);
                    tabs.AddAttribute(257, "ChildContent", (RenderFragment)BuildCreateOptionsTab);
                    tabs.CloseComponent();
                }));
                form.CloseComponent();
            }));
            // Captures the MudForm that wraps both tabs of the create dialog.
            content.AddComponentReferenceCapture(325, value => CreateForm = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(326, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(327);
            // Cancel goes through CloseCreateDialogAsync, so the shared option list is emptied
            // even though nothing was saved.
            actions.AddComponentParameter(328, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDialogAsync));
            actions.AddAttribute(329, "ChildContent", (RenderFragment)(button => button.AddContent(330, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(332);
            actions.AddComponentParameter(333, "Color", Color.Primary);
            actions.AddComponentParameter(334, "Variant", Variant.Filled);
            // Save runs CreateEntityAsync, which closes the dialog itself only after a successful
            // create.
            actions.AddComponentParameter(335, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateEntityAsync));
            actions.AddAttribute(336, "ChildContent", (RenderFragment)(button => button.AddContent(337, (string)L["Save"])));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(338, value => CreateFormModalDialog = (MudDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Every field reads from NewEntity or the create date fields and writes back through
    /// ValueChanged. The question field goes through OnQuestionTextChangedAsync with true, so
    /// typing a question also rewrites the name.
    /// </summary>
    private void BuildCreateQuestionTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(158);
        builder.AddComponentParameter(159, "Margin", Margin.Dense);
        builder.AddComponentParameter(160, "Value", NewEntity.Question);
        builder.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OnQuestionTextChangedAsync(value, true)));
        builder.AddComponentParameter(162, "Label", $"{L["Question"]} *");
        builder.AddComponentParameter(163, "Required", true);
        builder.CloseComponent();

        // Read-only display of the code generated in OpenCreateDialogAsync; its ValueChanged
        // binding is still wired to NewEntity.Code.
        builder.OpenComponent<MudTextField<string>>(165);
        builder.AddComponentParameter(166, "Margin", Margin.Dense);
        builder.AddComponentParameter(167, "Label", $"{L["Code"]} *");
        builder.AddComponentParameter(168, "ReadOnly", true);
        builder.AddComponentParameter(169, "HelperText", (string)L["Poll:CodeIsAUniqueKey"]);
        builder.AddComponentParameter(170, "Value", NewEntity.Code);
        builder.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewEntity.Code = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(173);
        builder.AddComponentParameter(174, "Margin", Margin.Dense);
        builder.AddComponentParameter(175, "Label", (string)L["Name"]);
        builder.AddComponentParameter(176, "HelperText", (string)L["Poll:NameIsUsedToFilterInAdminSide"]);
        builder.AddComponentParameter(177, "Value", NewEntity.Name);
        builder.AddComponentParameter(178, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewEntity.Name = value));
        builder.CloseComponent();

        // The first item has an empty value, so the poll can be saved with no widget. The other
        // items use each widget's Name as the value and the localized "DisplayName:" plus name as
        // the label.
        builder.OpenComponent<MudSelect<string>>(180);
        builder.AddComponentParameter(181, "Margin", Margin.Dense);
        builder.AddComponentParameter(182, "Label", (string)L["Widget"]);
        builder.AddComponentParameter(183, "Value", NewEntity.Widget);
        builder.AddComponentParameter(184, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewEntity.Widget = value));
        builder.AddAttribute(185, "ChildContent", (RenderFragment)(select =>
        {
            select.OpenComponent<MudSelectItem<string>>(186);
            select.AddComponentParameter(187, "Value", string.Empty);
            select.AddAttribute(188, "ChildContent", (RenderFragment)(item => item.AddContent(189, string.Empty)));
            select.CloseComponent();

            foreach (var widget in Widgets)
            {
                select.OpenComponent<MudSelectItem<string>>(190);
                select.AddComponentParameter(191, "Value", widget.Name);
                select.AddAttribute(192, "ChildContent", (RenderFragment)(item => item.AddContent(193, (string)L["DisplayName:" + widget.Name])));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The start date is marked required and bound to StartDate; if the user clears it anyway,
        // CreateEntityAsync substitutes the current time.
        builder.OpenComponent<MudDatePicker>(195);
        builder.AddComponentParameter(196, "Margin", Margin.Dense);
        builder.AddComponentParameter(197, "T", "DateTime?");
        builder.AddComponentParameter(198, "Label", $"{L["StartDate"]} *");
        builder.AddComponentParameter(199, "Required", true);
        builder.AddComponentParameter(200, "DateFormat", DateFormat);
        builder.AddComponentParameter(201, "Date", StartDate);
        builder.AddComponentParameter(202, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => StartDate = value));
        builder.CloseComponent();

        // The end date is clearable; clearing it stores null in EndDate, which is then sent as is.
        builder.OpenComponent<MudDatePicker>(204);
        builder.AddComponentParameter(205, "Margin", Margin.Dense);
        builder.AddComponentParameter(206, "T", "DateTime?");
        builder.AddComponentParameter(207, "Label", (string)L["EndDate"]);
        builder.AddComponentParameter(208, "DateFormat", DateFormat);
        builder.AddComponentParameter(209, "Clearable", true);
        builder.AddComponentParameter(210, "Date", EndDate);
        builder.AddComponentParameter(211, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => EndDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(213);
        builder.AddComponentParameter(214, "Color", Color.Primary);
        builder.AddComponentParameter(215, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(216, "Label", (string)L["ShowHoursLeft"]);
        builder.AddComponentParameter(217, "Value", NewEntity.ShowHoursLeft);
        builder.AddComponentParameter(218, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewEntity.ShowHoursLeft = value));
        builder.CloseComponent();

        // The result-showing date is bound to ResultShowingDate and sent as ResultShowingEndDate;
        // it is clearable, and null is accepted.
        builder.OpenComponent<MudDatePicker>(220);
        builder.AddComponentParameter(221, "Margin", Margin.Dense);
        builder.AddComponentParameter(222, "T", "DateTime?");
        builder.AddComponentParameter(223, "Label", (string)L["ResultShowingEndDate"]);
        builder.AddComponentParameter(224, "DateFormat", DateFormat);
        builder.AddComponentParameter(225, "Clearable", true);
        builder.AddComponentParameter(226, "Date", ResultShowingDate);
        builder.AddComponentParameter(227, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => ResultShowingDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(229);
        builder.AddComponentParameter(230, "Color", Color.Primary);
        builder.AddComponentParameter(231, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(232, "Label", (string)L["AllowMultipleVote"]);
        builder.AddComponentParameter(233, "Value", NewEntity.AllowMultipleVote);
        builder.AddComponentParameter(234, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewEntity.AllowMultipleVote = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(236);
        builder.AddComponentParameter(237, "Color", Color.Primary);
        builder.AddComponentParameter(238, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(239, "Label", (string)L["ShowVoteCount"]);
        builder.AddComponentParameter(240, "Value", NewEntity.ShowVoteCount);
        builder.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewEntity.ShowVoteCount = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(243);
        builder.AddComponentParameter(244, "Color", Color.Primary);
        builder.AddComponentParameter(245, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(246, "Label", (string)L["ShowResultWithoutGivingVote"]);
        builder.AddComponentParameter(247, "Value", NewEntity.ShowResultWithoutGivingVote);
        builder.AddComponentParameter(248, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewEntity.ShowResultWithoutGivingVote = value));
        builder.CloseComponent();

        // Renders inputs for any extra properties configured for CreatePollDto and writes them
        // into NewEntity, which starts fresh on every open.
        builder.OpenComponent<MudExtensionProperties<CreatePollDto, CmsKitResource>>(250);
        builder.AddComponentParameter(251, "Entity", NewEntity);
        builder.AddComponentParameter(252, "LH", _localizerHelper);
        builder.AddComponentParameter(253, "ModalType", ExtensionPropertyModalType.CreateModal);
        builder.CloseComponent();
    }

    /// <summary>
    /// The top part holds the new-option input and Add button. The options table is rendered only
    /// when at least one option exists, and its rows are sorted by Order on each render.
    /// </summary>
    private void BuildCreateOptionsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(258);
        builder.AddComponentParameter(259, "Typo", Typo.h6);
        builder.AddComponentParameter(260, "Class", "mb-3");
        builder.AddAttribute(261, "ChildContent", (RenderFragment)(text => text.AddContent(262, (string)L["Options"])));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(264);
        builder.AddAttribute(265, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(266);
            grid.AddComponentParameter(267, "xs", 12);
            grid.AddComponentParameter(268, "sm", 9);
            grid.AddAttribute(269, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(270);
                item.AddComponentParameter(271, "Margin", Margin.Dense);
                item.AddComponentParameter(272, "Label", (string)L["NewOption"]);
                item.AddComponentParameter(273, "Value", NewOption);
                item.AddComponentParameter(274, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewOption = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(276);
            grid.AddComponentParameter(277, "xs", 12);
            grid.AddComponentParameter(278, "sm", 3);
            grid.AddComponentParameter(279, "Class", "d-flex align-end");
            grid.AddAttribute(280, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(281);
                item.AddComponentParameter(282, "Variant", Variant.Filled);
                item.AddComponentParameter(283, "Color", Color.Success);
                item.AddComponentParameter(284, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewOptionsAsync));
                item.AddComponentParameter(285, "StartIcon", AddIcon);
                item.AddComponentParameter(286, "FullWidth", true);
                item.AddAttribute(287, "ChildContent", (RenderFragment)(button => button.AddContent(288, (string)L["AddNew"])));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        if (PollOptions.Any())
        {
            builder.OpenComponent<MudTable<PollOptionDto>>(289);
            // OrderBy gives a sorted view for display only; PollOptions keeps insertion order,
            // which is why the move and remove helpers find options by Order value and not by
            // position.
            builder.AddComponentParameter(290, "Items", PollOptions.OrderBy(x => x.Order));
            builder.AddComponentParameter(291, "Dense", true);
            builder.AddComponentParameter(292, "Bordered", true);
            builder.AddComponentParameter(293, "Elevation", 0);
            builder.AddComponentParameter(294, "Class", "mt-3");
            builder.AddAttribute(295, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(296);
                header.AddAttribute(297, "ChildContent", (RenderFragment)(th => th.AddContent(298, (string)L["Text"])));
                header.CloseComponent();

                header.OpenComponent<MudTh>(300);
                header.AddComponentParameter(301, "Style", "width: 180px;");
                header.CloseComponent();
            }));
            builder.AddAttribute(302, "RowTemplate", (RenderFragment<PollOptionDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(303);
                // Option text is read-only in the create table; only the edit dialog's table
                // allows inline text changes.
                row.AddAttribute(304, "ChildContent", (RenderFragment)(td => td.AddContent(305, context.Text)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(307);
                row.AddComponentParameter(308, "Class", "text-end");
                row.AddAttribute(309, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudIconButton>(310);
                    td.AddComponentParameter(311, "Icon", ArrowUpIcon);
                    td.AddComponentParameter(312, "Size", Size.Small);
                    // The up, down and delete buttons each capture the row's option object, and
                    // the helpers change that same object in PollOptions.
                    td.AddComponentParameter(313, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeOptionOrderAsync(context, true)));
                    td.CloseComponent();

                    td.OpenComponent<MudIconButton>(315);
                    td.AddComponentParameter(316, "Icon", ArrowDownIcon);
                    td.AddComponentParameter(317, "Size", Size.Small);
                    td.AddComponentParameter(318, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeOptionOrderAsync(context, false)));
                    td.CloseComponent();

                    td.OpenComponent<MudIconButton>(320);
                    td.AddComponentParameter(321, "Icon", DeleteIcon);
                    td.AddComponentParameter(322, "Color", Color.Error);
                    td.AddComponentParameter(323, "Size", Size.Small);
                    td.AddComponentParameter(324, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOptionAsync(context)));
                    td.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Mirrors the create dialog, but binds to EditingEntity and the Edit* date fields, and Save
    /// calls UpdateEntityAsync with the stored EditingEntityId.
    /// </summary>
    private void BuildEditDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(339);
        builder.AddComponentParameter(340, "DefaultFocus", DefaultFocus.None);
        builder.AddComponentParameter(341, "Options", new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
        builder.AddAttribute(342, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(343);
            title.AddComponentParameter(344, "Typo", Typo.h6);
            title.AddAttribute(345, "ChildContent", (RenderFragment)(text => text.AddContent(346, (string)L["Edit"])));
            title.CloseComponent();
        }));
        builder.AddAttribute(347, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(348);
            content.AddAttribute(349, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTabs>(350);
                form.AddComponentParameter(351, "KeepPanelsAlive", true);
                form.AddComponentParameter(352, "Elevation", 0);
                form.AddComponentParameter(353, "Rounded", true);
                form.AddComponentParameter(354, "PanelClass", "pa-3");
                form.AddAttribute(355, "ChildContent", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<MudTabPanel>(356);
                    tabs.AddComponentParameter(357, "Text", (string)L["Question"]);
                    // As in the create dialog, the tab content is a method group, so it reflects
                    // EditingEntity as it is at each render.
                    tabs.AddAttribute(358, "ChildContent", (RenderFragment)BuildEditQuestionTab);
                    tabs.CloseComponent();

                    tabs.OpenComponent<MudTabPanel>(449);
                    tabs.AddComponentParameter(450, "Text", (string)L["Options"]);
                    tabs.AddAttribute(451, "ChildContent", (RenderFragment)BuildEditOptionsTab);
                    tabs.CloseComponent();
                }));
                form.CloseComponent();
            }));
            content.AddComponentReferenceCapture(522, value => EditForm = (MudForm)value);
            content.CloseComponent();
        }));
        builder.AddAttribute(523, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(524);
            // Cancel clears the shared option list; the poll on the server stays as it was.
            actions.AddComponentParameter(525, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditDialogAsync));
            actions.AddAttribute(526, "ChildContent", (RenderFragment)(button => button.AddContent(527, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(529);
            actions.AddComponentParameter(530, "Color", Color.Primary);
            actions.AddComponentParameter(531, "Variant", Variant.Filled);
            actions.AddComponentParameter(532, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEntityAsync));
            actions.AddAttribute(533, "ChildContent", (RenderFragment)(button => button.AddContent(534, (string)L["Save"])));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(535, value => EditFormModalDialog = (MudDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses the same field layout as the create tab, but works on EditingEntity. The question field
    /// passes false, so editing an existing poll's question also regenerates its Name from the new
    /// text.
    /// </summary>
    private void BuildEditQuestionTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(359);
        builder.AddComponentParameter(360, "Margin", Margin.Dense);
        builder.AddComponentParameter(361, "Value", EditingEntity.Question);
        builder.AddComponentParameter(362, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OnQuestionTextChangedAsync(value, false)));
        builder.AddComponentParameter(363, "Label", $"{L["Question"]} *");
        builder.AddComponentParameter(364, "Required", true);
        builder.CloseComponent();

        // Shows the existing poll's code read-only; it goes back to the server unchanged as part
        // of EditingEntity.
        builder.OpenComponent<MudTextField<string>>(366);
        builder.AddComponentParameter(367, "Margin", Margin.Dense);
        builder.AddComponentParameter(368, "Label", $"{L["Code"]} *");
        builder.AddComponentParameter(369, "ReadOnly", true);
        builder.AddComponentParameter(370, "HelperText", (string)L["Poll:CodeIsAUniqueKey"]);
        builder.AddComponentParameter(371, "Value", EditingEntity.Code);
        builder.AddComponentParameter(372, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Code = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(374);
        builder.AddComponentParameter(375, "Margin", Margin.Dense);
        builder.AddComponentParameter(376, "Label", (string)L["Name"]);
        builder.AddComponentParameter(377, "HelperText", (string)L["Poll:NameIsUsedToFilterInAdminSide"]);
        builder.AddComponentParameter(378, "Value", EditingEntity.Name);
        builder.AddComponentParameter(379, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Name = value));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<string>>(381);
        builder.AddComponentParameter(382, "Margin", Margin.Dense);
        builder.AddComponentParameter(383, "Label", (string)L["Widget"]);
        builder.AddComponentParameter(384, "Value", EditingEntity.Widget);
        builder.AddComponentParameter(385, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Widget = value));
        builder.AddAttribute(386, "ChildContent", (RenderFragment)(select =>
        {
            select.OpenComponent<MudSelectItem<string>>(387);
            select.AddComponentParameter(388, "Value", string.Empty);
            select.AddAttribute(389, "ChildContent", (RenderFragment)(item => item.AddContent(390, string.Empty)));
            select.CloseComponent();

            foreach (var widget in Widgets)
            {
                select.OpenComponent<MudSelectItem<string>>(391);
                select.AddComponentParameter(392, "Value", widget.Name);
                select.AddAttribute(393, "ChildContent", (RenderFragment)(item => item.AddContent(394, (string)L["DisplayName:" + widget.Name])));
                select.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Seeded from the loaded poll in OpenEditDialogAsync; if the user clears it,
        // UpdateEntityAsync sets the start to the time of saving.
        builder.OpenComponent<MudDatePicker>(396);
        builder.AddComponentParameter(397, "Margin", Margin.Dense);
        builder.AddComponentParameter(398, "T", "DateTime?");
        builder.AddComponentParameter(399, "Label", $"{L["StartDate"]} *");
        builder.AddComponentParameter(400, "Required", true);
        builder.AddComponentParameter(401, "DateFormat", DateFormat);
        builder.AddComponentParameter(402, "Date", EditStartDate);
        builder.AddComponentParameter(403, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => EditStartDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(405);
        builder.AddComponentParameter(406, "Margin", Margin.Dense);
        builder.AddComponentParameter(407, "T", "DateTime?");
        builder.AddComponentParameter(408, "Label", (string)L["EndDate"]);
        builder.AddComponentParameter(409, "DateFormat", DateFormat);
        builder.AddComponentParameter(410, "Clearable", true);
        builder.AddComponentParameter(411, "Date", EditEndDate);
        builder.AddComponentParameter(412, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => EditEndDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(414);
        builder.AddComponentParameter(415, "Color", Color.Primary);
        builder.AddComponentParameter(416, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(417, "Label", (string)L["ShowHoursLeft"]);
        builder.AddComponentParameter(418, "Value", EditingEntity.ShowHoursLeft);
        builder.AddComponentParameter(419, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingEntity.ShowHoursLeft = value));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(421);
        builder.AddComponentParameter(422, "Margin", Margin.Dense);
        builder.AddComponentParameter(423, "T", "DateTime?");
        builder.AddComponentParameter(424, "Label", (string)L["ResultShowingEndDate"]);
        builder.AddComponentParameter(425, "DateFormat", DateFormat);
        builder.AddComponentParameter(426, "Clearable", true);
        builder.AddComponentParameter(427, "Date", EditResultShowingDate);
        builder.AddComponentParameter(428, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => EditResultShowingDate = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(430);
        builder.AddComponentParameter(431, "Color", Color.Primary);
        builder.AddComponentParameter(432, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(433, "Label", (string)L["ShowVoteCount"]);
        builder.AddComponentParameter(434, "Value", EditingEntity.ShowVoteCount);
        builder.AddComponentParameter(435, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingEntity.ShowVoteCount = value));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(437);
        builder.AddComponentParameter(438, "Color", Color.Primary);
        builder.AddComponentParameter(439, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(440, "Label", (string)L["ShowResultWithoutGivingVote"]);
        builder.AddComponentParameter(441, "Value", EditingEntity.ShowResultWithoutGivingVote);
        builder.AddComponentParameter(442, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingEntity.ShowResultWithoutGivingVote = value));
        builder.CloseComponent();

        // Renders the extension-property inputs for UpdatePollDto in edit mode and writes them
        // into the mapped EditingEntity.
        builder.OpenComponent<MudExtensionProperties<UpdatePollDto, CmsKitResource>>(444);
        builder.AddComponentParameter(445, "Entity", EditingEntity);
        builder.AddComponentParameter(446, "LH", _localizerHelper);
        builder.AddComponentParameter(447, "ModalType", ExtensionPropertyModalType.EditModal);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same as the create options tab, except that each row's text is an editable field.
    /// </summary>
    private void BuildEditOptionsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(452);
        builder.AddComponentParameter(453, "Typo", Typo.h6);
        builder.AddComponentParameter(454, "Class", "mb-3");
        builder.AddAttribute(455, "ChildContent", (RenderFragment)(text => text.AddContent(456, (string)L["Options"])));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(458);
        builder.AddAttribute(459, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(460);
            grid.AddComponentParameter(461, "xs", 12);
            grid.AddComponentParameter(462, "sm", 9);
            grid.AddAttribute(463, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(464);
                item.AddComponentParameter(465, "Margin", Margin.Dense);
                item.AddComponentParameter(466, "Label", (string)L["NewOption"]);
                item.AddComponentParameter(467, "Value", NewOption);
                item.AddComponentParameter(468, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewOption = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(470);
            grid.AddComponentParameter(471, "xs", 12);
            grid.AddComponentParameter(472, "sm", 3);
            grid.AddComponentParameter(473, "Class", "d-flex align-end");
            grid.AddAttribute(474, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(475);
                item.AddComponentParameter(476, "Variant", Variant.Filled);
                item.AddComponentParameter(477, "Color", Color.Success);
                item.AddComponentParameter(478, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewOptionsAsync));
                item.AddComponentParameter(479, "StartIcon", AddIcon);
                item.AddComponentParameter(480, "FullWidth", true);
                item.AddAttribute(481, "ChildContent", (RenderFragment)(button => button.AddContent(482, (string)L["AddNew"])));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        if (PollOptions.Any())
        {
            builder.OpenComponent<MudTable<PollOptionDto>>(483);
            builder.AddComponentParameter(484, "Items", PollOptions.OrderBy(x => x.Order));
            builder.AddComponentParameter(485, "Dense", true);
            builder.AddComponentParameter(486, "Bordered", true);
            builder.AddComponentParameter(487, "Elevation", 0);
            builder.AddComponentParameter(488, "Class", "mt-3");
            builder.AddAttribute(489, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(490);
                header.AddAttribute(491, "ChildContent", (RenderFragment)(th => th.AddContent(492, (string)L["Text"])));
                header.CloseComponent();

                header.OpenComponent<MudTh>(494);
                header.AddComponentParameter(495, "Style", "width: 180px;");
                header.CloseComponent();
            }));
            builder.AddAttribute(496, "RowTemplate", (RenderFragment<PollOptionDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(497);
                row.AddAttribute(498, "ChildContent", (RenderFragment)(td =>
                {
                    // Writes straight into the option object held in PollOptions, so the edited
                    // text reaches the update request through the wrapped collection when Save is
                    // pressed.
                    td.OpenComponent<MudTextField<string>>(499);
                    td.AddComponentParameter(500, "Margin", Margin.Dense);
                    td.AddComponentParameter(501, "Value", context.Text);
                    td.AddComponentParameter(502, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Text = value));
                    td.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(504);
                row.AddComponentParameter(505, "Class", "text-end");
                row.AddAttribute(506, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudIconButton>(507);
                    td.AddComponentParameter(508, "Icon", ArrowUpIcon);
                    td.AddComponentParameter(509, "Size", Size.Small);
                    td.AddComponentParameter(510, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeOptionOrderAsync(context, true)));
                    td.CloseComponent();

                    td.OpenComponent<MudIconButton>(512);
                    td.AddComponentParameter(513, "Icon", ArrowDownIcon);
                    td.AddComponentParameter(514, "Size", Size.Small);
                    td.AddComponentParameter(515, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeOptionOrderAsync(context, false)));
                    td.CloseComponent();

                    td.OpenComponent<MudIconButton>(517);
                    td.AddComponentParameter(518, "Icon", DeleteIcon);
                    td.AddComponentParameter(519, "Color", Color.Error);
                    td.AddComponentParameter(520, "Size", Size.Small);
                    td.AddComponentParameter(521, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOptionAsync(context)));
                    td.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds the delete confirmation dialog. The message is rendered only while DeletingEntity is
    /// set, and it is a fixed localized text without the poll's name.
    /// </summary>
    private void BuildDeleteDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(536);
        builder.AddComponentParameter(537, "DefaultFocus", DefaultFocus.None);
        builder.AddComponentParameter(538, "Options", new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.Large });
        builder.AddAttribute(539, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(540);
            title.AddComponentParameter(541, "Typo", Typo.h6);
            title.AddAttribute(542, "ChildContent", (RenderFragment)(text => text.AddContent(543, (string)L["AreYouSure"])));
            title.CloseComponent();
        }));
        builder.AddAttribute(544, "DialogContent", (RenderFragment)(content =>
        {
            if (DeletingEntity != null)
            {
                content.OpenComponent<MudText>(545);
                content.AddAttribute(546, "ChildContent", (RenderFragment)(text => text.AddContent(547, (string)L["PollDeletionConfirmationMessage"])));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(548, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(549);
            actions.AddComponentParameter(550, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialogAsync));
            actions.AddAttribute(551, "ChildContent", (RenderFragment)(button => button.AddContent(552, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(554);
            actions.AddComponentParameter(555, "Color", Color.Error);
            actions.AddComponentParameter(556, "Variant", Variant.Filled);
            // Confirm runs ConfirmDeleteAsync, which deletes the stored row and closes the dialog
            // only on success.
            actions.AddComponentParameter(557, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteAsync));
            actions.AddAttribute(558, "ChildContent", (RenderFragment)(button => button.AddContent(559, (string)L["Delete"])));
            actions.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(560, value => DeleteConfirmationModalDialog = (MudDialog)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the results dialog: the question, then one block per option with a bar and a caption,
    /// then the total vote text from GetVoteCountText.
    /// </summary>
    private void BuildResultDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(561);
        builder.AddComponentParameter(562, "DefaultFocus", DefaultFocus.None);
        builder.AddComponentParameter(563, "Options", new DialogOptions { BackdropClick = false, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
        builder.AddAttribute(564, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(565);
            title.AddComponentParameter(566, "Typo", Typo.h6);
            title.AddAttribute(567, "ChildContent", (RenderFragment)(text => text.AddContent(568, (string)L["Result"])));
            title.CloseComponent();
        }));
        builder.AddAttribute(569, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(570, "div");
            content.AddAttribute(571, "class", "pa-3");

            content.OpenComponent<MudText>(572);
            content.AddComponentParameter(573, "Typo", Typo.subtitle1);
            content.AddComponentParameter(574, "Class", "mb-4");
            content.AddAttribute(575, "ChildContent", (RenderFragment)(text => text.AddContent(576, PollResultDetails.Question)));
            content.CloseComponent();

            // Iterates the per-option results in the order the server returns them.
            foreach (var item in PollResultDetails.PollResultDetails)
            {
                // The percentage is zero whenever the option or the poll has no votes, which also
                // avoids dividing by zero. Multiplying before dividing keeps whole percentages for
                // integer counts: 1 of 3 votes gives 100 / 3 = 33, so three options with one vote
                // each show 33% apiece.
                var percentage = item.VoteCount > 0 && PollResultDetails.PollVoteCount > 0
                    ? item.VoteCount * 100 / PollResultDetails.PollVoteCount
                    : 0;

                content.OpenElement(577, "div");
                content.AddAttribute(578, "class", "mb-4");

                content.OpenComponent<MudText>(579);
                content.AddComponentParameter(580, "Color", Color.Primary);
                content.AddComponentParameter(581, "Typo", Typo.body1);
                content.AddAttribute(582, "ChildContent", (RenderFragment)(text => text.AddContent(583, item.Text)));
                content.CloseComponent();

                content.OpenComponent<MudProgressLinear>(585);
                content.AddComponentParameter(586, "Color", Color.Primary);
                content.AddComponentParameter(587, "Striped", true);
                // The same percentage drives the bar's fill, cast to double for the progress
                // component's Value.
                content.AddComponentParameter(588, "Value", (double)percentage);
                content.AddComponentParameter(589, "Class", "my-1");
                content.AddComponentParameter(590, "Style", "height: 12px;");
                content.CloseComponent();

                content.OpenComponent<MudText>(592);
                content.AddComponentParameter(593, "Typo", Typo.caption);
                content.AddComponentParameter(594, "Color", Color.Primary);
                content.AddAttribute(595, "ChildContent", (RenderFragment)(text =>
                {
                    // The caption combines percentage and raw count; 1 vote out of 3 reads "33%
                    // (1)".
                    text.AddContent(596, percentage);
                    text.AddContent(597, "% (");
                    text.AddContent(598, item.VoteCount);
                    text.AddContent(599, ")");
                }));
                content.CloseComponent();

                content.CloseElement();
            }

            content.OpenComponent<MudText>(600);
            content.AddComponentParameter(601, "Typo", Typo.caption);
            content.AddComponentParameter(602, "Class", "text-muted");
            // The total line goes through GetVoteCountText, so 0 and 1 votes get their own wording
            // instead of a formatted number.
            content.AddAttribute(603, "ChildContent", (RenderFragment)(text => text.AddContent(604, GetVoteCountText(PollResultDetails))));
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.AddAttribute(605, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(606);
            actions.AddComponentParameter(607, "Color", Color.Primary);
            actions.AddComponentParameter(608, "Variant", Variant.Filled);
            actions.AddComponentParameter(609, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseResultDialogAsync));
            actions.AddAttribute(610, "ChildContent", (RenderFragment)(button => button.AddContent(611, (string)L["Close"])));
            actions.CloseComponent();
        }));
        // Captures the dialog that OpenResultDialogAsync and CloseResultDialogAsync show and hide.
        builder.AddComponentReferenceCapture(612, value => ResultModalDialog = (MudDialog)value);
        builder.CloseComponent();
    }
}
