/*
 * Loads and saves the contact settings shown on the CMS admin settings page. On initialization it
 * fetches the current contact settings into Settings, but only when the contact global feature is
 * enabled. Saving validates the form first and stops if it is invalid. Otherwise it sends the
 * receiver email address through the contact settings service, resets the cached application
 * configuration and shows a success notice.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using MudBlazor;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.Authorization;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web.Configuration;
using Volo.Abp.ObjectMapping;
using Volo.Abp.SettingManagement.Blazor.MudBlazor.Pages.SettingManagement;
using Volo.CmsKit.Admin.Contact;
using Volo.Abp.GlobalFeatures;
using Volo.CmsKit.Admin.Menus;
using Volo.CmsKit.GlobalFeatures;
using Volo.CmsKit.Localization;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKitProAdminSettingGroup;

public partial class CmsKitProAdminSettingManagementComponent
{
    [Inject]
    protected IContactSettingsAppService ContactSettingsAppService { get; set; }

    [Inject]
    private ICurrentApplicationConfigurationCacheResetService CacheResetService { get; set; }

    /// <summary>
    /// Stays null when the contact feature is disabled, because initialization returns before
    /// creating it.
    /// </summary>
    protected CmsKitProSettingsModel Settings;

    private int _activeTabPanel;

    private MudForm _form;

    protected override async Task OnInitializedAsync()
    {
        if(!GlobalFeatureManager.Instance.IsEnabled<ContactFeature>())
        {
            return;
        }

        Settings = new CmsKitProSettingsModel
        {
            ContactSetting = await ContactSettingsAppService.GetAsync()
        };
    }

    protected virtual async Task UpdateContactSettingsAsync()
    {
        // Validate must run first because it sets IsValid, which the check below reads.
        await _form.Validate();
        if (!_form.IsValid)
        {
            return;
        }
            
        // Only the receiver email address is copied into the update DTO; no other field of the
        // loaded settings is sent.
        await ContactSettingsAppService.UpdateAsync(new UpdateCmsKitContactSettingDto
        {
            ReceiverEmailAddress = Settings.ContactSetting.ReceiverEmailAddress
        });

        // Runs only after the update succeeds, so later configuration reads are not served from
        // the cache built before the change.
        await CacheResetService.ResetAsync();

        await Notify.Success(L["SavedSuccessfully"]);
    }
}

/// <summary>
/// Wraps the contact settings DTO so the page edits one model object.
/// </summary>
public class CmsKitProSettingsModel
{
    public CmsKitContactSettingDto ContactSetting { get; set; }
}
