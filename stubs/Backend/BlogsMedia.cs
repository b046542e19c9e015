// Stand-in for the CMS's media descriptor back-end: uploaded media bytes kept in memory (one store
// shared by all users), with their content type, for the media endpoint to serve.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.StaticFiles;
using Volo.Abp;
using Volo.CmsKit.Admin.MediaDescriptors;

namespace Stubs.Backend;

public class MediaDescriptorAdminStandIn : IMediaDescriptorAdminAppService
{
    private record Media(string EntityType, string Name, string ContentType, byte[] Content);

    private readonly Dictionary<Guid, Media> _media = new();

    public async Task<MediaDescriptorDto> CreateAsync(string entityType, CreateMediaInputWithStream inputStream)
    {
        StandInQuery.Required(entityType, "EntityType");
        StandInQuery.Required(inputStream?.Name, "Name");
        if (inputStream.File == null)
        {
            throw new UserFriendlyException("The File field is required.");
        }

        using var memoryStream = new MemoryStream();
        await inputStream.File.GetStream().CopyToAsync(memoryStream);

        // A generic or missing content type is taken from the file name, so images are served
        // as images.
        var contentType = inputStream.File.ContentType;
        if ((string.IsNullOrWhiteSpace(contentType) || contentType == "application/octet-stream")
            && !new FileExtensionContentTypeProvider().TryGetContentType(inputStream.Name, out contentType))
        {
            contentType = "application/octet-stream";
        }

        var id = Guid.NewGuid();
        lock (_media)
        {
            _media[id] = new Media(entityType, inputStream.Name, contentType, memoryStream.ToArray());
        }

        return new MediaDescriptorDto { Id = id };
    }

    /// <summary>The stored bytes and content type of a media, or false when there is none.</summary>
    public bool TryGetContent(Guid id, out byte[] content, out string contentType)
    {
        lock (_media)
        {
            var found = _media.TryGetValue(id, out var media);
            content = media?.Content;
            contentType = media?.ContentType;
            return found;
        }
    }
}
