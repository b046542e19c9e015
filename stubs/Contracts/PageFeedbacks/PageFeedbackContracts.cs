// Stand-in for the CMS's page feedback contracts: the admin page feedback service, its DTOs and
// inputs (feedbacks and mail settings), and the shared page feedback constants.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Volo.CmsKit.PageFeedbacks
{
    public static class PageFeedbackConst
    {
        public const int MaxEmailAddressesLength = 1024;
    }
}

namespace Volo.CmsKit.Admin.PageFeedbacks
{
    public interface IPageFeedbackAdminAppService : IApplicationService
    {
        Task<List<string>> GetEntityTypesAsync();

        Task<PagedResultDto<PageFeedbackDto>> GetListAsync(GetPageFeedbackListInput input);

        Task<PageFeedbackDto> GetAsync(Guid id);

        Task<PageFeedbackDto> UpdateAsync(Guid id, UpdatePageFeedbackDto input);

        Task DeleteAsync(Guid id);

        Task<List<PageFeedbackSettingDto>> GetSettingsAsync();

        Task UpdateSettingsAsync(UpdatePageFeedbackSettingsInput input);
    }

    public class GetPageFeedbackListInput : PagedAndSortedResultRequestDto
    {
        public string EntityType { get; set; }

        public string EntityId { get; set; }

        public string Url { get; set; }

        public bool? IsUseful { get; set; }

        public bool? IsHandled { get; set; }
    }

    public class PageFeedbackDto : EntityDto<Guid>
    {
        public string EntityType { get; set; }

        public string EntityId { get; set; }

        public string Url { get; set; }

        public bool IsUseful { get; set; }

        public string UserNote { get; set; }

        public bool IsHandled { get; set; }

        public string AdminNote { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class UpdatePageFeedbackDto
    {
        public bool IsHandled { get; set; }

        public string AdminNote { get; set; }
    }

    /// <summary>The mail setting of one entity type (null: the default for all types).</summary>
    public class PageFeedbackSettingDto
    {
        public string EntityType { get; set; }

        /// <summary>Email addresses separated by commas.</summary>
        public string EmailAddresses { get; set; }
    }

    public class UpdatePageFeedbackSettingDto
    {
        public string EntityType { get; set; }

        public string EmailAddresses { get; set; }
    }

    public class UpdatePageFeedbackSettingsInput
    {
        public List<UpdatePageFeedbackSettingDto> Settings { get; set; } = new();

        public UpdatePageFeedbackSettingsInput()
        {
        }

        public UpdatePageFeedbackSettingsInput(List<UpdatePageFeedbackSettingDto> settings)
        {
            Settings = settings;
        }
    }
}
