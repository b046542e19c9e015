/*
 * Imports newsletter records from a CSV file chosen in a menu. FileChanged keeps the chosen file,
 * and ImportAsync copies it into memory (at most 10 MB), sends it to the import service, resets
 * the picker, closes the menu, shows a success message and tells the shared
 * NewslettersManagementState that the grid's data changed. _importing stays true for the duration
 * of the import.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using Volo.Abp.Content;
using Volo.CmsKit.Admin.Newsletters;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.Components;

public partial class NewslettersImportDropdownComponent : CmsKitProMudBlazorComponentBase
{
    private const long MaxFileSize = 10 * 1024 * 1024;

    [Inject]
    protected INewsletterRecordAdminAppService NewsletterRecordAdminAppService { get; set; } = default!;
    [Inject]
    protected NewslettersManagementState NewslettersManagementState { get; set; } = default!;

    private MudMenu _menu = default!;
    private bool _importing;

    protected UploadFileViewModel UploadFile { get; set; } = new UploadFileViewModel();

    private void FileChanged(IBrowserFile file)
    {
        UploadFile.File = file;
        // When the file is cleared, the name goes back to a fresh view model's default.
        UploadFile.FileName = file?.Name ?? new UploadFileViewModel().FileName;
    }

    private async Task ImportAsync()
    {
        if (UploadFile.File == null)
        {
            return;
        }

        _importing = true;
        try
        {
            using var content = new MemoryStream();
            await using (var stream = UploadFile.File.OpenReadStream(MaxFileSize))
            {
                await stream.CopyToAsync(content);
            }

            content.Position = 0;
            // The read stream is closed before the upload, and the rewound copy is what gets sent.
            await NewsletterRecordAdminAppService.ImportCsvAsync(new RemoteStreamContent(content, UploadFile.File.Name, UploadFile.File.ContentType));
            // The picker is reset only after a successful import, so a failed one keeps the file
            // for another try.
            UploadFile = new UploadFileViewModel();
            await _menu.CloseMenuAsync();
            await Notify.Success(L["ImportedSuccessfully"]);
            await NewslettersManagementState.DataGridChangedAsync();
        }
        catch (Exception exception)
        {
            await HandleErrorAsync(exception);
        }
        finally
        {
            // Cleared in finally, so that both success and failure end the importing state.
            _importing = false;
        }
    }
}
