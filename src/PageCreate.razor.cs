/*
 * Renders a card with a form for creating a CMS page: required title and slug fields, a slug info
 * tooltip, and tabbed multiline editors for content, script and style. Each field writes into the
 * Page input object through its ValueChanged callback, so Page holds what the user typed. The
 * submit button runs CreatePageAsync. It validates through the MudForm reference captured during
 * rendering, sends Page to the page admin service and, on success, navigates to the page list. The
 * render tree is built by hand in nested RenderFragment methods.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Volo.CmsKit.Admin.Pages;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

/// <summary>
/// Requires the CmsKit.Pages.Create policy. The page answers both the plain route and one prefixed
/// by a culture segment, and that segment binds to Culture.
/// </summary>
[Authorize("CmsKit.Pages.Create")]
[Route("/Cms/Pages/Create")]
[Route("/{culture}/Cms/Pages/Create")]
public class PageCreate : CmsKitProMudBlazorComponentBase
{
    private const string InfoIcon = Icons.Material.Filled.Info;

    /// <summary>
    /// Assigned by the reference capture in BuildForm once the form has rendered. It is null before
    /// that, and CreatePageAsync then skips validation.
    /// </summary>
    private MudForm CreatePageValidationsRef;

    [Parameter]
    public string Culture { get; set; }

    [Inject]
    protected IPageAdminAppService PageAdminAppService { get; set; }

    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Every field reads from and writes to this object, and it is passed as-is to CreateAsync.
    /// </summary>
    protected CreatePageInputDto Page { get; set; } = new ();

    /// <summary>
    /// If the form reports invalid input, the method returns without calling the service. Any
    /// exception from validation or creation goes to HandleErrorAsync, and the user stays on the
    /// form.
    /// </summary>
    protected virtual async Task CreatePageAsync()
    {
        try
        {
            if (CreatePageValidationsRef != null)
            {
                // Validate runs the Required checks on title and slug; IsValid is read only after
                // Validate completes.
                await CreatePageValidationsRef.Validate();

                if (!CreatePageValidationsRef.IsValid)
                {
                    return;
                }
            }

            await PageAdminAppService.CreateAsync(Page);
            // The relative path resolves against the app base URI, so it leads to the page list
            // without a culture segment.
            NavigationManager.NavigateTo("Cms/Pages");
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// The root is a MudCard, and BuildCard supplies its body and actions as a RenderFragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildCard);
        builder.CloseComponent();
    }

    private void BuildCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCardContent>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildForm);
        builder.CloseComponent();

        // Sequence numbers are unique across these builder methods: the form uses 2 to 67 and the
        // actions use 69 to 76. Blazor's diff matches frames by these numbers, so a new element
        // needs an unused number.
        builder.OpenComponent<MudCardActions>(69);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildFormFields);
        // Stores the rendered MudForm so CreatePageAsync can validate it; the reference exists
        // only after this render.
        builder.AddComponentReferenceCapture(67, component => CreatePageValidationsRef = (MudForm)component);
        builder.CloseComponent();
    }

    private void BuildFormFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(6);
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        // The asterisk marks the field as required in its label. Required and RequiredError make
        // Validate fail with a localized message while the value is empty.
        builder.AddComponentParameter(8, "Label", $"{L["Title"]} *");
        builder.AddComponentParameter(9, "Required", true);
        builder.AddComponentParameter(10, "RequiredError", (string)L["ThisFieldIsRequired."]);
        builder.AddComponentParameter(11, "Value", Page.Title);
        // Two-way binding by hand: Value pushes Page.Title down and this callback writes edits
        // back. Creating the callback with this as receiver re-renders the component after each
        // change.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Page.Title = value));
        builder.CloseComponent();

        // This flex row keeps the slug field and its info icon on one line.
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "d-flex align-center gap-2");

        builder.OpenComponent<MudTextField<string>>(16);
        builder.AddComponentParameter(17, "Margin", Margin.Dense);
        builder.AddComponentParameter(18, "Label", $"{L["Slug"]} *");
        builder.AddComponentParameter(19, "Required", true);
        builder.AddComponentParameter(20, "RequiredError", (string)L["ThisFieldIsRequired."]);
        builder.AddComponentParameter(21, "Value", Page.Slug);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Page.Slug = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTooltip>(24);
        // Text takes the localized string's Value; the other labels cast L[...] to string to the
        // same end.
        builder.AddComponentParameter(25, "Text", L["PageSlugInformation"].Value);
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIcon>(27);
            tooltipBuilder.AddComponentParameter(28, "Icon", InfoIcon);
            tooltipBuilder.AddComponentParameter(29, "Size", Size.Small);
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // Content, script and style sit on separate tabs. None of them sets Required, so Validate
        // does not check them.
        builder.OpenComponent<MudTabs>(31);
        builder.AddComponentParameter(32, "Class", "mt-4");
        builder.AddComponentParameter(33, "Elevation", 0);
        builder.AddComponentParameter(34, "Outlined", true);
        builder.AddComponentParameter(35, "Rounded", true);
        builder.AddComponentParameter(36, "ApplyEffectsToContainer", true);
        builder.AddAttribute(37, "ChildContent", (RenderFragment)BuildTabs);
        builder.CloseComponent();
    }

    private void BuildTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabPanel>(38);
        builder.AddComponentParameter(39, "Text", (string)L["Content"]);
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<MudTextField<string>>(41);
            panelBuilder.AddComponentParameter(42, "Margin", Margin.Dense);
            // Each tab holds a 15-line text field bound to its own Page property, in the same way
            // as the title.
            panelBuilder.AddComponentParameter(43, "Lines", 15);
            panelBuilder.AddComponentParameter(44, "Class", "mt-2");
            panelBuilder.AddComponentParameter(45, "Value", Page.Content);
            panelBuilder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Page.Content = value));
            panelBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(48);
        builder.AddComponentParameter(49, "Text", (string)L["Script"]);
        builder.AddAttribute(50, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<MudTextField<string>>(51);
            panelBuilder.AddComponentParameter(52, "Margin", Margin.Dense);
            panelBuilder.AddComponentParameter(53, "Lines", 15);
            panelBuilder.AddComponentParameter(54, "Class", "mt-2");
            panelBuilder.AddComponentParameter(55, "Value", Page.Script);
            panelBuilder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Page.Script = value));
            panelBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTabPanel>(58);
        builder.AddComponentParameter(59, "Text", (string)L["Style"]);
        builder.AddAttribute(60, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<MudTextField<string>>(61);
            panelBuilder.AddComponentParameter(62, "Margin", Margin.Dense);
            panelBuilder.AddComponentParameter(63, "Lines", 15);
            panelBuilder.AddComponentParameter(64, "Class", "mt-2");
            panelBuilder.AddComponentParameter(65, "Value", Page.Style);
            panelBuilder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Page.Style = value));
            panelBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(71);
        builder.AddComponentParameter(72, "Color", Color.Primary);
        builder.AddComponentParameter(73, "Variant", Variant.Filled);
        // Clicking runs CreatePageAsync; the MouseEventArgs are dropped because the method takes
        // no arguments.
        builder.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreatePageAsync));
        builder.AddAttribute(75, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(76, (string)L["Submit"]);
        }));
        builder.CloseComponent();
    }
}
