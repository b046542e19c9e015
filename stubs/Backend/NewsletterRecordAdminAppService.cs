// Stand-in for the CMS's newsletter back-end: newsletter records (an address with its preferences,
// each with the source and URL it was recorded from) in one in-memory store, their one-off download
// tokens, the CSV the export endpoint answers and the import that reads that CSV back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;
using Volo.CmsKit.Admin.Newsletters;
using Volo.CmsKit.Public.Newsletters;

namespace Stubs.Backend;

/// <summary>
/// Unlike the CmsKit newsletter admin service, which carries Authorize attributes for its
/// permissions, no method of this stub checks a permission; access to the export rests only on the
/// download token.
/// </summary>
public class NewsletterRecordAdminAppService : INewsletterRecordAdminAppService, IStandInSeeded
{
    /// <summary>The preferences the public site offers: stored name and display text.</summary>
    public static readonly IReadOnlyList<(string Name, string DisplayName)> PreferenceDefinitions =
    [
        ("Default", "General news"),
        ("Technology", "Technology articles"),
        ("Events", "Events and meetups")
    ];

    /// <summary>The columns the export writes and the import reads.</summary>
    public static readonly string[] CsvColumns = ["EmailAddress", "Preference", "Source", "SourceUrl", "CreationTime"];

    private static readonly TimeSpan DownloadTokenLifetime = TimeSpan.FromMinutes(5);

    private readonly List<Record> _records = new();
    private readonly Dictionary<string, DateTime> _downloadTokens = new();

    private class Record
    {
        public Guid Id { get; set; }
        public string EmailAddress { get; set; }
        public DateTime CreationTime { get; set; }
        public List<Preference> Preferences { get; } = new();
    }

    private class Preference
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string SourceUrl { get; set; }
    }

    public Task<List<string>> GetNewsletterPreferencesAsync()
    {
        return Task.FromResult(PreferenceDefinitions.Select(x => x.Name).ToList());
    }

    public Task<List<NewsletterPreferenceDetailsDto>> GetNewsletterPreferencesAsync(string emailAddress)
    {
        StandInQuery.Required(emailAddress, "EmailAddress");
        lock (_records)
        {
            var record = Find(emailAddress);
            return Task.FromResult(PreferenceDefinitions.Select(x => new NewsletterPreferenceDetailsDto
            {
                Preference = x.Name,
                DisplayPreference = x.DisplayName,
                IsSelectedByEmailAddress = record != null && record.Preferences.Any(p => SameText(p.Name, x.Name))
            }).ToList());
        }
    }

    public Task<PagedResultDto<NewsletterRecordDto>> GetListAsync(GetNewsletterRecordsRequestInput input)
    {
        lock (_records)
        {
            var matches = _records
                .Where(r => input.EmailAddress.IsNullOrWhiteSpace() || r.EmailAddress.Contains(input.EmailAddress.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(r => NoFilter(input.Preference, input.Source) || Matching(r, input.Preference, input.Source).Any())
                .Select(r => new NewsletterRecordDto
                {
                    Id = r.Id,
                    EmailAddress = r.EmailAddress,
                    CreationTime = r.CreationTime,
                    Preferences = r.Preferences.Select(p => p.Name).ToList()
                })
                .SortBy(null, "CreationTime DESC, EmailAddress")
                .ToList();

            return Task.FromResult(new PagedResultDto<NewsletterRecordDto>(matches.Count, matches.PageBy(input.SkipCount, input.MaxResultCount)));
        }
    }

    public Task<NewsletterRecordWithDetailsDto> GetAsync(Guid id)
    {
        lock (_records)
        {
            var record = _records.FirstOrDefault(r => r.Id == id)
                         ?? throw new UserFriendlyException("The newsletter record does not exist.");
            return Task.FromResult(new NewsletterRecordWithDetailsDto
            {
                Id = record.Id,
                EmailAddress = record.EmailAddress,
                CreationTime = record.CreationTime,
                Preferences = record.Preferences.Select(p => new NewsletterPreferenceDto
                {
                    Preference = p.Name,
                    Source = p.Source,
                    SourceUrl = p.SourceUrl
                }).ToList()
            });
        }
    }

    public Task UpdatePreferencesAsync(UpdatePreferenceInput input)
    {
        StandInQuery.Required(input.EmailAddress, "EmailAddress");
        var details = input.PreferenceDetails ?? new List<PreferenceDetailsDto>();
        foreach (var detail in details)
        {
            CheckPreference(detail.Preference);
        }

        lock (_records)
        {
            var record = Find(input.EmailAddress)
                         ?? throw new UserFriendlyException($"There is no newsletter record for {input.EmailAddress}.");
            foreach (var detail in details)
            {
                var existing = record.Preferences.FirstOrDefault(p => SameText(p.Name, detail.Preference));
                if (detail.IsEnabled && existing == null)
                {
                    record.Preferences.Add(new Preference
                    {
                        Name = Definition(detail.Preference),
                        Source = input.Source ?? string.Empty,
                        SourceUrl = input.SourceUrl ?? string.Empty
                    });
                }
                else if (!detail.IsEnabled && existing != null)
                {
                    record.Preferences.Remove(existing);
                }
            }
        }

        return Task.CompletedTask;
    }

    public Task<DownloadTokenResultDto> GetDownloadTokenAsync()
    {
        var token = Guid.NewGuid().ToString("N");
        lock (_downloadTokens)
        {
            _downloadTokens[token] = DateTime.UtcNow + DownloadTokenLifetime;
        }

        return Task.FromResult(new DownloadTokenResultDto { Token = token });
    }

    /// <summary>Accepts a download token once, if it was issued and has not expired.</summary>
    public bool UseDownloadToken(string token)
    {
        if (token.IsNullOrWhiteSpace())
        {
            return false;
        }

        lock (_downloadTokens)
        {
            return _downloadTokens.Remove(token, out var expires) && expires > DateTime.UtcNow;
        }
    }

    /// <summary>
    /// The export: one row per matching preference of an address (an address with no preferences
    /// gets one row with a blank preference when no filter is set), in the list's order.
    /// </summary>
    public string ExportCsv(string preference, string source)
    {
        var csv = new StringBuilder();
        WriteCsvRow(csv, CsvColumns);
        lock (_records)
        {
            foreach (var record in _records.SortBy(null, "CreationTime DESC, EmailAddress"))
            {
                var creationTime = record.CreationTime.ToString("o", CultureInfo.InvariantCulture);
                var rows = Matching(record, preference, source).ToList();
                if (rows.Count == 0 && record.Preferences.Count == 0 && NoFilter(preference, source))
                {
                    WriteCsvRow(csv, [record.EmailAddress, string.Empty, string.Empty, string.Empty, creationTime]);
                }

                foreach (var row in rows)
                {
                    WriteCsvRow(csv, [record.EmailAddress, row.Name, row.Source, row.SourceUrl, creationTime]);
                }
            }
        }

        return csv.ToString();
    }

    public async Task ImportCsvAsync(IRemoteStreamContent file)
    {
        if (file == null)
        {
            throw new UserFriendlyException("Choose a CSV file to import.");
        }

        string text;
        using (var reader = new StreamReader(file.GetStream(), Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
        {
            text = await reader.ReadToEndAsync();
        }

        var rows = ReadCsv(text);
        if (rows.Count == 0)
        {
            throw new UserFriendlyException("The file is empty.");
        }

        var header = rows[0].Select(x => x.Trim()).ToList();
        int Column(string name) => header.FindIndex(x => SameText(x, name));
        var emailColumn = Column("EmailAddress");
        var preferenceColumn = Column("Preference");
        if (emailColumn < 0 || preferenceColumn < 0)
        {
            throw new UserFriendlyException("The file needs the columns " + string.Join(", ", CsvColumns) + " (EmailAddress and Preference at least).");
        }

        var sourceColumn = Column("Source");
        var sourceUrlColumn = Column("SourceUrl");
        var creationTimeColumn = Column("CreationTime");
        string Cell(List<string> row, int column) => column >= 0 && column < row.Count ? row[column].Trim() : string.Empty;

        // Everything is checked before anything is stored, so a bad file changes nothing.
        var imported = new List<(string Email, string Preference, string Source, string SourceUrl, DateTime? CreationTime)>();
        for (var i = 1; i < rows.Count; i++)
        {
            var row = rows[i];
            if (row.All(string.IsNullOrWhiteSpace))
            {
                continue;
            }

            var line = $"Row {i + 1}: ";
            var email = Cell(row, emailColumn);
            if (!MailAddress.TryCreate(email, out var parsed) || parsed.Address != email)
            {
                throw new UserFriendlyException(line + $"\"{email}\" is not an email address.");
            }

            var preference = Cell(row, preferenceColumn);
            if (preference.Length > 0 && !PreferenceDefinitions.Any(x => SameText(x.Name, preference)))
            {
                throw new UserFriendlyException(line + $"unknown preference \"{preference}\".");
            }

            DateTime? creationTime = null;
            var creationTimeText = Cell(row, creationTimeColumn);
            if (creationTimeText.Length > 0)
            {
                if (!DateTime.TryParse(creationTimeText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value))
                {
                    throw new UserFriendlyException(line + $"\"{creationTimeText}\" is not a date.");
                }

                creationTime = value;
            }

            imported.Add((email, preference.Length > 0 ? Definition(preference) : null, Cell(row, sourceColumn), Cell(row, sourceUrlColumn), creationTime));
        }

        if (imported.Count == 0)
        {
            throw new UserFriendlyException("The file has no rows to import.");
        }

        lock (_records)
        {
            foreach (var row in imported)
            {
                Store(row.Email, row.Preference, row.Source, row.SourceUrl, row.CreationTime);
            }
        }
    }

    /// <summary>Adds the "newsletters" rows of the seed file: addresses, each with its preferences.</summary>
    public void Seed(JsonElement seed)
    {
        if (!seed.TryGetProperty("newsletters", out var newsletters))
        {
            return;
        }

        lock (_records)
        {
            foreach (var item in newsletters.EnumerateArray())
            {
                var email = item.GetProperty("emailAddress").GetString();
                DateTime? creationTime = item.TryGetProperty("creationTime", out var time) ? time.GetDateTime() : null;
                Store(email, null, null, null, creationTime);
                if (!item.TryGetProperty("preferences", out var preferences))
                {
                    continue;
                }

                foreach (var preference in preferences.EnumerateArray())
                {
                    var name = preference.GetProperty("preference").GetString();
                    CheckPreference(name);
                    Store(email,
                        Definition(name),
                        preference.TryGetProperty("source", out var source) ? source.GetString() : null,
                        preference.TryGetProperty("sourceUrl", out var sourceUrl) ? sourceUrl.GetString() : null,
                        creationTime);
                }
            }
        }
    }

    /// <summary>Adds the address if new, then adds the preference or changes its source. Call inside the lock.</summary>
    private void Store(string email, string preference, string source, string sourceUrl, DateTime? creationTime)
    {
        StandInQuery.Required(email, "EmailAddress");
        var record = Find(email);
        if (record == null)
        {
            record = new Record
            {
                Id = Guid.NewGuid(),
                EmailAddress = email.Trim(),
                CreationTime = creationTime ?? DateTime.Now
            };
            _records.Add(record);
        }

        if (preference == null)
        {
            return;
        }

        var existing = record.Preferences.FirstOrDefault(p => SameText(p.Name, preference));
        if (existing == null)
        {
            existing = new Preference { Name = preference };
            record.Preferences.Add(existing);
        }

        existing.Source = source ?? string.Empty;
        existing.SourceUrl = sourceUrl ?? string.Empty;
    }

    private Record Find(string email)
    {
        return _records.FirstOrDefault(r => SameText(r.EmailAddress, email.Trim()));
    }

    /// <summary>The record's preferences that match both filters (a blank filter matches all).</summary>
    private static IEnumerable<Preference> Matching(Record record, string preference, string source)
    {
        return record.Preferences.Where(p =>
            (preference.IsNullOrWhiteSpace() || SameText(p.Name, preference.Trim())) &&
            (source.IsNullOrWhiteSpace() || (p.Source ?? string.Empty).Contains(source.Trim(), StringComparison.OrdinalIgnoreCase)));
    }

    private static bool NoFilter(string preference, string source)
    {
        return preference.IsNullOrWhiteSpace() && source.IsNullOrWhiteSpace();
    }

    private static void CheckPreference(string preference)
    {
        StandInQuery.Required(preference, "Preference");
        if (!PreferenceDefinitions.Any(x => SameText(x.Name, preference)))
        {
            throw new UserFriendlyException($"Unknown preference \"{preference}\".");
        }
    }

    private static string Definition(string preference)
    {
        return PreferenceDefinitions.First(x => SameText(x.Name, preference)).Name;
    }

    private static bool SameText(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    private static void WriteCsvRow(StringBuilder csv, IEnumerable<string> cells)
    {
        csv.AppendJoin(',', cells.Select(cell =>
        {
            cell ??= string.Empty;
            return cell.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell;
        }));
        csv.Append("\r\n");
    }

    /// <summary>Reads CSV text (RFC 4180: quoted cells may hold commas, quotes and line breaks).</summary>
    private static List<List<string>> ReadCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    cell.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Clear();
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                row.Add(cell.ToString());
                cell.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else
            {
                cell.Append(c);
            }
        }

        if (quoted)
        {
            throw new UserFriendlyException("The file ends inside a quoted cell.");
        }

        if (cell.Length > 0 || row.Count > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }

        return rows;
    }
}
