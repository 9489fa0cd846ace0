/*
 * Entity classes for exam scheduling. A venue holds rooms and exams. An exam has an optional
 * language and venue, times and maximum points for its parts, a price, flags, and collections of
 * groups and bookings. A group belongs to one exam and optionally names a room and an invigilator
 * for each part. A booking ties a candidate to an exam, and optionally to a group and a
 * registration batch. Each relation is an id property next to a navigation property, and every
 * collection starts as an empty list, so a new object can be added to without a null check.
 */
namespace Junior.Datarouter.Models;

public class Venue
{
    public int VenueId { get; set; }
    public string Name { get; set; } = "";
    public ICollection<Room> Rooms { get; set; } = new List<Room>();
    public ICollection<Exam> Exams { get; set; } = new List<Exam>();
}

public class Room
{
    public int RoomId { get; set; }
    public int VenueId { get; set; }
    public Venue? Venue { get; set; }
}

public class Invigilator
{
    public int InvigilatorId { get; set; }
}

public class Language
{
    public int LanguageId { get; set; }
    public string Name { get; set; } = "";
    public ICollection<Exam> Exams { get; set; } = new List<Exam>();
}

public class ExamGroup
{
    public int ExamGroupId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

public class Exam
{
    public int ExamId { get; set; }
    /// <summary>
    /// Every scheduling field of an exam is nullable, so an exam row can exist before its date,
    /// language or venue is set.
    /// </summary>
    public DateTime? ExamDate { get; set; }
    public int? LanguageId { get; set; }
    public Language? Language { get; set; }
    public int? VenueId { get; set; }
    public Venue? Venue { get; set; }
    /// <summary>
    /// The three time prefixes match Group's Lab, Wri and Orl invigilator pairs.
    /// </summary>
    public DateTime? LabTime { get; set; }
    public DateTime? WriTime { get; set; }
    public DateTime? OrlTime { get; set; }
    /// <summary>
    /// Maximum points exist only for Wri and Orl; Lab has a time but no point field.
    /// </summary>
    public int? WriMaxPoint { get; set; }
    public int? OrlMaxPoint { get; set; }
    public int? Price { get; set; }
    public string? Note { get; set; }
    public bool Active { get; set; }
    public bool IsPrivate { get; set; }
    public string? ResultsLockedBy { get; set; }
    public byte[]? RowVersion { get; set; }
    public ICollection<Group> Groups { get; set; } = new List<Group>();
    public ICollection<Booking> Bookings { get; set; } = new List<Booking>();
}

/// <summary>A group of an exam, with its room and the invigilators of its three parts.</summary>
public class Group
{
    public int GroupId { get; set; }
    public string? Code { get; set; }
    /// <summary>
    /// ExamId is a non-nullable int, so every group names an exam, while its room and all three
    /// invigilators may be left unset.
    /// </summary>
    public int ExamId { get; set; }
    public Exam? Exam { get; set; }
    public int? RoomId { get; set; }
    public Room? Room { get; set; }
    public int? LabInvigilatorId { get; set; }
    public Invigilator? LabInvigilator { get; set; }
    public int? WriInvigilatorId { get; set; }
    public Invigilator? WriInvigilator { get; set; }
    public int? OrlInvigilatorId { get; set; }
    public Invigilator? OrlInvigilator { get; set; }
    public ICollection<Booking> Bookings { get; set; } = new List<Booking>();
}

public class Booking
{
    public int BookingId { get; set; }
    public string? Reference { get; set; }
    public string? Status { get; set; }
    public string? StatusChangedBy { get; set; }
    public string? StatusReason { get; set; }
    /// <summary>
    /// ExamId and CandidateId are required; BatchId and GroupId are nullable, so a booking can
    /// exist outside any batch or group.
    /// </summary>
    public int ExamId { get; set; }
    public Exam? Exam { get; set; }
    public int CandidateId { get; set; }
    public Candidate? Candidate { get; set; }
    public int? BatchId { get; set; }
    public RegistrationBatch? Batch { get; set; }
    public int? GroupId { get; set; }
    public Group? Group { get; set; }
}
