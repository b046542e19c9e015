// Stand-in for the framework's Blazor component base and its UI services: the localizer of the
// page's resource, the object mapper, authorization, messages (MudBlazor message boxes),
// notifications (MudBlazor snackbar) and error handling (the exception's message is shown).
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.AspNetCore.Components.Messages
{
    public interface IUiMessageService
    {
        Task Success(string message, string title = null);

        Task Warn(string message, string title = null);

        Task Error(string message, string title = null);
    }
}

namespace Volo.Abp.AspNetCore.Components.Notifications
{
    public interface IUiNotificationService
    {
        Task Success(string message, string title = null);
    }
}

namespace Volo.Abp.MudBlazorUI.Components
{
    /// <summary>Shows a message in a MudBlazor message box; the caller does not wait for it to close.</summary>
    public class MudBlazorUiMessageService : IUiMessageService
    {
        private readonly IDialogService _dialogService;

        public MudBlazorUiMessageService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public Task Success(string message, string title = null) => Show(message, title);

        public Task Warn(string message, string title = null) => Show(message, title);

        public Task Error(string message, string title = null) => Show(message, title);

        private Task Show(string message, string title)
        {
            _ = _dialogService.ShowMessageBox(title, message);
            return Task.CompletedTask;
        }
    }

    public class MudBlazorUiNotificationService : IUiNotificationService
    {
        private readonly ISnackbar _snackbar;

        public MudBlazorUiNotificationService(ISnackbar snackbar)
        {
            _snackbar = snackbar;
        }

        public Task Success(string message, string title = null)
        {
            // The title is ignored here, unlike ABP's notification service, which shows it.
            _snackbar.Add(message, Severity.Success);
            return Task.CompletedTask;
        }
    }
}

namespace Volo.Abp.AspNetCore.Components
{
    public abstract class AbpComponentBase : ComponentBase
    {
        private IStringLocalizer _localizer;

        protected Type LocalizationResource { get; set; }

        [Inject]
        protected IStringLocalizerFactory StringLocalizerFactory { get; set; }

        protected IStringLocalizer L => _localizer ??= StringLocalizerFactory.Create(LocalizationResource);

        [Inject]
        protected IObjectMapper ObjectMapper { get; set; }

        [Inject]
        protected IAuthorizationService AuthorizationService { get; set; }

        [Inject]
        protected IUiMessageService Message { get; set; }

        [Inject]
        protected IUiNotificationService Notify { get; set; }

        protected virtual async Task HandleErrorAsync(Exception exception)
        {
            // Every exception's own message is shown here; ABP passes errors to its exception
            // informer, which shows a generic message unless the exception is user friendly.
            await InvokeAsync(() => Message.Error(exception.Message));
            await InvokeAsync(StateHasChanged);
        }
    }
}
