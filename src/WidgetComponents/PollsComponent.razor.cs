/*
 * Fetches polls from the poll admin service when the component initializes and turns them into a
 * name-to-code dictionary for choosing a poll widget. GetPollListAsync replaces Model wholesale,
 * so any earlier Widget selection is lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.CmsKit.Admin.Polls;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.WidgetComponents
{
    public partial class PollsComponent : CmsKitProMudBlazorComponentBase
    {
        [Inject]
        protected IPollAdminAppService PollAdminAppService { get; set; }
        protected PollsViewModel Model { get; set; } = new PollsViewModel();
        

        protected override async Task OnInitializedAsync()
        {
            await GetPollListAsync();
        }

        protected virtual async Task GetPollListAsync()
        {
            // Asks for a single page of up to MaxMaxResultCount polls, so any polls beyond that
            // cap are not listed.
            var result = await PollAdminAppService.GetListAsync(new GetPollListInput { MaxResultCount = LimitedResultRequestDto.MaxMaxResultCount });
            // Polls with blank names are skipped, and ToDictionary throws if two remaining polls
            // share a name.
            Model = new PollsViewModel()
                    {
                        Widgets = result.Items.Where(x => !x.Name.IsNullOrWhiteSpace()).ToDictionary(x => x.Name, x => x.Code)
                    };
        }
        

        public class PollsViewModel
        {
            public Dictionary<string,string> Widgets { get; set; } = new Dictionary<string, string>();
            
            public string Widget { get; set; }
        }
    }
}
