// Stand-in for the CMS's newsletter contracts: the admin service over newsletter records and the DTOs it shares with the public site.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;
using Volo.CmsKit.Public.Newsletters;

namespace Volo.CmsKit.Admin.Newsletters
{
    public interface INewsletterRecordAdminAppService : IApplicationService
    {
        /// <summary>The names of every newsletter preference.</summary>
        Task<List<string>> GetNewsletterPreferencesAsync();

        /// <summary>Every newsletter preference, each marked with whether the address has it selected.</summary>
        Task<List<NewsletterPreferenceDetailsDto>> GetNewsletterPreferencesAsync(string emailAddress);

        Task<PagedResultDto<NewsletterRecordDto>> GetListAsync(GetNewsletterRecordsRequestInput input);

        Task<NewsletterRecordWithDetailsDto> GetAsync(Guid id);

        Task UpdatePreferencesAsync(UpdatePreferenceInput input);

        /// <summary>A token that the CSV export endpoint accepts once.</summary>
        Task<DownloadTokenResultDto> GetDownloadTokenAsync();

        /// <summary>Adds or changes addresses from a CSV file with the columns the export writes.</summary>
        Task ImportCsvAsync(IRemoteStreamContent file);
    }

    public class GetNewsletterRecordsRequestInput : PagedResultRequestDto
    {
        public string EmailAddress { get; set; }

        public string Preference { get; set; }

        public string Source { get; set; }
    }

    public class NewsletterRecordDto : EntityDto<Guid>
    {
        public string EmailAddress { get; set; }

        public List<string> Preferences { get; set; } = new();

        public DateTime CreationTime { get; set; }
    }

    public class NewsletterRecordWithDetailsDto : EntityDto<Guid>
    {
        public string EmailAddress { get; set; }

        public DateTime CreationTime { get; set; }

        public List<NewsletterPreferenceDto> Preferences { get; set; } = new();
    }

    public class NewsletterPreferenceDto
    {
        public string Preference { get; set; }

        public string Source { get; set; }

        public string SourceUrl { get; set; }
    }

    public class DownloadTokenResultDto
    {
        public string Token { get; set; }
    }
}

namespace Volo.CmsKit.Public.Newsletters
{
    public class NewsletterPreferenceDetailsDto
    {
        public string Preference { get; set; }

        public string DisplayPreference { get; set; }

        public bool IsSelectedByEmailAddress { get; set; }
    }

    public class UpdatePreferenceInput
    {
        public string EmailAddress { get; set; }

        public string Source { get; set; }

        public string SourceUrl { get; set; }

        public List<PreferenceDetailsDto> PreferenceDetails { get; set; } = new();
    }

    public class PreferenceDetailsDto
    {
        public string Preference { get; set; }

        public bool IsEnabled { get; set; }
    }
}
