// Stand-in for the CMS's media descriptor admin contracts: uploading a media file for an entity
// type, as the blog post pages do for a cover image.
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Content;

namespace Volo.CmsKit.Admin.MediaDescriptors;

public class CreateMediaInputWithStream
{
    public string Name { get; set; }

    public RemoteStreamContent File { get; set; }
}

public class MediaDescriptorDto : EntityDto<Guid>
{
}

public interface IMediaDescriptorAdminAppService : IApplicationService
{
    Task<MediaDescriptorDto> CreateAsync(string entityType, CreateMediaInputWithStream inputStream);
}
