/*
 * Implements a Blazor admin page, built in code through BuildRenderTree, that lists blogs in a
 * server-paged MudTable and offers create, edit, per-blog feature and delete dialogs. Permission
 * flags are read in OnInitializedAsync, and they decide which dialogs exist in the render tree and
 * which row menu items appear. A row menu item loads state into NewEntity, EditingEntity,
 * BlogFeatures or DeletingBlog and then opens its dialog through a component reference captured
 * during rendering. The dialog content renders from that state, and the save handler sends it to
 * IBlogAdminAppService or IBlogFeatureAdminAppService. After a successful create, update or delete
 * the table reloads; any exception goes to HandleErrorAsync. Deleting a blog that has posts first
 * moves those posts to another blog or passes a null target, and only then deletes the blog.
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
using Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Volo.Abp.GlobalFeatures;
using Volo.CmsKit.GlobalFeatures;
using Volo.CmsKit.Admin.Blogs;
using Volo.CmsKit.Blogs;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit
{
    /// <summary>
    /// The page is reachable with or without a leading culture segment, which binds to Culture. The
    /// Authorize attribute gates the whole page on the "CmsKit.Blogs" policy, and the Create,
    /// Update, Delete and Features permissions are checked separately below.
    /// </summary>
    [Route("/{culture}/Cms/Blogs")]
    [Authorize("CmsKit.Blogs")]
    [Route("/Cms/Blogs")]
    public class BlogManagement : CmsKitProMudBlazorComponentBase
    {
        /// <summary>
        /// This is the icon for the per-row actions menu in BuildRow.
        /// </summary>
        private const string MoreVertIcon = Icons.Material.Filled.MoreVert;

        /// <summary>
        /// BuildTable captures this reference during rendering, so it is null until the table has
        /// rendered once. The create, update and delete handlers check it before calling
        /// ReloadServerData.
        /// </summary>
        private MudTable<BlogDto> _table;
        /// <summary>
        /// Each dialog reference is assigned only when its permission block in BuildRenderTree
        /// renders. Without that permission it stays null, so every open and close method checks
        /// for null before calling into the dialog.
        /// </summary>
        private MudDialog _createDialog;
        private MudDialog _editDialog;
        private MudDialog _featureDialog;
        private MudDialog _deleteDialog;
        /// <summary>
        /// These references are captured from the MudForm inside the create and edit dialogs.
        /// </summary>
        private MudForm _createForm;
        private MudForm _editForm;

        [Parameter]
        public string Culture { get; set; }

        [Inject]
        protected IBlogAdminAppService AppService { get; set; }

        [Inject]
        protected IBlogFeatureAdminAppService BlogFeatureAdminAppService { get; set; }

        /// <summary>
        /// All four flags are false until SetPermissionsAsync finishes. They control both the
        /// dialogs placed in the tree and the menu items shown on each row.
        /// </summary>
        protected bool HasCreatePermission { get; set; }

        protected bool HasUpdatePermission { get; set; }

        protected bool HasDeletePermission { get; set; }

        protected bool HasFeaturePermission { get; set; }

        /// <summary>
        /// This object is bound to the create form through BuildRequiredTextField. It is replaced
        /// with a new instance on open and on close, so a cancelled draft does not show up the next
        /// time the dialog opens.
        /// </summary>
        protected CreateBlogDto NewEntity { get; set; } = new CreateBlogDto();

        /// <summary>
        /// OpenEditDialogAsync fills this object from the chosen row, and the edit form writes into
        /// it. It is not cleared on close because the next open replaces it.
        /// </summary>
        protected UpdateBlogDto EditingEntity { get; set; } = new UpdateBlogDto();

        /// <summary>
        /// The id is kept apart from EditingEntity because UpdateAsync takes the id and the update
        /// model as separate arguments.
        /// </summary>
        protected Guid EditingEntityId { get; set; }

        /// <summary>
        /// This list is loaded for one blog when the feature dialog opens. The checkbox callbacks
        /// write IsEnabled straight into its items, and UpdateBlogFeatureAsync saves them against
        /// FeatureEditingBlogId.
        /// </summary>
        protected List<BlogFeatureDto> BlogFeatures { get; set; }

        protected Guid FeatureEditingBlogId { get; set; }

        /// <summary>
        /// This is null while no deletion is pending; CloseDeleteDialogAsync resets it. The delete
        /// handlers and BuildDeleteDialogContent return early when it is null.
        /// </summary>
        protected DeleteBlogViewModel DeletingBlog { get; set; }

        /// <summary>
        /// While this await is pending, Blazor renders once with every flag still false, so the
        /// create button and dialogs appear only on the render that follows.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await SetPermissionsAsync();
        }

        /// <summary>
        /// The four checks run one after another. The method is virtual, so a derived page can
        /// change how the flags are set.
        /// </summary>
        protected virtual async Task SetPermissionsAsync()
        {
            HasCreatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Blogs.Create");
            HasUpdatePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Blogs.Update");
            HasDeletePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Blogs.Delete");
            HasFeaturePermission = await AuthorizationService.IsGrantedAsync("CmsKit.Blogs.Features");
        }

        /// <summary>
        /// MudTable calls this whenever it needs a page. Paging is zero-based: page 2 with a page
        /// size of 10 gives SkipCount 20 and MaxResultCount 10.
        /// </summary>
        private async Task<TableData<BlogDto>> ServerReload(TableState state, CancellationToken token)
        {
            var input = new BlogGetListInput
            {
                SkipCount = state.Page * state.PageSize,
                MaxResultCount = state.PageSize,
                Sorting = GetSorting(state)
            };

            // The cancellation token is not passed to the service call.
            var result = await AppService.GetListAsync(input);

            // TotalCount is narrowed to int because TableData.TotalItems is an int.
            return new TableData<BlogDto>
            {
                TotalItems = (int)result.TotalCount,
                Items = result.Items
            };
        }

        /// <summary>
        /// Converts the table's sort state into the sorting string the service expects, or returns
        /// null so the service uses its default order.
        /// </summary>
        private static string GetSorting(TableState state)
        {
            // A label with no sort direction, for example after a third click on a header, also
            // means no sorting.
            if (string.IsNullOrWhiteSpace(state.SortLabel) || state.SortDirection == SortDirection.None)
            {
                return null;
            }

            // For example, SortLabel "Slug" gives "Slug DESC" when descending and plain "Slug"
            // when ascending.
            return state.SortDirection == SortDirection.Descending
                ? $"{state.SortLabel} DESC"
                : state.SortLabel;
        }

        /// <summary>
        /// The entity is reset before the dialog is shown, so the form never shows an earlier
        /// draft.
        /// </summary>
        protected virtual async Task OpenCreateDialogAsync()
        {
            NewEntity = new CreateBlogDto();

            if (_createDialog != null)
            {
                // ShowAsync goes through InvokeAsync so that it runs on the renderer's
                // synchronization context.
                await InvokeAsync(() => _createDialog.ShowAsync());
            }
        }

        /// <summary>
        /// The dialog closes first and the model is reset afterwards, so the form keeps its values
        /// until it disappears.
        /// </summary>
        protected virtual async Task CloseCreateDialogAsync()
        {
            if (_createDialog != null)
            {
                await InvokeAsync(() => _createDialog.CloseAsync());
            }

            NewEntity = new CreateBlogDto();
        }

        /// <summary>
        /// The order is create, then close, then reload the table. If CreateAsync throws, the later
        /// steps are skipped, so the dialog stays open with the user's input for another try.
        /// </summary>
        protected virtual async Task CreateEntityAsync()
        {
            try
            {
                await AppService.CreateAsync(NewEntity);
                await CloseCreateDialogAsync();
                if (_table != null)
                {
                    await InvokeAsync(() => _table.ReloadServerData());
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// The update model comes from the row data through ObjectMapper, and the id is kept so the
        /// save can target this blog.
        /// </summary>
        protected virtual async Task OpenEditDialogAsync(BlogDto entity)
        {
            EditingEntityId = entity.Id;
            EditingEntity = ObjectMapper.Map<BlogDto, UpdateBlogDto>(entity);

            if (_editDialog != null)
            {
                await InvokeAsync(() => _editDialog.ShowAsync());
            }
        }

        /// <summary>
        /// The edit model is not reset here; OpenEditDialogAsync overwrites it on the next open.
        /// </summary>
        protected virtual async Task CloseEditDialogAsync()
        {
            if (_editDialog != null)
            {
                await InvokeAsync(() => _editDialog.CloseAsync());
            }
        }

        /// <summary>
        /// This follows the same sequence as CreateEntityAsync: save, close, then reload. On
        /// failure the dialog stays open and the error is passed on.
        /// </summary>
        protected virtual async Task UpdateEntityAsync()
        {
            try
            {
                await AppService.UpdateAsync(EditingEntityId, EditingEntity);
                await CloseEditDialogAsync();
                if (_table != null)
                {
                    await InvokeAsync(() => _table.ReloadServerData());
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// A feature whose name matches one of the CmsKit global features is available only if that
        /// global feature is enabled. A name that matches none of them is always available. For
        /// example, a feature named in the CmsKit global list but switched off globally returns
        /// false.
        /// </summary>
        protected virtual bool IsFeatureAvailable(BlogFeatureDto feature)
        {
            var isAvailable = GlobalFeatureManager.Instance.Modules.CmsKit().GetFeatures().Any(a => a.FeatureName == feature.FeatureName)
                              ? GlobalFeatureManager.Instance.IsEnabled(feature.FeatureName)
                              : true;
            if (!isAvailable)
            {
                // This runs during rendering and changes the list item itself. As a result, a
                // globally disabled feature is shown unchecked and UpdateBlogFeatureAsync later
                // sends IsEnabled false for it.
                feature.IsEnabled = false;
            }
            return isAvailable;
        }

        /// <summary>
        /// The features are fetched before the dialog opens, so BuildFeatureDialogContent has data
        /// to render. If the fetch fails, the dialog is not shown.
        /// </summary>
        protected virtual async Task OpenFeatureDialogAsync(BlogDto entity)
        {
            try
            {
                FeatureEditingBlogId = entity.Id;
                // The list is replaced for each blog, so edits left unsaved for an earlier blog
                // are dropped.
                BlogFeatures = await BlogFeatureAdminAppService.GetListAsync(entity.Id);
                if (_featureDialog != null)
                {
                    await InvokeAsync(() => _featureDialog.ShowAsync());
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// Closing does not undo checkbox changes made in BlogFeatures; the next open reloads the
        /// list from the service.
        /// </summary>
        protected virtual async Task CloseFeatureDialogAsync()
        {
            if (_featureDialog != null)
            {
                await InvokeAsync(() => _featureDialog.CloseAsync());
            }
        }

        /// <summary>
        /// Sends every feature in BlogFeatures, changed or not, one call per feature in list order.
        /// </summary>
        protected virtual async Task UpdateBlogFeatureAsync()
        {
            try
            {
                if (BlogFeatures != null)
                {
                    foreach (var blogFeature in BlogFeatures)
                    {
                        // Each call awaits before the next begins. If a call throws, the loop
                        // stops, the features already sent stay as they were sent, and the dialog
                        // stays open.
                        await BlogFeatureAdminAppService.SetAsync(FeatureEditingBlogId, new BlogFeatureInputDto()
                        {
                            FeatureName = blogFeature.FeatureName,
                            IsEnabled = blogFeature.IsEnabled
                        });
                    }
                }

                // The dialog closes only after every SetAsync call has succeeded.
                await CloseFeatureDialogAsync();
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// Fetches the blog again to get a current BlogPostCount, and fetches all blogs to list
        /// possible targets for its posts.
        /// </summary>
        protected virtual async Task OpenDeleteDialogAsync(BlogDto entity)
        {
            try
            {
                var blog = await AppService.GetAsync(entity.Id);
                // The blog being deleted is removed from the list of targets.
                var blogs = await AppService.GetAllListAsync();
                DeletingBlog = new DeleteBlogViewModel()
                {
                    Id = blog.Id,
                    Name = blog.Name,
                    BlogPostCount = blog.BlogPostCount,
                    OtherBlogs = blogs.Items.Where(x => x.Id != blog.Id).ToList()
                };

                // Example: a blog with 5 posts while two other blogs exist opens in assign mode,
                // with Delete disabled until a target is picked. With 0 posts, or no other blog,
                // Delete is enabled at once.
                if (DeletingBlog.BlogPostCount > 0 && DeletingBlog.OtherBlogs.Any())
                {
                    DeletingBlog.DisabledDeleteButton = true;
                    DeletingBlog.AssignBlog = true;
                }

                if (_deleteDialog != null)
                {
                    await InvokeAsync(() => _deleteDialog.ShowAsync());
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// DeletingBlog is cleared before the dialog closes, so any render during the close finds
        /// no content and a leftover Delete click does nothing.
        /// </summary>
        protected virtual async Task CloseDeleteDialogAsync()
        {
            DeletingBlog = null;

            if (_deleteDialog != null)
            {
                await InvokeAsync(() => _deleteDialog.CloseAsync());
            }
        }

        /// <summary>
        /// The null check covers a Delete click that arrives after the dialog state has been
        /// cleared.
        /// </summary>
        protected virtual async Task DeleteBlogAsync()
        {
            if (DeletingBlog == null)
            {
                return;
            }

            try
            {
                // Guid.Empty is the view model's marker for "no target chosen". It is converted to
                // null, the value sent when posts are not assigned to another blog.
                if (DeletingBlog.AssignToBlogId == Guid.Empty)
                {
                    DeletingBlog.AssignToBlogId = null;
                }

                // The posts are moved or released before the blog is deleted. If the move throws,
                // the blog is not deleted and the dialog stays open.
                await AppService.MoveAllBlogPostsAsync(DeletingBlog.Id, DeletingBlog.AssignToBlogId);
                await AppService.DeleteAsync(DeletingBlog.Id);

                await CloseDeleteDialogAsync();
                if (_table != null)
                {
                    await InvokeAsync(() => _table.ReloadServerData());
                }
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex);
            }
        }

        /// <summary>
        /// The radio group sends "assign" or "unassign". Any value other than "assign" counts as
        /// not assigning.
        /// </summary>
        protected virtual void OnAssignRadioChanged(string value)
        {
            if (DeletingBlog == null)
            {
                return;
            }

            // Choosing assign disables Delete until OnAssignToBlogChanged receives a real blog id.
            // Choosing unassign clears the target back to Guid.Empty and enables Delete.
            DeletingBlog.AssignBlog = value == "assign";
            if (!DeletingBlog.AssignBlog)
            {
                DeletingBlog.AssignToBlogId = Guid.Empty;
                DeletingBlog.DisabledDeleteButton = false;
            }
            else
            {
                DeletingBlog.DisabledDeleteButton = true;
            }
        }

        /// <summary>
        /// The dropdown calls this with the chosen blog id.
        /// </summary>
        protected virtual void OnAssignToBlogChanged(Guid? id)
        {
            if (DeletingBlog == null)
            {
                return;
            }

            DeletingBlog.AssignToBlogId = id;
            // Delete stays disabled only while the target equals Guid.Empty. A null id leaves it
            // enabled, because a null Guid? does not equal Guid.Empty.
            DeletingBlog.DisabledDeleteButton = DeletingBlog.AssignToBlogId == Guid.Empty;
        }

        /// <summary>
        /// Every component, attribute and helper uses a fixed sequence number, and the helpers take
        /// a base number and use the numbers after it. This keeps each number unique and tied to
        /// one place in the code, so Blazor can diff renders correctly; gaps in the numbering are
        /// reserved for the helpers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", L["Blogs"].Value);
            builder.CloseComponent();

            // The "New blog" button appears only with the create permission, and the dialog it
            // opens is rendered under the same check.
            if (HasCreatePermission)
            {
                builder.OpenComponent<MudItem>(2);
                builder.AddComponentParameter(3, "Class", "mt-4 d-flex justify-end");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudButton>(5);
                    itemBuilder.AddComponentParameter(6, "Variant", Variant.Filled);
                    itemBuilder.AddComponentParameter(7, "Color", Color.Primary);
                    itemBuilder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreateDialogAsync));
                    itemBuilder.AddAttribute(9, "ChildContent", LocalizedText(10, "NewBlog"));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // The card holds the table; BuildTable uses sequence numbers 16 through 70.
            builder.OpenComponent<MudCard>(11);
            builder.AddComponentParameter(12, "Class", "mt-4");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardContent>(14);
                cardBuilder.AddAttribute(15, "ChildContent", (RenderFragment)BuildTable);
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The dialog is part of the tree only with the create permission, so without it
            // _createDialog stays null.
            if (HasCreatePermission)
            {
                builder.OpenComponent<MudDialog>(71);
                // BackdropClick false stops an outside click from closing the dialog; Escape still
                // closes it.
                builder.AddComponentParameter(72, "DefaultFocus", DefaultFocus.FirstChild);
                builder.AddComponentParameter(73, "Options", new DialogOptions
                {
                    BackdropClick = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    CloseOnEscapeKey = true
                });
                // DialogTitle uses its base number plus three more, so 75 takes 75 to 78 and the
                // next number is 79.
                builder.AddAttribute(74, "TitleContent", DialogTitle(75, "NewBlog"));
                builder.AddAttribute(79, "DialogContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudForm>(80);
                    contentBuilder.AddAttribute(81, "ChildContent", (RenderFragment)(formBuilder =>
                    {
                        // BuildRequiredTextField takes six numbers, so base 82 uses 82 to 87 and
                        // the spacer takes 88. Each value setter writes straight into NewEntity.
                        BuildRequiredTextField(formBuilder, 82, "Name", NewEntity.Name, value => NewEntity.Name = value);
                        formBuilder.AddMarkupContent(88, "\r\n                ");
                        BuildRequiredTextField(formBuilder, 89, "Slug", NewEntity.Slug, value => NewEntity.Slug = value);
                    }));
                    // The reference is captured inside the dialog content, so it is set only after
                    // the dialog has rendered its body.
                    contentBuilder.AddComponentReferenceCapture(95, form => _createForm = (MudForm)form);
                    contentBuilder.CloseComponent();
                }));
                builder.AddAttribute(96, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(97);
                    actionsBuilder.AddComponentParameter(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDialogAsync));
                    actionsBuilder.AddAttribute(99, "ChildContent", LocalizedText(100, "Cancel"));
                    actionsBuilder.CloseComponent();
                    actionsBuilder.AddMarkupContent(101, "\r\n            ");
                    actionsBuilder.OpenComponent<MudButton>(102);
                    actionsBuilder.AddComponentParameter(103, "Color", Color.Primary);
                    actionsBuilder.AddComponentParameter(104, "Variant", Variant.Filled);
                    actionsBuilder.AddComponentParameter(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateEntityAsync));
                    actionsBuilder.AddAttribute(106, "ChildContent", LocalizedText(107, "Save"));
                    actionsBuilder.CloseComponent();
                }));
                // Captures the dialog for OpenCreateDialogAsync and CloseCreateDialogAsync.
                builder.AddComponentReferenceCapture(108, dialog => _createDialog = (MudDialog)dialog);
                builder.CloseComponent();
            }

            // The edit dialog repeats the create layout but binds to EditingEntity and saves
            // through UpdateEntityAsync.
            if (HasUpdatePermission)
            {
                builder.OpenComponent<MudDialog>(109);
                builder.AddComponentParameter(110, "DefaultFocus", DefaultFocus.FirstChild);
                builder.AddComponentParameter(111, "Options", new DialogOptions
                {
                    BackdropClick = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    CloseOnEscapeKey = true
                });
                builder.AddAttribute(112, "TitleContent", DialogTitle(113, "Edit"));
                builder.AddAttribute(117, "DialogContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudForm>(118);
                    contentBuilder.AddAttribute(119, "ChildContent", (RenderFragment)(formBuilder =>
                    {
                        BuildRequiredTextField(formBuilder, 120, "Name", EditingEntity.Name, value => EditingEntity.Name = value);
                        formBuilder.AddMarkupContent(126, "\r\n                ");
                        BuildRequiredTextField(formBuilder, 127, "Slug", EditingEntity.Slug, value => EditingEntity.Slug = value);
                    }));
                    contentBuilder.AddComponentReferenceCapture(133, form => _editForm = (MudForm)form);
                    contentBuilder.CloseComponent();
                }));
                builder.AddAttribute(134, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(135);
                    actionsBuilder.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditDialogAsync));
                    actionsBuilder.AddAttribute(137, "ChildContent", LocalizedText(138, "Cancel"));
                    actionsBuilder.CloseComponent();
                    actionsBuilder.AddMarkupContent(139, "\r\n            ");
                    actionsBuilder.OpenComponent<MudButton>(140);
                    actionsBuilder.AddComponentParameter(141, "Color", Color.Primary);
                    actionsBuilder.AddComponentParameter(142, "Variant", Variant.Filled);
                    actionsBuilder.AddComponentParameter(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateEntityAsync));
                    actionsBuilder.AddAttribute(144, "ChildContent", LocalizedText(145, "Save"));
                    actionsBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(146, dialog => _editDialog = (MudDialog)dialog);
                builder.CloseComponent();
            }

            // The feature dialog body is rendered by BuildFeatureDialogContent, which uses numbers
            // 156 to 171; that is why the next attribute uses 172.
            if (HasFeaturePermission)
            {
                builder.OpenComponent<MudDialog>(147);
                builder.AddComponentParameter(148, "DefaultFocus", DefaultFocus.FirstChild);
                builder.AddComponentParameter(149, "Options", new DialogOptions
                {
                    BackdropClick = false,
                    MaxWidth = MaxWidth.Small,
                    FullWidth = true,
                    CloseOnEscapeKey = true
                });
                builder.AddAttribute(150, "TitleContent", DialogTitle(151, "Features"));
                builder.AddAttribute(155, "DialogContent", (RenderFragment)BuildFeatureDialogContent);
                builder.AddAttribute(172, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(173);
                    actionsBuilder.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseFeatureDialogAsync));
                    actionsBuilder.AddAttribute(175, "ChildContent", LocalizedText(176, "Cancel"));
                    actionsBuilder.CloseComponent();
                    actionsBuilder.AddMarkupContent(177, "\r\n            ");
                    actionsBuilder.OpenComponent<MudButton>(178);
                    actionsBuilder.AddComponentParameter(179, "Color", Color.Primary);
                    actionsBuilder.AddComponentParameter(180, "Variant", Variant.Filled);
                    actionsBuilder.AddComponentParameter(181, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateBlogFeatureAsync));
                    actionsBuilder.AddAttribute(182, "ChildContent", LocalizedText(183, "Save"));
                    actionsBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(184, dialog => _featureDialog = (MudDialog)dialog);
                builder.CloseComponent();
            }

            // The delete dialog options leave out FullWidth and CloseOnEscapeKey, unlike the other
            // three dialogs.
            if (HasDeletePermission)
            {
                builder.OpenComponent<MudDialog>(185);
                builder.AddComponentParameter(186, "DefaultFocus", DefaultFocus.FirstChild);
                builder.AddComponentParameter(187, "Options", new DialogOptions
                {
                    BackdropClick = false,
                    MaxWidth = MaxWidth.Small
                });
                builder.AddAttribute(188, "TitleContent", DialogTitle(189, "AreYouSure"));
                // BuildDeleteDialogContent uses numbers 194 to 234.
                builder.AddAttribute(193, "DialogContent", (RenderFragment)BuildDeleteDialogContent);
                builder.AddAttribute(235, "DialogActions", (RenderFragment)(actionsBuilder =>
                {
                    actionsBuilder.OpenComponent<MudButton>(236);
                    actionsBuilder.AddComponentParameter(237, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteDialogAsync));
                    actionsBuilder.AddAttribute(238, "ChildContent", LocalizedText(239, "Cancel"));
                    actionsBuilder.CloseComponent();
                    actionsBuilder.AddMarkupContent(240, "\r\n            ");
                    actionsBuilder.OpenComponent<MudButton>(241);
                    actionsBuilder.AddComponentParameter(242, "Color", Color.Error);
                    actionsBuilder.AddComponentParameter(243, "Variant", Variant.Filled);
                    // When no deletion is pending, the button is enabled; DeleteBlogAsync then
                    // returns early.
                    actionsBuilder.AddComponentParameter(244, "Disabled", DeletingBlog?.DisabledDeleteButton ?? false);
                    actionsBuilder.AddComponentParameter(245, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteBlogAsync));
                    actionsBuilder.AddAttribute(246, "ChildContent", LocalizedText(247, "Delete"));
                    actionsBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(248, dialog => _deleteDialog = (MudDialog)dialog);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The lookup through L happens each time the fragment renders, so the text follows the
        /// current culture.
        /// </summary>
        private RenderFragment LocalizedText(int sequence, string name)
        {
            return textBuilder => textBuilder.AddContent(sequence, L[name].Value);
        }

        /// <summary>
        /// Renders a MudText heading using numbers sequence to sequence + 3. Callers must leave
        /// that range free.
        /// </summary>
        private RenderFragment DialogTitle(int sequence, string name)
        {
            return titleBuilder =>
            {
                titleBuilder.OpenComponent<MudText>(sequence);
                titleBuilder.AddComponentParameter(sequence + 1, "Typo", Typo.h6);
                titleBuilder.AddAttribute(sequence + 2, "ChildContent", LocalizedText(sequence + 3, name));
                titleBuilder.CloseComponent();
            };
        }

        /// <summary>
        /// Uses numbers sequence to sequence + 5. The label gets " *" appended, and Required lets
        /// MudForm validation flag an empty value. The setter is wrapped in an EventCallback, so
        /// each change also re-renders this page.
        /// </summary>
        private void BuildRequiredTextField(RenderTreeBuilder builder, int sequence, string labelName, string value, Action<string> valueChanged)
        {
            builder.OpenComponent<MudTextField<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Margin", Margin.Dense);
            builder.AddComponentParameter(sequence + 2, "Label", $"{L[labelName]} *");
            builder.AddComponentParameter(sequence + 3, "Required", true);
            builder.AddComponentParameter(sequence + 4, "Value", value);
            builder.AddComponentParameter(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the blog table: an actions column and sortable Name and Slug columns whose
        /// SortLabel values reach GetSorting.
        /// </summary>
        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<BlogDto>>(16);
            // With ServerData set, the table loads and pages through ServerReload rather than
            // holding all rows.
            builder.AddComponentParameter(17, "ServerData", new Func<TableState, CancellationToken, Task<TableData<BlogDto>>>(ServerReload));
            builder.AddComponentParameter(18, "Hover", true);
            builder.AddComponentParameter(19, "Dense", true);
            builder.AddComponentParameter(20, "Bordered", true);
            builder.AddComponentParameter(21, "Elevation", 0);
            builder.AddAttribute(22, "HeaderContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudTh>(23);
                headerBuilder.AddAttribute(24, "ChildContent", LocalizedText(25, "Actions"));
                headerBuilder.CloseComponent();
                headerBuilder.AddMarkupContent(26, "\r\n                ");
                headerBuilder.OpenComponent<MudTh>(27);
                headerBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(thBuilder =>
                {
                    thBuilder.OpenComponent<MudTableSortLabel<BlogDto>>(29);
                    thBuilder.AddComponentParameter(30, "SortLabel", "Name");
                    thBuilder.AddAttribute(31, "ChildContent", LocalizedText(32, "Name"));
                    thBuilder.CloseComponent();
                }));
                headerBuilder.CloseComponent();
                headerBuilder.AddMarkupContent(33, "\r\n                ");
                headerBuilder.OpenComponent<MudTh>(34);
                headerBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(thBuilder =>
                {
                    thBuilder.OpenComponent<MudTableSortLabel<BlogDto>>(36);
                    thBuilder.AddComponentParameter(37, "SortLabel", "Slug");
                    thBuilder.AddAttribute(38, "ChildContent", LocalizedText(39, "Slug"));
                    thBuilder.CloseComponent();
                }));
                headerBuilder.CloseComponent();
            }));
            // BuildRow renders each row with numbers 41 to 67, and the pager follows at 68.
            builder.AddAttribute(40, "RowTemplate", (RenderFragment<BlogDto>)BuildRow);
            builder.AddAttribute(68, "PagerContent", (RenderFragment)(pagerBuilder =>
            {
                pagerBuilder.OpenComponent<MudTablePager>(69);
                pagerBuilder.CloseComponent();
            }));
            // This capture is what CreateEntityAsync, UpdateEntityAsync and DeleteBlogAsync use to
            // refresh the rows.
            builder.AddComponentReferenceCapture(70, table => _table = (MudTable<BlogDto>)table);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each row's handlers capture that row's BlogDto, so a menu item opens its dialog for that
        /// row's blog.
        /// </summary>
        private RenderFragment BuildRow(BlogDto context)
        {
            return rowBuilder =>
            {
                rowBuilder.OpenComponent<MudTd>(41);
                rowBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(tdBuilder =>
                {
                    tdBuilder.OpenComponent<MudMenu>(43);
                    tdBuilder.AddComponentParameter(44, "Icon", MoreVertIcon);
                    tdBuilder.AddComponentParameter(45, "Dense", true);
                    tdBuilder.AddComponentParameter(46, "AnchorOrigin", Origin.BottomLeft);
                    tdBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(menuBuilder =>
                    {
                        // The menu items mirror the dialog permission checks, so a user never gets
                        // an item whose dialog was not rendered.
                        if (HasFeaturePermission)
                        {
                            menuBuilder.OpenComponent<MudMenuItem>(48);
                            // OpenFeatureDialogAsync receives the captured row, and it loads the
                            // features with that row's Id.
                            menuBuilder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFeatureDialogAsync(context)));
                            menuBuilder.AddAttribute(50, "ChildContent", LocalizedText(51, "Features"));
                            menuBuilder.CloseComponent();
                        }
                        if (HasUpdatePermission)
                        {
                            menuBuilder.OpenComponent<MudMenuItem>(52);
                            menuBuilder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialogAsync(context)));
                            menuBuilder.AddAttribute(54, "ChildContent", LocalizedText(55, "Edit"));
                            menuBuilder.CloseComponent();
                        }
                        if (HasDeletePermission)
                        {
                            menuBuilder.OpenComponent<MudMenuItem>(56);
                            menuBuilder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteDialogAsync(context)));
                            menuBuilder.AddAttribute(58, "ChildContent", LocalizedText(59, "Delete"));
                            menuBuilder.CloseComponent();
                        }
                    }));
                    tdBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(60, "\r\n                ");
                rowBuilder.OpenComponent<MudTd>(61);
                // The Name and Slug cells show the row values exactly as the list call returned
                // them.
                rowBuilder.AddAttribute(62, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(63, context.Name)));
                rowBuilder.CloseComponent();
                rowBuilder.AddMarkupContent(64, "\r\n                ");
                rowBuilder.OpenComponent<MudTd>(65);
                rowBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(67, context.Slug)));
                rowBuilder.CloseComponent();
            };
        }

        /// <summary>
        /// Nothing renders before the first feature dialog opens, because BlogFeatures is still
        /// null.
        /// </summary>
        private void BuildFeatureDialogContent(RenderTreeBuilder builder)
        {
            if (BlogFeatures == null)
            {
                return;
            }

            foreach (var item in BlogFeatures)
            {
                // IsFeatureAvailable can set IsEnabled to false on the item, so it must run before
                // the checkbox reads item.IsEnabled below.
                if (IsFeatureAvailable(item))
                {
                    // The checkbox writes straight into the list item, and UpdateBlogFeatureAsync
                    // later sends that item.
                    builder.OpenComponent<MudCheckBox<bool>>(156);
                    builder.AddComponentParameter(157, "Color", Color.Primary);
                    builder.AddComponentParameter(158, "UncheckedColor", Color.Default);
                    builder.AddComponentParameter(159, "Label", L[item.FeatureName].Value);
                    builder.AddComponentParameter(160, "Value", item.IsEnabled);
                    builder.AddComponentParameter(161, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => item.IsEnabled = value));
                    builder.CloseComponent();
                }
                else
                {
                    // An unavailable feature is shown as a disabled checkbox inside a tooltip, so
                    // the user sees it and the reason but cannot turn it on.
                    builder.OpenComponent<MudTooltip>(162);
                    builder.AddComponentParameter(163, "Text", L["BlogFeatureNotAvailable"].Value);
                    builder.AddAttribute(164, "ChildContent", (RenderFragment)(tooltipBuilder =>
                    {
                        tooltipBuilder.OpenComponent<MudCheckBox<bool>>(165);
                        tooltipBuilder.AddComponentParameter(166, "Color", Color.Primary);
                        tooltipBuilder.AddComponentParameter(167, "UncheckedColor", Color.Default);
                        tooltipBuilder.AddComponentParameter(168, "Disabled", true);
                        tooltipBuilder.AddComponentParameter(169, "Label", L[item.FeatureName].Value);
                        tooltipBuilder.AddComponentParameter(170, "Value", item.IsEnabled);
                        tooltipBuilder.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => item.IsEnabled = value));
                        tooltipBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Renders the confirmation text and, for a blog that has posts, the choice of what happens
        /// to them.
        /// </summary>
        private void BuildDeleteDialogContent(RenderTreeBuilder builder)
        {
            if (DeletingBlog == null)
            {
                return;
            }

            builder.OpenComponent<MudText>(194);
            builder.AddComponentParameter(195, "Class", "fw-bold");
            builder.AddAttribute(196, "ChildContent", (RenderFragment)(textBuilder =>
                textBuilder.AddContent(197, L["BlogDeletionConfirmationMessage", DeletingBlog.Name].Value)));
            builder.CloseComponent();

            // A blog with no posts needs only the confirmation line.
            if (DeletingBlog.BlogPostCount <= 0)
            {
                return;
            }

            builder.OpenComponent<MudText>(198);
            builder.AddComponentParameter(199, "Class", "mt-2");
            builder.AddAttribute(200, "ChildContent", (RenderFragment)(textBuilder =>
                textBuilder.AddContent(201, L["ChooseAnActionForBlog", DeletingBlog.BlogPostCount].Value)));
            builder.CloseComponent();

            // With other blogs available, the user picks between assigning the posts elsewhere and
            // the unassign option.
            if (DeletingBlog.OtherBlogs.Any())
            {
                builder.OpenComponent<MudRadioGroup<string>>(202);
                // The radio value follows AssignBlog, which OpenDeleteDialogAsync sets to true at
                // the start and OnAssignRadioChanged changes later.
                builder.AddComponentParameter(203, "Value", DeletingBlog.AssignBlog ? "assign" : "unassign");
                builder.AddComponentParameter(204, "ValueChanged", EventCallback.Factory.Create<string>(this, OnAssignRadioChanged));
                builder.AddAttribute(205, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    groupBuilder.OpenComponent<MudRadio<string>>(206);
                    groupBuilder.AddComponentParameter(207, "Color", Color.Primary);
                    groupBuilder.AddComponentParameter(208, "Value", "assign");
                    groupBuilder.AddAttribute(209, "ChildContent", LocalizedText(210, "AssignBlogPostsToOtherBlog"));
                    groupBuilder.CloseComponent();
                    groupBuilder.AddMarkupContent(211, "\r\n                            ");
                    groupBuilder.OpenComponent<MudRadio<string>>(212);
                    groupBuilder.AddComponentParameter(213, "Color", Color.Primary);
                    groupBuilder.AddComponentParameter(214, "Value", "unassign");
                    groupBuilder.AddAttribute(215, "ChildContent", LocalizedText(216, "DeleteAllBlogPostsOfThisBlog"));
                    groupBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // The target dropdown appears only in assign mode and lists the other blogs loaded
                // when the dialog opened.
                if (DeletingBlog.AssignBlog)
                {
                    // The select uses Guid? so that its value can hold the Guid.Empty marker that
                    // AssignToBlogId starts with.
                    builder.OpenComponent<MudSelect<Guid?>>(217);
                    builder.AddComponentParameter(218, "Margin", Margin.Dense);
                    builder.AddComponentParameter(219, "Value", DeletingBlog.AssignToBlogId);
                    builder.AddComponentParameter(220, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, OnAssignToBlogChanged));
                    builder.AddComponentParameter(221, "Label", L["SelectAnBlogToAssign"].Value);
                    builder.AddAttribute(222, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        foreach (var blog in DeletingBlog.OtherBlogs)
                        {
                            selectBuilder.OpenComponent<MudSelectItem<Guid?>>(223);
                            selectBuilder.AddComponentParameter(224, "Value", blog.Id);
                            selectBuilder.AddAttribute(225, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(226, blog.Name)));
                            selectBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                // With no other blog, the unassign option is the only one shown. It has no change
                // handler, so AssignBlog stays false and Delete stays enabled.
                builder.OpenComponent<MudRadioGroup<string>>(227);
                builder.AddComponentParameter(228, "Value", "unassign");
                builder.AddAttribute(229, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    groupBuilder.OpenComponent<MudRadio<string>>(230);
                    groupBuilder.AddComponentParameter(231, "Color", Color.Primary);
                    groupBuilder.AddComponentParameter(232, "Value", "unassign");
                    groupBuilder.AddAttribute(233, "ChildContent", LocalizedText(234, "DeleteAllBlogPostsOfThisBlog"));
                    groupBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Holds the state of the delete dialog: the blog, its post count, the possible target
        /// blogs, and the flags that drive the radio group and the Delete button.
        /// </summary>
        public class DeleteBlogViewModel
        {
            public Guid Id { get; set; }

            public string Name { get; set; } = string.Empty;

            public long BlogPostCount { get; set; }

            public List<BlogDto> OtherBlogs { get; set; } = new List<BlogDto>();

            public bool AssignBlog { get; set; }

            /// <summary>
            /// Guid.Empty means no target has been chosen. DeleteBlogAsync turns it into null
            /// before moving the posts.
            /// </summary>
            public Guid? AssignToBlogId { get; set; } = Guid.Empty;

            /// <summary>
            /// This is set in OpenDeleteDialogAsync and updated by the radio and dropdown handlers.
            /// The Delete button reads it each time it renders.
            /// </summary>
            public bool DisabledDeleteButton { get; set; }
        }
    }
}
