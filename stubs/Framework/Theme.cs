// Stand-in for the framework's MudBlazor theme pieces: the page header, the extension properties
// component (it renders the entity's configured extra properties; none are configured here, so
// it renders nothing) and the localizer helper it takes.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Volo.Abp.AspNetCore.Components.Web.Theming.MudBlazor.Layout
{
    public class PageHeader : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<global::MudBlazor.MudText>(0);
            builder.AddComponentParameter(1, "Typo", global::MudBlazor.Typo.h5);
            builder.AddComponentParameter(2, "Class", "mb-4");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, Title)));
            builder.CloseComponent();
        }
    }
}

namespace Volo.Abp.MudBlazorUI
{
    public class AbpMudBlazorMessageLocalizerHelper<TResource>
    {
        public AbpMudBlazorMessageLocalizerHelper(IStringLocalizer<TResource> localizer)
        {
            Localizer = localizer;
        }

        public IStringLocalizer<TResource> Localizer { get; }
    }
}

namespace Volo.Abp.MudBlazorUI.Components.ObjectExtending
{
    public enum ExtensionPropertyModalType
    {
        CreateModal,
        EditModal
    }

    /// <summary>Stand-in: renders the extra properties configured for <typeparamref name="TEntity"/>; none are, so it renders nothing.</summary>
    public class MudExtensionProperties<TEntity, TLocalizationResource> : ComponentBase
    {
        [Parameter]
        public TEntity Entity { get; set; }

        [Parameter]
        public AbpMudBlazorMessageLocalizerHelper<TLocalizationResource> LH { get; set; }

        [Parameter]
        public ExtensionPropertyModalType ModalType { get; set; }
    }
}
