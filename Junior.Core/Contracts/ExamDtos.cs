/*
 * Data contracts for exam administration: exam groups, exam sessions with the lookup lists their
 * editor offers, rows of the bookings export, and published legal documents together with the
 * request that publishes a new version. They are plain property bags with no behaviour of their
 * own. Only ExamGroupDto carries validation attributes. Non-nullable strings and lists start as
 * empty values, so a freshly created instance never holds null in them.
 */
using System.ComponentModel.DataAnnotations;

namespace Junior.Core.Contracts;

public sealed class ExamGroupDto
{
    public int Id { get; set; }
    /// <summary>
    /// Data-annotation validation rejects a missing Code and one longer than 10 characters, and
    /// reports these Hungarian messages.
    /// </summary>
    [Required(ErrorMessage = "A kód megadása kötelező.")]
    [StringLength(10, ErrorMessage = "A kód legfeljebb 10 karakter lehet.")]
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>An exam session; LanguageName, PlaceName and BookingCount are read-only list columns.</summary>
public sealed class ExamDto
{
    public int Id { get; set; }
    /// <summary>
    /// The date, times, language, venue, point limits and price are all nullable, so this DTO can
    /// carry an exam whose schedule is not filled in yet.
    /// </summary>
    public DateTime? ExamDate { get; set; }
    public int? LangId { get; set; }
    public string? LanguageName { get; set; }
    public int? PlaceId { get; set; }
    public string? PlaceName { get; set; }
    public DateTime? LabTime { get; set; }
    public DateTime? WriTime { get; set; }
    public DateTime? OrlTime { get; set; }
    public int? WriMaxPoint { get; set; }
    public int? OrlMaxPoint { get; set; }
    public int? Price { get; set; }
    public string? Note { get; set; }
    public bool Active { get; set; }
    public bool IsPrivate { get; set; }
    /// <summary>
    /// Carried as raw bytes; this type neither reads nor compares it.
    /// </summary>
    public byte[]? RowVersion { get; set; }
    public int BookingCount { get; set; }
}

/// <summary>The choices of the exam editor's language and venue lists.</summary>
public sealed class ExamLookupsDto
{
    /// <summary>
    /// Both lists start empty, so a consumer can enumerate them without null checks even when no
    /// choices were loaded.
    /// </summary>
    public List<LookupItemDto> Languages { get; set; } = [];
    public List<LookupItemDto> Venues { get; set; } = [];
}

public sealed class LookupItemDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>One row of the bookings workbook.</summary>
public sealed class BookingExportRowDto
{
    public string? Reference { get; set; }
    public string? Name { get; set; }
    public DateTime? BirthDate { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? SchoolName { get; set; }
    public string? SchoolAddress { get; set; }
    public DateTime? ExamDate { get; set; }
    public string? Language { get; set; }
    public string? Venue { get; set; }
    public string? GroupCode { get; set; }
    public DateTime? OrlTime { get; set; }
    public int? WriPoint { get; set; }
    /// <summary>
    /// The percentages are stored as given next to the integer points; this type does not derive
    /// them from the exam's max points.
    /// </summary>
    public double? WriPercent { get; set; }
    public int? OrlPoint { get; set; }
    public double? OrlPercent { get; set; }
    public bool Completed { get; set; }
    public bool WasPostponed { get; set; }
    public string? Status { get; set; }
    public string? BatchReference { get; set; }
    public string? BatchStatus { get; set; }
}

/// <summary>One published version of a legal document; BodyHtml is the body rendered by LegalDocumentMarkup.</summary>
public sealed class LegalDocumentDto
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string BodyHtml { get; set; } = "";
    public DateTime PublishedAt { get; set; }
    public string? PublishedBy { get; set; }
}

/// <summary>A new version to publish, based on the version the editor showed.</summary>
public sealed class LegalDocumentSaveDto
{
    public string? Title { get; set; }
    public string? Body { get; set; }
    /// <summary>
    /// An omitted BaseVersion reads as 0. Unlike LegalDocumentDto, Title and Body are nullable
    /// here, so a request body may leave them out.
    /// </summary>
    public int BaseVersion { get; set; }
    public string? PublishedBy { get; set; }
}
