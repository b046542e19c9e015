/*
 * Holds one async callback per DI scope. A consumer assigns OnDataGridChanged, and
 * DataGridChangedAsync awaits it, so the callback must be set before any call.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit;

public class NewslettersManagementState : IScopedDependency
{
    public Func<Task> OnDataGridChanged { get; set; }

    public async Task DataGridChangedAsync()
    {
        await OnDataGridChanged();
    }
}
