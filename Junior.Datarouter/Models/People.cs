/*
 * Entities for people and places. A school holds candidates and teachers. A candidate optionally
 * links to a school and to a parent, and a parent lists its children. A teacher links to a school
 * and lists its batches and access codes, and PostalCode is a lookup of code, city and optional
 * part.
 */
namespace Junior.Datarouter.Models;

public class School
{
    public int SchoolId { get; set; }
    public string Name { get; set; } = "";
    public ICollection<Candidate> Candidates { get; set; } = new List<Candidate>();
    public ICollection<Teacher> Teachers { get; set; } = new List<Teacher>();
}

/// <summary>An exam candidate; the personal fields are cleared when the candidate is anonymized.</summary>
public class Candidate
{
    public int CandidateId { get; set; }
    /// <summary>
    /// Name is declared non-nullable with an empty default, unlike the nullable contact fields
    /// below it.
    /// </summary>
    public string Name { get; set; } = "";
    public DateTime? BirthDate { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PostCode { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// A null AnonymizedAt means the candidate's personal fields have not been cleared.
    /// </summary>
    public DateTime? AnonymizedAt { get; set; }
    public int? SchoolId { get; set; }
    public School? School { get; set; }
    public int? ParentId { get; set; }
    public Parent? Parent { get; set; }
    public ICollection<Booking> Bookings { get; set; } = new List<Booking>();
}

/// <summary>A candidate's parent or guardian, shared by siblings.</summary>
public class Parent
{
    public int ParentId { get; set; }
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PostCode { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? Relationship { get; set; }
    public string? IdNumber { get; set; }
    /// <summary>
    /// A parent carries its own AnonymizedAt, kept apart from the timestamps of its children.
    /// </summary>
    public DateTime? AnonymizedAt { get; set; }
    public ICollection<Candidate> Children { get; set; } = new List<Candidate>();
}

public class Teacher
{
    public int TeacherId { get; set; }
    public string? Email { get; set; }
    public int? SchoolId { get; set; }
    public School? School { get; set; }
    public ICollection<RegistrationBatch> Batches { get; set; } = new List<RegistrationBatch>();
    public ICollection<TeacherAccessCode> AccessCodes { get; set; } = new List<TeacherAccessCode>();
}

public class PostalCode
{
    public int PostalCodeId { get; set; }
    /// <summary>
    /// Code is a string, so leading zeros are kept.
    /// </summary>
    public string Code { get; set; } = "";
    public string City { get; set; } = "";
    public string? Part { get; set; }
}
