/*
 * Shows an admin page for newsletter subscription records: a filter bar, a paged server-side
 * table, a CSV export link, a detail dialog and a dialog for editing one address's preferences.
 * The filter inputs write into GetListInput, and that one object is then read by the table's
 * ServerReload callback and by the export URL, so every query uses the filters as they were last
 * typed. Row menu items load the chosen record or its preferences from the admin app service
 * before opening one of two dialogs, which stay in the render tree at all times and are shown or
 * hidden through captured references. The page also reloads its table when the injected
 * NewslettersManagementState raises OnDataGridChanged. It subscribes to that event in
 * OnInitializedAsync and removes the handler in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.CmsKit.Admin.Newsletters;
using Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.Components;
using Volo.CmsKit.Public.Newsletters;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// Access needs the "CmsKit.Newsletter" authorization policy. The second route lets the same page
/// be reached under a culture prefix, and that segment binds to the Culture parameter.
/// </summary>
[Authorize("CmsKit.Newsletter")]
[Route("/CmsKit/Newsletters")]
[Route("/{culture}/CmsKit/Newsletters")]
public class NewslettersManagement : CmsKitProMudBlazorComponentBase, IDisposable
{
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    protected INewsletterRecordAdminAppService NewsletterRecordAdminAppService { get; set; } = default!;
    [Inject]
    protected NavigationManager NavigationManager { get; set; } = default!;
    [Inject]
    protected IServerUrlProvider ServerUrlProvider { get; set; } = default!;
    [Inject]
    protected NewslettersManagementState NewslettersManagementState { get; set; } = default!;

    /// <summary>
    /// Holds the paging and filter state for each list request. The filter fields, ServerReload and
    /// ExportCsvAsync all read or write this same instance.
    /// </summary>
    protected GetNewsletterRecordsRequestInput GetListInput { get; set; } = new GetNewsletterRecordsRequestInput();
    /// <summary>
    /// Holds the preference names offered in the filter select. The list stays empty until
    /// OnInitializedAsync finishes, so the select shows only its "-" entry until then.
    /// </summary>
    protected List<string> NewsletterPreferences { get; set; } = [];
    /// <summary>
    /// Holds the rows of the current page as last returned by ServerReload. The toolbar uses its
    /// count to decide whether to show the export button.
    /// </summary>
    protected IReadOnlyList<NewsletterRecordDto> NewsletterRecords { get; set; } = [];
    /// <summary>
    /// Holds the record shown in the detail dialog. It is replaced on each successful
    /// OpenDetailDialogAsync, and a failed load leaves the previous record in place.
    /// </summary>
    protected NewsletterRecordWithDetailsDto SelectedNewsletterRecord { get; set; } = new NewsletterRecordWithDetailsDto();
    protected UpdatePreferenceInput EditInput { get; set; } = new UpdatePreferenceInput();
    /// <summary>
    /// Holds editable copies of one address's preferences. The edit dialog checkboxes change
    /// IsSelected on these items, and EditPreferencesAsync turns them into the request's
    /// PreferenceDetails.
    /// </summary>
    protected List<NewsletterPreferenceDetailsView> EditSelectedNewsletterPreferences { get; set; } = [];
    
    /// <summary>
    /// Set by reference capture during rendering. The field is null before the first render, which
    /// is why every use checks it first.
    /// </summary>
    private MudTable<NewsletterRecordDto> _table = default!;
    private MudDialog _detailDialog = default!;
    private MudDialog _editDialog = default!;
    
    /// <summary>
    /// Loads the filter's preference list before the first render. It then subscribes
    /// ReloadTableAsync to the shared state's event, so other components can ask this table to
    /// refresh; the matching unsubscribe is in Dispose.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        NewsletterPreferences = await NewsletterRecordAdminAppService.GetNewsletterPreferencesAsync();
        NewslettersManagementState.OnDataGridChanged += ReloadTableAsync;
    }
    
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        // The first render is what sets the captured table and dialog references. Queuing one more
        // render afterwards lets the page redraw with those fields set.
        if (firstRender)
        {
            await InvokeAsync(StateHasChanged);
        }
    }
    
    /// <summary>
    /// Called by MudTable whenever it needs a page, including its first load and every
    /// ReloadServerData. Skip and take are computed from the table's page state, and the result is
    /// handed back as TableData.
    /// </summary>
    private async Task<TableData<NewsletterRecordDto>> ServerReload(TableState state, CancellationToken token)
    {
        // The page index is zero-based. For example, page 2 with a page size of 10 gives a
        // SkipCount of 20, so items 21 to 30 are requested.
        GetListInput.SkipCount = state.Page * state.PageSize;
        GetListInput.MaxResultCount = state.PageSize;
        
        // The Preference select offers NullSelectionValue for its "-" entry; it is turned into null
        // here so the request carries no preference filter. This also writes null back into
        // GetListInput, so the select shows no value after the reload, and a later CSV export
        // sends an empty Preference.
        if (GetListInput.Preference == NewsletterSearchViewModel.NullSelectionValue)
        {
            GetListInput.Preference = null;
        }
        
        var response = await NewsletterRecordAdminAppService.GetListAsync(GetListInput);
        NewsletterRecords = response.Items;
        // NewsletterRecords feeds the toolbar, which is rendered outside the table. Without this
        // re-render, the export button would not appear or disappear when a reload changes the row
        // count.
        StateHasChanged();
        
        return new TableData<NewsletterRecordDto>
        {
            TotalItems = (int)response.TotalCount,
            Items = response.Items
        };
    }
    
    /// <summary>
    /// The table is not reloaded as the filters are typed; the Search button calls this method.
    /// Reloading asks MudTable to run ServerReload again with the current GetListInput.
    /// </summary>
    protected virtual async Task SearchNewslettersAsync()
    {
        if (_table != null)
        {
            //Reset and reload data from the server using the filters...
            await InvokeAsync(_table.ReloadServerData);
        }
    }
    
    /// <summary>
    /// Handler for NewslettersManagementState.OnDataGridChanged. The event can be raised from
    /// another component's code, so both the reload and the re-render go through InvokeAsync to run
    /// on this component's dispatcher.
    /// </summary>
    protected virtual async Task ReloadTableAsync()
    {
        if (_table != null)
        {
            await InvokeAsync(async () =>
            {
                await _table.ReloadServerData();
            });
        }
        
        await InvokeAsync(StateHasChanged);
    }
    
    /// <summary>
    /// Gets a download token, then sends the browser to the CSV export endpoint with the current
    /// Preference and Source filters. Any failure, whether getting the token or resolving the base
    /// URL, goes to HandleErrorAsync and no navigation happens.
    /// </summary>
    protected virtual async Task ExportCsvAsync()
    {
        try
        {
            var downloadToken = await NewsletterRecordAdminAppService.GetDownloadTokenAsync();
            // The export path is appended right after this base URL, so the value is expected to
            // end with a slash.
            var baseUrl = await ServerUrlProvider.GetBaseUrlAsync("CmsKitAdmin");
            var culture = System.Globalization.CultureInfo.CurrentUICulture.Name
                          ?? System.Globalization.CultureInfo.CurrentCulture.Name;
            // An empty culture name, as with the invariant culture, adds nothing to the URL. A
            // name such as "en-US" becomes "&culture=en-US".
            if (!culture.IsNullOrEmpty())
            {
                culture = "&culture=" + culture;
            }

            // The "-" filter value is mapped to null here as well, because ServerReload may not
            // have run since the select last changed. WebUtility.UrlEncode returns null for null,
            // which the interpolation writes as an empty value. forceLoad makes the browser
            // perform a real request to the server endpoint instead of an in-app route change, so
            // the response can arrive as a file.
            NavigationManager.NavigateTo(
                $"{baseUrl}api/cms-kit-admin/newsletter/export-csv?token={downloadToken.Token}{culture}&Preference={System.Net.WebUtility.UrlEncode(GetListInput.Preference == NewsletterSearchViewModel.NullSelectionValue ? null : GetListInput.Preference)}&Source={System.Net.WebUtility.UrlEncode(GetListInput.Source)}", forceLoad: true);
        }
        catch (Exception exception)
        {
            await HandleErrorAsync(exception);
        }
    }
    
    /// <summary>
    /// Fetches the record with its per-preference details before showing the dialog. The dialog
    /// therefore always renders data for the row that was clicked, or it does not open at all if
    /// the fetch throws.
    /// </summary>
    protected virtual async Task OpenDetailDialogAsync(Guid id)
    {
        try
        {
            SelectedNewsletterRecord = await NewsletterRecordAdminAppService.GetAsync(id);
            if (_detailDialog != null)
            {
                await InvokeAsync(() => _detailDialog.ShowAsync());
            }
        }
        catch (Exception exception)
        {
            await HandleErrorAsync(exception);
        }
    }
    
    protected virtual async Task CloseDetailDialogAsync()
    {
        if (_detailDialog != null)
        {
            await InvokeAsync(() => _detailDialog.CloseAsync());
        }
    }

    /// <summary>
    /// Loads every preference together with whether this address has selected it, and copies the
    /// results into mutable view items for the checkboxes. It then prepares a fresh update input
    /// tagged with an admin source and path before opening the edit dialog.
    /// </summary>
    protected virtual async Task OpenEditPreferencesDialogAsync(string emailAddress)
    {
        try
        {
            var preferences = await NewsletterRecordAdminAppService.GetNewsletterPreferencesAsync(emailAddress);
            EditSelectedNewsletterPreferences = preferences.Select(x => new NewsletterPreferenceDetailsView
            {
                Preference = x.Preference,
                DisplayPreference = x.DisplayPreference,
                IsSelected = x.IsSelectedByEmailAddress
            }).ToList();
            
            // PreferenceDetails is left unset here. It is filled from the checkbox states only
            // when the user saves, in EditPreferencesAsync.
            EditInput = new UpdatePreferenceInput
            {
                EmailAddress = emailAddress,
                Source = "Admin",
                SourceUrl = "/CmsKit/Newsletters/EditPreferences"
            };
            
            if (_editDialog != null)
            {
                await InvokeAsync(() => _editDialog.ShowAsync());
            }
        }
        catch (Exception exception)
        {
            await HandleErrorAsync(exception);
        }
    }

    /// <summary>
    /// Resets EditInput so a later save cannot reuse this address.
    /// EditSelectedNewsletterPreferences is not cleared; the next OpenEditPreferencesDialogAsync
    /// replaces it.
    /// </summary>
    protected virtual async Task CloseEditPreferencesDialogAsync()
    {
        EditInput = new UpdatePreferenceInput();

        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }
    }
    
    /// <summary>
    /// Builds one PreferenceDetailsDto per checkbox, sends the update, closes the dialog, reloads
    /// the table and then shows the success message. The close step resets EditInput, so it has to
    /// come after the update call. If the update throws, the dialog stays open with its selections
    /// and the error is handled.
    /// </summary>
    protected virtual async Task EditPreferencesAsync()
    {
        try
        {
            EditInput.PreferenceDetails = EditSelectedNewsletterPreferences.Select(x => new PreferenceDetailsDto
            {
                Preference = x.Preference,
                IsEnabled = x.IsSelected
            }).ToList();
            
            await NewsletterRecordAdminAppService.UpdatePreferencesAsync(EditInput);
            await CloseEditPreferencesDialogAsync();
            if (_table != null)
            {
                await InvokeAsync(_table.ReloadServerData);
            }
            
            await Notify.Success(L["SavedSuccessfully"]);
        }
        catch (Exception exception)
        {
            await HandleErrorAsync(exception);
        }
    }
    
    /// <summary>
    /// Toggles the whole set. If every item is selected, all are cleared; otherwise all are
    /// selected. For example, with 3 preferences and 2 checked, all 3 become checked. On an empty
    /// list, All returns true and ForEach changes nothing.
    /// </summary>
    protected virtual void SelectedAllChanged()
    {
        if (EditSelectedNewsletterPreferences.All(x => x.IsSelected))
        {
            EditSelectedNewsletterPreferences.ForEach(x => x.IsSelected = false);
        }
        else
        {
            EditSelectedNewsletterPreferences.ForEach(x => x.IsSelected = true);
        }
    }
    
    /// <summary>
    /// Removes the event subscription made in OnInitializedAsync. Without it, the state object
    /// would keep calling into this component after it leaves the page.
    /// </summary>
    public void Dispose()
    {
        NewslettersManagementState.OnDataGridChanged -= ReloadTableAsync;
    }

    /// <summary>
    /// Builds the page by hand from top to bottom: header, filter card, toolbar, table card and the
    /// two dialogs. Sequence numbers are fixed per source position so the renderer can diff the
    /// output; each nested fragment lambda restarts its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["NewsletterUsers"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardContent>(4);
            cardBuilder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFilters);
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(6);
        builder.AddComponentParameter(7, "Row", true);
        builder.AddComponentParameter(8, "Justify", Justify.FlexEnd);
        builder.AddComponentParameter(9, "Class", "mt-4 mb-2");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(11);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardContent>(13);
            cardBuilder.AddAttribute(14, "ChildContent", (RenderFragment)BuildTable);
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // The detail dialog is always present in the tree but hidden. OpenDetailDialogAsync and
        // CloseDetailDialogAsync show and hide it through the reference captured below. A backdrop
        // click does not close it.
        builder.OpenComponent<MudDialog>(15);
        builder.AddComponentParameter(16, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(17, "Options", new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true
        });
        builder.AddAttribute(18, "TitleContent", (RenderFragment)(titleBuilder => BuildDialogTitle(titleBuilder, L["Detail"].Value)));
        builder.AddAttribute(19, "DialogContent", (RenderFragment)BuildDetailDialogContent);
        builder.AddAttribute(20, "DialogActions", (RenderFragment)BuildDetailDialogActions);
        // Stores the rendered dialog instance so the open and close methods can call ShowAsync and
        // CloseAsync on it.
        builder.AddComponentReferenceCapture(21, dialog => _detailDialog = (MudDialog)dialog);
        builder.CloseComponent();

        // The edit dialog is built the same way as the detail dialog, with a smaller maximum
        // width. Its content is rebuilt on each render from EditSelectedNewsletterPreferences.
        builder.OpenComponent<MudDialog>(22);
        builder.AddComponentParameter(23, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddComponentParameter(24, "Options", new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Large
        });
        builder.AddAttribute(25, "TitleContent", (RenderFragment)(titleBuilder => BuildDialogTitle(titleBuilder, L["Edit"].Value)));
        builder.AddAttribute(26, "DialogContent", (RenderFragment)BuildEditDialogContent);
        builder.AddAttribute(27, "DialogActions", (RenderFragment)BuildEditDialogActions);
        builder.AddComponentReferenceCapture(28, dialog => _editDialog = (MudDialog)dialog);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field receives its value from GetListInput and writes changes straight back through
    /// ValueChanged. Nothing is queried until the Search button calls SearchNewslettersAsync.
    /// </summary>
    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "align-items-end");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(3);
            gridBuilder.AddComponentParameter(4, "xs", 12);
            gridBuilder.AddComponentParameter(5, "sm", 3);
            gridBuilder.AddComponentParameter(6, "md", 3);
            gridBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudTextField<string>>(8);
                itemBuilder.AddComponentParameter(9, "Margin", Margin.Dense);
                itemBuilder.AddComponentParameter(10, "Label", L["EmailAddress"].Value);
                itemBuilder.AddComponentParameter(11, "Placeholder", "john.doe@mail.com");
                itemBuilder.AddComponentParameter(12, "Value", GetListInput.EmailAddress);
                itemBuilder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { GetListInput.EmailAddress = value; }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(14);
            gridBuilder.AddComponentParameter(15, "xs", 12);
            gridBuilder.AddComponentParameter(16, "sm", 3);
            gridBuilder.AddComponentParameter(17, "md", 3);
            gridBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudSelect<string>>(19);
                itemBuilder.AddComponentParameter(20, "Margin", Margin.Dense);
                itemBuilder.AddComponentParameter(21, "Label", L["Preference"].Value);
                itemBuilder.AddComponentParameter(22, "Value", GetListInput.Preference);
                itemBuilder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { GetListInput.Preference = value; }));
                itemBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    // The first option carries NullSelectionValue with the label "-". ServerReload
                    // and ExportCsvAsync turn that value into "no preference filter".
                    selectBuilder.OpenComponent<MudSelectItem<string>>(25);
                    selectBuilder.AddComponentParameter(26, "Value", NewsletterSearchViewModel.NullSelectionValue);
                    selectBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(optionBuilder => optionBuilder.AddContent(28, "-")));
                    selectBuilder.CloseComponent();

                    // Adds one option per preference name loaded at initialization, using each
                    // name both as its value and as its label.
                    foreach (var preference in NewsletterPreferences)
                    {
                        selectBuilder.OpenComponent<MudSelectItem<string>>(29);
                        selectBuilder.AddComponentParameter(30, "Value", preference);
                        selectBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(optionBuilder => optionBuilder.AddContent(32, preference)));
                        selectBuilder.CloseComponent();
                    }
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(33);
            gridBuilder.AddComponentParameter(34, "xs", 12);
            gridBuilder.AddComponentParameter(35, "sm", 3);
            gridBuilder.AddComponentParameter(36, "md", 3);
            gridBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudTextField<string>>(38);
                itemBuilder.AddComponentParameter(39, "Margin", Margin.Dense);
                itemBuilder.AddComponentParameter(40, "Label", L["Source"].Value);
                itemBuilder.AddComponentParameter(41, "Placeholder", "footer");
                itemBuilder.AddComponentParameter(42, "Value", GetListInput.Source);
                itemBuilder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { GetListInput.Source = value; }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(44);
            gridBuilder.AddComponentParameter(45, "xs", 12);
            gridBuilder.AddComponentParameter(46, "sm", 3);
            gridBuilder.AddComponentParameter(47, "md", 3);
            gridBuilder.AddComponentParameter(48, "Class", "d-flex align-end");
            gridBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudButton>(50);
                itemBuilder.AddComponentParameter(51, "Variant", Variant.Filled);
                itemBuilder.AddComponentParameter(52, "Color", Color.Primary);
                itemBuilder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchNewslettersAsync));
                itemBuilder.AddComponentParameter(54, "StartIcon", Icons.Material.Filled.Search);
                itemBuilder.AddComponentParameter(55, "FullWidth", true);
                itemBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(57, L["Search"].Value)));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The import dropdown is always shown. The export button appears only when the current page
    /// returned at least one record.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NewslettersImportDropdownComponent>(0);
        builder.CloseComponent();

        if (NewsletterRecords.Count > 0)
        {
            builder.OpenComponent<MudButton>(1);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Download);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsvAsync));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(6, L["ExportCSV"].Value)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The table gets its rows only through the ServerData callback, so paging in the pager
    /// triggers ServerReload with the new TableState. The captured reference lets the search, edit
    /// and event paths force a reload.
    /// </summary>
    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<NewsletterRecordDto>>(0);
        builder.AddComponentParameter(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NewsletterRecordDto>>>(ServerReload));
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Bordered", true);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddAttribute(6, "HeaderContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<MudTh>(7);
            headerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(9, L["Actions"].Value)));
            headerBuilder.CloseComponent();

            headerBuilder.OpenComponent<MudTh>(10);
            headerBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(12, L["EmailAddress"].Value)));
            headerBuilder.CloseComponent();

            headerBuilder.OpenComponent<MudTh>(13);
            headerBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(15, L["Preferences"].Value)));
            headerBuilder.CloseComponent();

            headerBuilder.OpenComponent<MudTh>(16);
            headerBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(18, L["CreationTime"].Value)));
            headerBuilder.CloseComponent();
        }));
        // Each row's menu closes over its own record. Detail opens by Id, while Edit Preferences
        // opens by EmailAddress, because the preference lookup and update are keyed by address.
        builder.AddAttribute(19, "RowTemplate", (RenderFragment<NewsletterRecordDto>)(record => rowBuilder =>
        {
            rowBuilder.OpenComponent<MudTd>(20);
            rowBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.OpenComponent<MudMenu>(22);
                cellBuilder.AddComponentParameter(23, "Icon", Icons.Material.Filled.MoreVert);
                cellBuilder.AddComponentParameter(24, "Dense", true);
                cellBuilder.AddComponentParameter(25, "AnchorOrigin", Origin.BottomLeft);
                cellBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    menuBuilder.OpenComponent<MudMenuItem>(27);
                    menuBuilder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetailDialogAsync(record.Id)));
                    menuBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(30, L["Detail"].Value)));
                    menuBuilder.CloseComponent();

                    menuBuilder.OpenComponent<MudMenuItem>(31);
                    menuBuilder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditPreferencesDialogAsync(record.EmailAddress)));
                    menuBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(34, L["EditPreferences"].Value)));
                    menuBuilder.CloseComponent();
                }));
                cellBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudTd>(35);
            rowBuilder.AddComponentParameter(36, "DataLabel", L["EmailAddress"].Value);
            rowBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(38, record.EmailAddress)));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudTd>(39);
            rowBuilder.AddComponentParameter(40, "DataLabel", L["Preferences"].Value);
            // Shows the record's preferences as one comma-separated string. A record with no
            // preferences shows an empty cell.
            rowBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(42, string.Join(", ", record.Preferences))));
            rowBuilder.CloseComponent();

            rowBuilder.OpenComponent<MudTd>(43);
            rowBuilder.AddComponentParameter(44, "DataLabel", L["CreationTime"].Value);
            rowBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(46, record.CreationTime)));
            rowBuilder.CloseComponent();
        }));
        builder.AddAttribute(47, "PagerContent", (RenderFragment)(pagerBuilder =>
        {
            pagerBuilder.OpenComponent<MudTablePager>(48);
            pagerBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(49, table => _table = (MudTable<NewsletterRecordDto>)table);
        builder.CloseComponent();
    }

    private void BuildDialogTitle(RenderTreeBuilder builder, string title)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(3, title)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the selected record's address and creation time, followed by a plain HTML table with
    /// one row for each of its preferences, including the source and source URL where each was set.
    /// </summary>
    private void BuildDetailDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Class", "mb-3");
        builder.AddComponentParameter(2, "Row", true);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(4, "Spacing", 2);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudText>(6);
            stackBuilder.AddComponentParameter(7, "Typo", Typo.body2);
            stackBuilder.AddComponentParameter(8, "Color", Color.Default);
            stackBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(10, SelectedNewsletterRecord.EmailAddress)));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<MudChip<string>>(11);
            stackBuilder.AddComponentParameter(12, "Color", Color.Primary);
            stackBuilder.AddComponentParameter(13, "Size", Size.Small);
            stackBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(chipBuilder => chipBuilder.AddContent(15, SelectedNewsletterRecord.CreationTime)));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSimpleTable>(16);
        builder.AddComponentParameter(17, "Dense", true);
        builder.AddComponentParameter(18, "Bordered", true);
        builder.AddComponentParameter(19, "Hover", true);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(tableBuilder =>
        {
            tableBuilder.OpenElement(21, "thead");
            tableBuilder.OpenElement(22, "tr");
            tableBuilder.OpenElement(23, "th");
            tableBuilder.AddContent(24, L["Preference"].Value);
            tableBuilder.CloseElement();
            tableBuilder.OpenElement(25, "th");
            tableBuilder.AddContent(26, L["Source"].Value);
            tableBuilder.CloseElement();
            tableBuilder.OpenElement(27, "th");
            tableBuilder.AddContent(28, L["SourceUrl"].Value);
            tableBuilder.CloseElement();
            tableBuilder.CloseElement();
            tableBuilder.CloseElement();

            tableBuilder.OpenElement(29, "tbody");
            // Loops over SelectedNewsletterRecord.Preferences, which comes from the last
            // successful detail load or from the empty default record if none has loaded.
            foreach (var preference in SelectedNewsletterRecord.Preferences)
            {
                tableBuilder.OpenElement(30, "tr");
                tableBuilder.OpenElement(31, "td");
                tableBuilder.AddContent(32, preference.Preference);
                tableBuilder.CloseElement();
                tableBuilder.OpenElement(33, "td");
                tableBuilder.AddContent(34, preference.Source);
                tableBuilder.CloseElement();
                tableBuilder.OpenElement(35, "td");
                tableBuilder.AddContent(36, preference.SourceUrl);
                tableBuilder.CloseElement();
                tableBuilder.CloseElement();
            }
            tableBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildDetailDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetailDialogAsync));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(3, L["Close"].Value)));
        builder.CloseComponent();
    }

    private void BuildEditDialogContent(RenderTreeBuilder builder)
    {
        // The "select all" box is checked only when every item is selected, which includes an
        // empty list. Its change handler ignores the incoming value and calls SelectedAllChanged,
        // which decides the new state from the items themselves.
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "UncheckedColor", Color.Default);
        builder.AddComponentParameter(3, "Value", EditSelectedNewsletterPreferences.All(x => x.IsSelected));
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, _ => { SelectedAllChanged(); }));
        builder.AddComponentParameter(5, "Label", L["SelectAll"].Value);
        builder.AddComponentParameter(6, "Class", "mb-3");
        builder.CloseComponent();

        // Renders one checkbox per preference, labelled with its display text.
        foreach (var preference in EditSelectedNewsletterPreferences)
        {
            builder.OpenComponent<MudCheckBox<bool>>(7);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "UncheckedColor", Color.Default);
            builder.AddComponentParameter(10, "Label", preference.DisplayPreference);
            builder.AddComponentParameter(11, "Value", preference.IsSelected);
            // Each lambda captures that iteration's preference object, so each checkbox changes
            // only its own item. The change takes effect in the request only when the user saves.
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { preference.IsSelected = value; }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Cancel only closes the dialog and resets the input. Save Changes sends the update through
    /// EditPreferencesAsync.
    /// </summary>
    private void BuildEditDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditPreferencesDialogAsync));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(3, L["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditPreferencesAsync));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(9, L["SaveChanges"].Value)));
        builder.CloseComponent();
    }
}
