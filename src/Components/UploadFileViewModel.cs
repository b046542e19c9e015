/*
 * Holds an upload form's chosen browser file, its display name and a fixed ".csv" accept filter.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Volo.CmsKit.Pro.Admin.Blazor.MudBlazor.Pages.CmsKit.Components;
public class UploadFileViewModel
{
    public IBrowserFile? File { get; set; }
    public string? FileName { get; set; } = "Choose File...";
    public readonly string Accept = ".csv";
}
