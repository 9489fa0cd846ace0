/*
 * Builds the whole 'app' schema on SQLite in one step. Every table but RuntimeSettings gets an
 * autoincrement integer key; RuntimeSettings is keyed by its text Key. Up creates each table
 * before any table that points at it, then inserts seed rows for exam groups, languages, mail
 * rules, print layouts and the portal state, then adds the indexes. Down drops tables holding a
 * foreign key before the table they reference. The delete rules decide what the endpoints must
 * check themselves: Restrict blocks deleting a row others still point at, SetNull detaches them,
 * and Cascade deletes them too.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Junior.Datarouter.Migrations
{
    /// <inheritdoc />
    public partial class CreateSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table below names the 'app' schema, so the schema is ensured before the first
            // CreateTable.
            migrationBuilder.EnsureSchema(
                name: "app");

            // Only the key, TimestampUtc and Action are required. An entry with no actor or target
            // still saves, and TargetId is text, so numeric ids are stored in their string form.
            migrationBuilder.CreateTable(
                name: "AuditLogs",
                schema: "app",
                columns: table => new
                {
                    AuditLogId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TimestampUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Actor = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Action = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    TargetType = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    TargetId = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    Context = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditLogs", x => x.AuditLogId);
                });

            // The mail queue. A row counts as unsent while SentAt is null, and AttemptCount and
            // LastError record the failed tries; the outbox endpoints derive pending, retrying,
            // stuck and sent from SentAt and AttemptCount alone. To is capped at 320 characters.
            // Subject and Body are required, and IsHtml says how Body is to be read. RuleKey
            // shares the 60-character limit of MailRules.Key, but no foreign key links them.
            migrationBuilder.CreateTable(
                name: "EmailOutbox",
                schema: "app",
                columns: table => new
                {
                    EmailOutboxId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RuleKey = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    To = table.Column<string>(type: "TEXT", maxLength: 320, nullable: false),
                    ToName = table.Column<string>(type: "TEXT", nullable: true),
                    Subject = table.Column<string>(type: "TEXT", nullable: false),
                    Body = table.Column<string>(type: "TEXT", nullable: false),
                    IsHtml = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SentAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    AttemptCount = table.Column<int>(type: "INTEGER", nullable: false),
                    LastError = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailOutbox", x => x.EmailOutboxId);
                });

            // Code is capped at 10 characters, the same limit SaveGroupAsync enforces, and
            // IX_ExamGroups_Code makes it unique. Name is required but may hold empty text.
            migrationBuilder.CreateTable(
                name: "ExamGroups",
                schema: "app",
                columns: table => new
                {
                    ExamGroupId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExamGroups", x => x.ExamGroupId);
                });

            // Holds only its key here. Groups points at it from three separate columns, all with
            // Restrict.
            migrationBuilder.CreateTable(
                name: "Invigilators",
                schema: "app",
                columns: table => new
                {
                    InvigilatorId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invigilators", x => x.InvigilatorId);
                });

            // Name is required. Exams refer to a language with Restrict, so a language in use
            // cannot be deleted.
            migrationBuilder.CreateTable(
                name: "Languages",
                schema: "app",
                columns: table => new
                {
                    LanguageId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Languages", x => x.LanguageId);
                });

            // A row is identified within a document by DocumentKey together with Version, which
            // the composite index below makes unique. Title is capped at 200 characters and
            // PublishedBy is optional.
            migrationBuilder.CreateTable(
                name: "LegalDocumentVersions",
                schema: "app",
                columns: table => new
                {
                    LegalDocumentVersionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DocumentKey = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Body = table.Column<string>(type: "TEXT", nullable: false),
                    PublishedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PublishedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LegalDocumentVersions", x => x.LegalDocumentVersionId);
                });

            // Key is capped at 60 characters and made unique by IX_MailRules_Key, the database
            // side of the key_taken check. TriggerEvent, Recipient and AttachmentType are short
            // optional texts. IsSystem is set on the seeded rows, and the delete endpoint refuses
            // to remove those.
            migrationBuilder.CreateTable(
                name: "MailRules",
                schema: "app",
                columns: table => new
                {
                    MailRuleId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    TriggerEvent = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Recipient = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    AttachmentType = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    IsEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystem = table.Column<bool>(type: "INTEGER", nullable: false),
                    Subject = table.Column<string>(type: "TEXT", nullable: true),
                    Body = table.Column<string>(type: "TEXT", nullable: true),
                    AttachmentName = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MailRules", x => x.MailRuleId);
                });

            // Every column except the key is nullable and length-limited. Candidates point here
            // with SetNull, so deleting a parent keeps the candidate but clears its ParentId.
            migrationBuilder.CreateTable(
                name: "Parents",
                schema: "app",
                columns: table => new
                {
                    ParentId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    PostCode = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    City = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Address = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Relationship = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    IdNumber = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    AnonymizedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Parents", x => x.ParentId);
                });

            // Code and City are required. The same code may be stored once for each of several
            // cities, because only the pair is unique below; Part is optional.
            migrationBuilder.CreateTable(
                name: "PostalCodes",
                schema: "app",
                columns: table => new
                {
                    PostalCodeId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    City = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Part = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PostalCodes", x => x.PostalCodeId);
                });

            // OffsetXmm and OffsetYmm are required REAL values, while LineFactor may be null. Key
            // is capped at 40 characters and unique by index, and two layouts are seeded below.
            migrationBuilder.CreateTable(
                name: "PrintLayouts",
                schema: "app",
                columns: table => new
                {
                    PrintLayoutId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    DisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    OffsetXmm = table.Column<double>(type: "REAL", nullable: false),
                    OffsetYmm = table.Column<double>(type: "REAL", nullable: false),
                    LineFactor = table.Column<double>(type: "REAL", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrintLayouts", x => x.PrintLayoutId);
                });

            // Two open flags and an update time. A single row is seeded below, with explicit id 1.
            migrationBuilder.CreateTable(
                name: "RegistrationPortalState",
                schema: "app",
                columns: table => new
                {
                    RegistrationPortalStateId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IndividualOpen = table.Column<bool>(type: "INTEGER", nullable: false),
                    GroupOpen = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RegistrationPortalState", x => x.RegistrationPortalStateId);
                });

            // The text Key is the primary key itself, so each setting has at most one row, which
            // RuntimeConfigEndpoints.WriteAsync relies on for its insert-or-update. Key is capped
            // at 80 characters and the nullable Value at 400.
            migrationBuilder.CreateTable(
                name: "RuntimeSettings",
                schema: "app",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                    Value = table.Column<string>(type: "TEXT", maxLength: 400, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RuntimeSettings", x => x.Key);
                });

            // Candidates and teachers both point here with SetNull, so deleting a school keeps
            // them and clears their SchoolId.
            migrationBuilder.CreateTable(
                name: "Schools",
                schema: "app",
                columns: table => new
                {
                    SchoolId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Schools", x => x.SchoolId);
                });

            // Sorozat is an optional text of at most 4 characters. SerpaCustomers and Invoices
            // point here with SetNull.
            migrationBuilder.CreateTable(
                name: "SerpaExports",
                schema: "app",
                columns: table => new
                {
                    SerpaExportId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Sorozat = table.Column<string>(type: "TEXT", maxLength: 4, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SerpaExports", x => x.SerpaExportId);
                });

            // Exams point here with SetNull but Rooms with Restrict. A venue that still has rooms
            // cannot be deleted, while one referenced only by exams can, leaving those exams
            // without a venue.
            migrationBuilder.CreateTable(
                name: "Venues",
                schema: "app",
                columns: table => new
                {
                    VenueId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Venues", x => x.VenueId);
                });

            // Attachment content is held in the row itself as a BLOB. FileName is required and
            // capped at 255 characters, and ContentType is optional.
            migrationBuilder.CreateTable(
                name: "EmailOutboxAttachments",
                schema: "app",
                columns: table => new
                {
                    EmailOutboxAttachmentId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EmailOutboxId = table.Column<int>(type: "INTEGER", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Content = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailOutboxAttachments", x => x.EmailOutboxAttachmentId);
                    // With Cascade, deleting a queued message, as the outbox cancel endpoint does,
                    // deletes its attachment rows too.
                    table.ForeignKey(
                        name: "FK_EmailOutboxAttachments_EmailOutbox_EmailOutboxId",
                        column: x => x.EmailOutboxId,
                        principalSchema: "app",
                        principalTable: "EmailOutbox",
                        principalColumn: "EmailOutboxId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Name is required and every other field is optional, including the school and parent
            // links. No column here is length-limited.
            migrationBuilder.CreateTable(
                name: "Candidates",
                schema: "app",
                columns: table => new
                {
                    CandidateId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    BirthDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    PostCode = table.Column<string>(type: "TEXT", nullable: true),
                    City = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    AnonymizedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    SchoolId = table.Column<int>(type: "INTEGER", nullable: true),
                    ParentId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Candidates", x => x.CandidateId);
                    // SetNull on both links: deleting a parent or a school keeps the candidate and
                    // clears the matching column.
                    table.ForeignKey(
                        name: "FK_Candidates_Parents_ParentId",
                        column: x => x.ParentId,
                        principalSchema: "app",
                        principalTable: "Parents",
                        principalColumn: "ParentId",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Candidates_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalSchema: "app",
                        principalTable: "Schools",
                        principalColumn: "SchoolId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Email is optional and capped at 256 characters. IX_Teachers_Email indexes it without
            // uniqueness, so two teachers may share an address.
            migrationBuilder.CreateTable(
                name: "Teachers",
                schema: "app",
                columns: table => new
                {
                    TeacherId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    SchoolId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Teachers", x => x.TeacherId);
                    // Deleting a school clears SchoolId on its teachers instead of deleting them.
                    table.ForeignKey(
                        name: "FK_Teachers_Schools_SchoolId",
                        column: x => x.SchoolId,
                        principalSchema: "app",
                        principalTable: "Schools",
                        principalColumn: "SchoolId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Code is capped at 15 characters and unique by index. SerpaExportId is optional and
            // set to null when its export is deleted, so the customer row outlives the export.
            migrationBuilder.CreateTable(
                name: "SerpaCustomers",
                schema: "app",
                columns: table => new
                {
                    SerpaCustomerId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 15, nullable: true),
                    Source = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    SerpaExportId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SerpaCustomers", x => x.SerpaCustomerId);
                    table.ForeignKey(
                        name: "FK_SerpaCustomers_SerpaExports_SerpaExportId",
                        column: x => x.SerpaExportId,
                        principalSchema: "app",
                        principalTable: "SerpaExports",
                        principalColumn: "SerpaExportId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Every field except the key, Active and IsPrivate is nullable, so an exam can exist
            // with no date, language or venue. RowVersion is a BLOB marked as the row version;
            // SaveExamAsync sets its original value on update to detect edits made in between.
            // ResultsLockedBy is optional text of up to 256 characters.
            migrationBuilder.CreateTable(
                name: "Exams",
                schema: "app",
                columns: table => new
                {
                    ExamId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ExamDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LanguageId = table.Column<int>(type: "INTEGER", nullable: true),
                    VenueId = table.Column<int>(type: "INTEGER", nullable: true),
                    LabTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    WriTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    OrlTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    WriMaxPoint = table.Column<int>(type: "INTEGER", nullable: true),
                    OrlMaxPoint = table.Column<int>(type: "INTEGER", nullable: true),
                    Price = table.Column<int>(type: "INTEGER", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    Active = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPrivate = table.Column<bool>(type: "INTEGER", nullable: false),
                    ResultsLockedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    RowVersion = table.Column<byte[]>(type: "BLOB", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Exams", x => x.ExamId);
                    // Restrict: a language cannot be deleted while any exam refers to it.
                    table.ForeignKey(
                        name: "FK_Exams_Languages_LanguageId",
                        column: x => x.LanguageId,
                        principalSchema: "app",
                        principalTable: "Languages",
                        principalColumn: "LanguageId",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull: deleting a venue keeps its exams and clears their VenueId.
                    table.ForeignKey(
                        name: "FK_Exams_Venues_VenueId",
                        column: x => x.VenueId,
                        principalSchema: "app",
                        principalTable: "Venues",
                        principalColumn: "VenueId",
                        onDelete: ReferentialAction.SetNull);
                });

            // VenueId is required, so every room belongs to a venue. The Restrict rule below
            // blocks deleting a venue that still has rooms.
            migrationBuilder.CreateTable(
                name: "Rooms",
                schema: "app",
                columns: table => new
                {
                    RoomId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    VenueId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rooms", x => x.RoomId);
                    // Restrict rather than Cascade, so rooms are never removed as a side effect of
                    // deleting a venue.
                    table.ForeignKey(
                        name: "FK_Rooms_Venues_VenueId",
                        column: x => x.VenueId,
                        principalSchema: "app",
                        principalTable: "Venues",
                        principalColumn: "VenueId",
                        onDelete: ReferentialAction.Restrict);
                });

            // Reference is capped at 40 characters and unique by index. The billing columns are
            // all optional with fixed limits, and TeacherId is an optional link. Bookings,
            // consents, invoices, bank transactions and access codes all point at BatchId.
            migrationBuilder.CreateTable(
                name: "RegistrationBatches",
                schema: "app",
                columns: table => new
                {
                    BatchId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Reference = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    DeclaredAmount = table.Column<int>(type: "INTEGER", nullable: true),
                    PaidAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    BillingMode = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BillingName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    BillingZip = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    BillingCity = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    BillingAddress = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    BillingTaxNumber = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    TeacherId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RegistrationBatches", x => x.BatchId);
                    // SetNull: a batch is kept when its teacher is deleted.
                    table.ForeignKey(
                        name: "FK_RegistrationBatches_Teachers_TeacherId",
                        column: x => x.TeacherId,
                        principalSchema: "app",
                        principalTable: "Teachers",
                        principalColumn: "TeacherId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Each group must belong to one exam and may name a room and three separate
            // invigilators. Code is optional and capped at 10 characters.
            migrationBuilder.CreateTable(
                name: "Groups",
                schema: "app",
                columns: table => new
                {
                    GroupId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    ExamId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoomId = table.Column<int>(type: "INTEGER", nullable: true),
                    LabInvigilatorId = table.Column<int>(type: "INTEGER", nullable: true),
                    WriInvigilatorId = table.Column<int>(type: "INTEGER", nullable: true),
                    OrlInvigilatorId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Groups", x => x.GroupId);
                    // Cascade: deleting an exam deletes its groups with it. Bookings in those
                    // groups are then detached through their SetNull rule.
                    table.ForeignKey(
                        name: "FK_Groups_Exams_ExamId",
                        column: x => x.ExamId,
                        principalSchema: "app",
                        principalTable: "Exams",
                        principalColumn: "ExamId",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict on this invigilator column and the two that follow: an invigilator
                    // named in any group cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Groups_Invigilators_LabInvigilatorId",
                        column: x => x.LabInvigilatorId,
                        principalSchema: "app",
                        principalTable: "Invigilators",
                        principalColumn: "InvigilatorId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Groups_Invigilators_OrlInvigilatorId",
                        column: x => x.OrlInvigilatorId,
                        principalSchema: "app",
                        principalTable: "Invigilators",
                        principalColumn: "InvigilatorId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Groups_Invigilators_WriInvigilatorId",
                        column: x => x.WriInvigilatorId,
                        principalSchema: "app",
                        principalTable: "Invigilators",
                        principalColumn: "InvigilatorId",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a room assigned to any group cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Groups_Rooms_RoomId",
                        column: x => x.RoomId,
                        principalSchema: "app",
                        principalTable: "Rooms",
                        principalColumn: "RoomId",
                        onDelete: ReferentialAction.Restrict);
                });

            // RowHash is capped at 64 characters and unique by index, so inserting a second row
            // with the same hash fails. Status and ExtractedReference are short optional texts,
            // both indexed.
            migrationBuilder.CreateTable(
                name: "BankTransactions",
                schema: "app",
                columns: table => new
                {
                    BankTransactionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    RowHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    ExtractedReference = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    MatchedBatchId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BankTransactions", x => x.BankTransactionId);
                    // SetNull: deleting a batch keeps the transaction and clears its match.
                    table.ForeignKey(
                        name: "FK_BankTransactions_RegistrationBatches_MatchedBatchId",
                        column: x => x.MatchedBatchId,
                        principalSchema: "app",
                        principalTable: "RegistrationBatches",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.SetNull);
                });

            // The subject's name, e-mail, IP address and user agent are stored on the consent row
            // itself with fixed limits, and CreatedAt is required. Granted is a required flag, and
            // PolicyVersion is optional text of up to 60 characters.
            migrationBuilder.CreateTable(
                name: "Consents",
                schema: "app",
                columns: table => new
                {
                    ConsentId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ConsentType = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Granted = table.Column<bool>(type: "INTEGER", nullable: false),
                    PolicyVersion = table.Column<string>(type: "TEXT", maxLength: 60, nullable: true),
                    SubjectName = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    SubjectEmail = table.Column<string>(type: "TEXT", maxLength: 255, nullable: true),
                    IpAddress = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    UserAgent = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RegistrationBatchId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Consents", x => x.ConsentId);
                    // SetNull: a consent row is kept when its batch is deleted, only losing the
                    // link.
                    table.ForeignKey(
                        name: "FK_Consents_RegistrationBatches_RegistrationBatchId",
                        column: x => x.RegistrationBatchId,
                        principalSchema: "app",
                        principalTable: "RegistrationBatches",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Both links, to a batch and to a SerpaExport, are optional. CustomerCode has the same
            // 15-character limit as SerpaCustomers.Code, but no foreign key joins them.
            migrationBuilder.CreateTable(
                name: "Invoices",
                schema: "app",
                columns: table => new
                {
                    InvoiceId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Direction = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    InvoiceNumber = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    CustomerCode = table.Column<string>(type: "TEXT", maxLength: 15, nullable: true),
                    BatchId = table.Column<int>(type: "INTEGER", nullable: true),
                    SerpaExportId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Invoices", x => x.InvoiceId);
                    // SetNull on the batch link and on the export link below: an invoice is never
                    // deleted by removing either.
                    table.ForeignKey(
                        name: "FK_Invoices_RegistrationBatches_BatchId",
                        column: x => x.BatchId,
                        principalSchema: "app",
                        principalTable: "RegistrationBatches",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Invoices_SerpaExports_SerpaExportId",
                        column: x => x.SerpaExportId,
                        principalSchema: "app",
                        principalTable: "SerpaExports",
                        principalColumn: "SerpaExportId",
                        onDelete: ReferentialAction.SetNull);
                });

            // CodeHash is capped at 64 characters and unique by index. A code must belong to a
            // teacher, while UsedByBatchId is optional.
            migrationBuilder.CreateTable(
                name: "TeacherAccessCodes",
                schema: "app",
                columns: table => new
                {
                    TeacherAccessCodeId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CodeHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    TeacherId = table.Column<int>(type: "INTEGER", nullable: false),
                    UsedByBatchId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TeacherAccessCodes", x => x.TeacherAccessCodeId);
                    // SetNull: deleting the batch that used a code keeps the code and clears
                    // UsedByBatchId.
                    table.ForeignKey(
                        name: "FK_TeacherAccessCodes_RegistrationBatches_UsedByBatchId",
                        column: x => x.UsedByBatchId,
                        principalSchema: "app",
                        principalTable: "RegistrationBatches",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade: deleting a teacher deletes all of that teacher's access codes.
                    table.ForeignKey(
                        name: "FK_TeacherAccessCodes_Teachers_TeacherId",
                        column: x => x.TeacherId,
                        principalSchema: "app",
                        principalTable: "Teachers",
                        principalColumn: "TeacherId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each booking must name one exam and one candidate, and may name a batch and a group.
            // Status is unbounded text, StatusChangedBy is capped at 256 characters and
            // StatusReason at 500.
            migrationBuilder.CreateTable(
                name: "Bookings",
                schema: "app",
                columns: table => new
                {
                    BookingId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Reference = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    StatusChangedBy = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    StatusReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ExamId = table.Column<int>(type: "INTEGER", nullable: false),
                    CandidateId = table.Column<int>(type: "INTEGER", nullable: false),
                    BatchId = table.Column<int>(type: "INTEGER", nullable: true),
                    GroupId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Bookings", x => x.BookingId);
                    // Cascade: deleting a candidate deletes their bookings.
                    table.ForeignKey(
                        name: "FK_Bookings_Candidates_CandidateId",
                        column: x => x.CandidateId,
                        principalSchema: "app",
                        principalTable: "Candidates",
                        principalColumn: "CandidateId",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: an exam with bookings cannot be deleted, which is why the exam
                    // delete endpoint checks for bookings first and answers 409.
                    table.ForeignKey(
                        name: "FK_Bookings_Exams_ExamId",
                        column: x => x.ExamId,
                        principalSchema: "app",
                        principalTable: "Exams",
                        principalColumn: "ExamId",
                        onDelete: ReferentialAction.Restrict);
                    // SetNull on the group link and the batch link below: removing either keeps
                    // the booking and only clears that column.
                    table.ForeignKey(
                        name: "FK_Bookings_Groups_GroupId",
                        column: x => x.GroupId,
                        principalSchema: "app",
                        principalTable: "Groups",
                        principalColumn: "GroupId",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_Bookings_RegistrationBatches_BatchId",
                        column: x => x.BatchId,
                        principalSchema: "app",
                        principalTable: "RegistrationBatches",
                        principalColumn: "BatchId",
                        onDelete: ReferentialAction.SetNull);
                });

            // Eight groups whose single-letter code doubles as the name. The explicit ids 1 to 8
            // advance the autoincrement sequence, so the next group created receives id 9.
            migrationBuilder.InsertData(
                schema: "app",
                table: "ExamGroups",
                columns: new[] { "ExamGroupId", "Code", "Name" },
                columnTypes: new[] { "INTEGER", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { 1, "A", "A" },
                    { 2, "B", "B" },
                    { 3, "C", "C" },
                    { 4, "D", "D" },
                    { 5, "E", "E" },
                    { 6, "F", "F" },
                    { 7, "G", "G" },
                    { 8, "H", "H" }
                });

            // Three languages with fixed ids. The lookup endpoint orders languages by id, so this
            // is also their display order.
            migrationBuilder.InsertData(
                schema: "app",
                table: "Languages",
                columns: new[] { "LanguageId", "Name" },
                columnTypes: new[] { "INTEGER", "TEXT" },
                values: new object[,]
                {
                    { 1, "Angol" },
                    { 2, "Német" },
                    { 3, "Francia" }
                });

            // Four rules seeded with IsSystem true, so MailRuleEndpoints refuses to delete them.
            // Three share the same trigger event and differ by recipient and attachment type; the
            // first attaches nothing. The later texts carry {{Token}} placeholders in the form
            // MailPlaceholders.Apply fills.
            migrationBuilder.InsertData(
                schema: "app",
                table: "MailRules",
                columns: new[] { "MailRuleId", "AttachmentName", "AttachmentType", "Body", "IsEnabled", "IsSystem", "Key", "Name", "Recipient", "Subject", "TriggerEvent", "UpdatedAt" },
                columnTypes: new[] { "INTEGER", "TEXT", "TEXT", "TEXT", "INTEGER", "INTEGER", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT" },
                values: new object[,]
                {
                    { 1, null, "None", "", true, true, "RegistrationConfirmation", "Jelentkezés visszaigazolása", "BatchContact", "", "RegistrationReceived", new DateTime(2026, 6, 4, 0, 0, 0, 0, DateTimeKind.Utc) },
                    { 2, "Vizsgabeosztás.pdf", "CandidateSchedulePdf", "<p>Kedves Vizsgázónk!</p><p>Köszönjük, hogy érdeklődsz Junior vizsgánk iránt. Jelentkezésedet megkaptuk, és mellékletben küldjük a vizsgabeosztásodat.</p><p>Néhány hasznos tipp a vizsgáddal kapcsolatban:</p><ul><li>a vizsgabeosztásban szereplő teremhez érkezz a kezdési időpontodnál 15 perccel korábban</li><li>ne felejts el hozni magaddal személyi igazolványt vagy diákigazolványt</li><li>a vizsgán ne használj se ceruzát, se rotringot, mindig kék vagy fekete tollal írj</li><li>a vizsgán tilos mobiltelefont használni</li><li>a szóbeli vizsga időtartama 7-10 perc, a beszédértés (labor) vizsga időtartama 10 perc, az írásbeli vizsga időtartama 45 perc</li></ul><p>Ha Neked vagy szüleidnek szüksége van igazolásra arról, hogy a vizsgán megjelentél, kérjük, a mellékelt „Vizsgabeosztás” nevű pdf dokumentumot nyomtasd ki, és hozd magaddal. A vizsga után az ügyfélszolgálaton le fogják pecsételni.</p><p>Ha kérdésed van keress minket e-mailen (<a href=\"mailto:info@vizsgakozpont.example\">info@vizsgakozpont.example</a>)</p><p>Szeretettel várunk!</p>", true, true, "ScheduleNotice", "Vizsga beosztás", "Candidates", "Vizsgabeosztás", "BeosztasClosed", new DateTime(2026, 6, 10, 0, 0, 0, 0, DateTimeKind.Utc) },
                    { 3, "Vizsgabeosztás összesítő.pdf", "ExamSummaryPdf", "Tisztelt Kapcsolattartó Tanár!\n\nElkészült a(z) {{VizsgaDatum}} napi {{Nyelv}} Junior nyelvvizsga beosztása. Mellékelten küldjük az összesítőt a vizsga paramétereivel (helyszín, kezdési időpontok, névsor és szóbeli sorrend).\n\nHelyszín: {{Helyszin}} ({{HelyszinCim}})\nLétszám: {{Letszam}} fő\nVárható befejezés: {{VizsgaVege}}\n\nÜdvözlettel:\nMinta Vizsgaközpont", true, true, "ScheduleSummaryContactTeacher", "Beosztási összesítő — kapcsolattartó tanár", "ContactTeachers", "Vizsgabeosztás — összesítő ({{VizsgaDatum}}, {{Nyelv}})", "BeosztasClosed", new DateTime(2026, 7, 6, 0, 0, 0, 0, DateTimeKind.Utc) },
                    { 4, "Vizsgabeosztás összesítő.pdf", "ExamSummaryPdf", "Tisztelt Vizsgáztató!\n\nElkészült a(z) {{VizsgaDatum}} napi {{Nyelv}} Junior nyelvvizsga beosztása, a vizsga anyaga felvehető. Mellékelten küldjük az összesítőt a vizsga végső paramétereivel (helyszín, kezdési időpontok, névsor és szóbeli sorrend).\n\nHelyszín: {{Helyszin}} ({{HelyszinCim}})\nLétszám: {{Letszam}} fő\nVárható befejezés: {{VizsgaVege}}\n\nÜdvözlettel:\nMinta Vizsgaközpont", true, true, "ScheduleSummaryExaminer", "Beosztási értesítő — vizsgáztató", "Examiners", "Vizsgabeosztás — vizsgáztatói értesítő ({{VizsgaDatum}}, {{Nyelv}})", "BeosztasClosed", new DateTime(2026, 7, 6, 0, 0, 0, 0, DateTimeKind.Utc) }
                });

            // Two layouts with zero offsets. Only the first carries a LineFactor; the second
            // leaves it null.
            migrationBuilder.InsertData(
                schema: "app",
                table: "PrintLayouts",
                columns: new[] { "PrintLayoutId", "DisplayName", "Key", "LineFactor", "OffsetXmm", "OffsetYmm", "UpdatedAt" },
                columnTypes: new[] { "INTEGER", "TEXT", "TEXT", "REAL", "REAL", "REAL", "TEXT" },
                values: new object[,]
                {
                    { 1, "Tanúsítvány", "certificate", 1.22, 0.0, 0.0, new DateTime(2026, 6, 14, 0, 0, 0, 0, DateTimeKind.Utc) },
                    { 2, "Etikett (címke ív)", "etikett", null, 0.0, 0.0, new DateTime(2026, 6, 14, 0, 0, 0, 0, DateTimeKind.Utc) }
                });

            // The single portal state row, seeded with both individual and group registration
            // open.
            migrationBuilder.InsertData(
                schema: "app",
                table: "RegistrationPortalState",
                columns: new[] { "RegistrationPortalStateId", "GroupOpen", "IndividualOpen", "UpdatedAt" },
                columnTypes: new[] { "INTEGER", "INTEGER", "INTEGER", "TEXT" },
                values: new object[] { 1, true, true, new DateTime(2026, 6, 5, 0, 0, 0, 0, DateTimeKind.Utc) });

            // Action and TimestampUtc get separate indexes, so the audit log can be searched by
            // action or by time.
            migrationBuilder.CreateIndex(
                name: "IX_AuditLogs_Action",
                schema: "app",
                table: "AuditLogs",
                column: "Action");

            migrationBuilder.CreateIndex(
                name: "IX_AuditLogs_TimestampUtc",
                schema: "app",
                table: "AuditLogs",
                column: "TimestampUtc");

            // ExtractedReference, MatchedBatchId and Status are plain indexes; only RowHash is
            // unique.
            migrationBuilder.CreateIndex(
                name: "IX_BankTransactions_ExtractedReference",
                schema: "app",
                table: "BankTransactions",
                column: "ExtractedReference");

            migrationBuilder.CreateIndex(
                name: "IX_BankTransactions_MatchedBatchId",
                schema: "app",
                table: "BankTransactions",
                column: "MatchedBatchId");

            // Unique: the database rejects a second transaction with a RowHash already stored.
            migrationBuilder.CreateIndex(
                name: "IX_BankTransactions_RowHash",
                schema: "app",
                table: "BankTransactions",
                column: "RowHash",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_BankTransactions_Status",
                schema: "app",
                table: "BankTransactions",
                column: "Status");

            // One plain index per booking foreign key column, so BatchId, CandidateId, ExamId and
            // GroupId lookups need no scan.
            migrationBuilder.CreateIndex(
                name: "IX_Bookings_BatchId",
                schema: "app",
                table: "Bookings",
                column: "BatchId");

            migrationBuilder.CreateIndex(
                name: "IX_Bookings_CandidateId",
                schema: "app",
                table: "Bookings",
                column: "CandidateId");

            migrationBuilder.CreateIndex(
                name: "IX_Bookings_ExamId",
                schema: "app",
                table: "Bookings",
                column: "ExamId");

            migrationBuilder.CreateIndex(
                name: "IX_Bookings_GroupId",
                schema: "app",
                table: "Bookings",
                column: "GroupId");

            // Filtered unique index: any number of bookings may lack a reference, but a reference
            // that is set appears at most once. The brackets in the filter quote the column name.
            migrationBuilder.CreateIndex(
                name: "IX_Bookings_Reference",
                schema: "app",
                table: "Bookings",
                column: "Reference",
                unique: true,
                filter: "[Reference] IS NOT NULL");

            // Status gets a plain index, so bookings can be found by status.
            migrationBuilder.CreateIndex(
                name: "IX_Bookings_Status",
                schema: "app",
                table: "Bookings",
                column: "Status");

            // Plain indexes on both candidate links.
            migrationBuilder.CreateIndex(
                name: "IX_Candidates_ParentId",
                schema: "app",
                table: "Candidates",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_Candidates_SchoolId",
                schema: "app",
                table: "Candidates",
                column: "SchoolId");

            // CreatedAt and RegistrationBatchId are indexed separately, the latter being the
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Consents_CreatedAt",
                schema: "app",
                table: "Consents",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Consents_RegistrationBatchId",
                schema: "app",
                table: "Consents",
                column: "RegistrationBatchId");

            // SentAt is indexed because each outbox status filter tests it for null, and the
            // 24-hour sent count compares it.
            migrationBuilder.CreateIndex(
                name: "IX_EmailOutbox_SentAt",
                schema: "app",
                table: "EmailOutbox",
                column: "SentAt");

            // The foreign key index used when attachments are loaded or cascaded with their
            // message.
            migrationBuilder.CreateIndex(
                name: "IX_EmailOutboxAttachments_EmailOutboxId",
                schema: "app",
                table: "EmailOutboxAttachments",
                column: "EmailOutboxId");

            // Unique code, the database side of the uniqueness check in SaveGroupAsync.
            migrationBuilder.CreateIndex(
                name: "IX_ExamGroups_Code",
                schema: "app",
                table: "ExamGroups",
                column: "Code",
                unique: true);

            // Exams are indexed by language and by venue, their two foreign keys.
            migrationBuilder.CreateIndex(
                name: "IX_Exams_LanguageId",
                schema: "app",
                table: "Exams",
                column: "LanguageId");

            migrationBuilder.CreateIndex(
                name: "IX_Exams_VenueId",
                schema: "app",
                table: "Exams",
                column: "VenueId");

            // Each of the five Groups foreign keys gets its own plain index.
            migrationBuilder.CreateIndex(
                name: "IX_Groups_ExamId",
                schema: "app",
                table: "Groups",
                column: "ExamId");

            migrationBuilder.CreateIndex(
                name: "IX_Groups_LabInvigilatorId",
                schema: "app",
                table: "Groups",
                column: "LabInvigilatorId");

            migrationBuilder.CreateIndex(
                name: "IX_Groups_OrlInvigilatorId",
                schema: "app",
                table: "Groups",
                column: "OrlInvigilatorId");

            migrationBuilder.CreateIndex(
                name: "IX_Groups_RoomId",
                schema: "app",
                table: "Groups",
                column: "RoomId");

            migrationBuilder.CreateIndex(
                name: "IX_Groups_WriInvigilatorId",
                schema: "app",
                table: "Groups",
                column: "WriInvigilatorId");

            // BatchId and SerpaExportId are foreign key indexes, and InvoiceNumber is indexed
            // without uniqueness, so the same number may be stored twice.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_BatchId",
                schema: "app",
                table: "Invoices",
                column: "BatchId");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_InvoiceNumber",
                schema: "app",
                table: "Invoices",
                column: "InvoiceNumber");

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_SerpaExportId",
                schema: "app",
                table: "Invoices",
                column: "SerpaExportId");

            // The document key and version are unique only together, so each document can have
            // many versions but never two with the same number.
            migrationBuilder.CreateIndex(
                name: "IX_LegalDocumentVersions_DocumentKey_Version",
                schema: "app",
                table: "LegalDocumentVersions",
                columns: new[] { "DocumentKey", "Version" },
                unique: true);

            // Unique key, backing the key_taken check in MailRuleEndpoints at the database.
            migrationBuilder.CreateIndex(
                name: "IX_MailRules_Key",
                schema: "app",
                table: "MailRules",
                column: "Key",
                unique: true);

            // Code alone is indexed for lookups by code, and Code with City is unique as a pair.
            migrationBuilder.CreateIndex(
                name: "IX_PostalCodes_Code",
                schema: "app",
                table: "PostalCodes",
                column: "Code");

            migrationBuilder.CreateIndex(
                name: "IX_PostalCodes_Code_City",
                schema: "app",
                table: "PostalCodes",
                columns: new[] { "Code", "City" },
                unique: true);

            // Each print layout key may appear only once.
            migrationBuilder.CreateIndex(
                name: "IX_PrintLayouts_Key",
                schema: "app",
                table: "PrintLayouts",
                column: "Key",
                unique: true);

            // Unique without a filter, unlike the Bookings reference index.
            migrationBuilder.CreateIndex(
                name: "IX_RegistrationBatches_Reference",
                schema: "app",
                table: "RegistrationBatches",
                column: "Reference",
                unique: true);

            // Foreign key index for the batch's optional teacher.
            migrationBuilder.CreateIndex(
                name: "IX_RegistrationBatches_TeacherId",
                schema: "app",
                table: "RegistrationBatches",
                column: "TeacherId");

            // Foreign key index for the room's required venue.
            migrationBuilder.CreateIndex(
                name: "IX_Rooms_VenueId",
                schema: "app",
                table: "Rooms",
                column: "VenueId");

            // Each customer Code may appear only once; SerpaExportId below is a plain index.
            migrationBuilder.CreateIndex(
                name: "IX_SerpaCustomers_Code",
                schema: "app",
                table: "SerpaCustomers",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SerpaCustomers_SerpaExportId",
                schema: "app",
                table: "SerpaCustomers",
                column: "SerpaExportId");

            // Each CodeHash may appear only once; the two link columns below are plain indexes.
            migrationBuilder.CreateIndex(
                name: "IX_TeacherAccessCodes_CodeHash",
                schema: "app",
                table: "TeacherAccessCodes",
                column: "CodeHash",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TeacherAccessCodes_TeacherId",
                schema: "app",
                table: "TeacherAccessCodes",
                column: "TeacherId");

            migrationBuilder.CreateIndex(
                name: "IX_TeacherAccessCodes_UsedByBatchId",
                schema: "app",
                table: "TeacherAccessCodes",
                column: "UsedByBatchId");

            // Teachers.Email is indexed without uniqueness, and SchoolId as a foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Teachers_Email",
                schema: "app",
                table: "Teachers",
                column: "Email");

            migrationBuilder.CreateIndex(
                name: "IX_Teachers_SchoolId",
                schema: "app",
                table: "Teachers",
                column: "SchoolId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables holding foreign keys are dropped before the tables they reference: Bookings
            // goes before Candidates, Groups and Exams, and Rooms before Venues, so no drop meets
            // a remaining reference. Seed rows go with their tables.
            migrationBuilder.DropTable(
                name: "AuditLogs",
                schema: "app");

            migrationBuilder.DropTable(
                name: "BankTransactions",
                schema: "app");

            // Bookings goes early, because it points at four tables dropped later.
            migrationBuilder.DropTable(
                name: "Bookings",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Consents",
                schema: "app");

            migrationBuilder.DropTable(
                name: "EmailOutboxAttachments",
                schema: "app");

            migrationBuilder.DropTable(
                name: "ExamGroups",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Invoices",
                schema: "app");

            migrationBuilder.DropTable(
                name: "LegalDocumentVersions",
                schema: "app");

            migrationBuilder.DropTable(
                name: "MailRules",
                schema: "app");

            migrationBuilder.DropTable(
                name: "PostalCodes",
                schema: "app");

            migrationBuilder.DropTable(
                name: "PrintLayouts",
                schema: "app");

            migrationBuilder.DropTable(
                name: "RegistrationPortalState",
                schema: "app");

            migrationBuilder.DropTable(
                name: "RuntimeSettings",
                schema: "app");

            migrationBuilder.DropTable(
                name: "SerpaCustomers",
                schema: "app");

            migrationBuilder.DropTable(
                name: "TeacherAccessCodes",
                schema: "app");

            // Candidates can go once Bookings is gone; Parents and Schools, which it points to,
            // follow later.
            migrationBuilder.DropTable(
                name: "Candidates",
                schema: "app");

            // Groups goes after Bookings and before Exams, Invigilators and Rooms, which it
            // references.
            migrationBuilder.DropTable(
                name: "Groups",
                schema: "app");

            // EmailOutbox follows its attachments table, which held the cascading foreign key.
            migrationBuilder.DropTable(
                name: "EmailOutbox",
                schema: "app");

            migrationBuilder.DropTable(
                name: "SerpaExports",
                schema: "app");

            // RegistrationBatches goes after every table that pointed at it and before Teachers.
            migrationBuilder.DropTable(
                name: "RegistrationBatches",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Parents",
                schema: "app");

            // Exams goes after Groups and Bookings; Languages and Venues, which it references,
            // come later.
            migrationBuilder.DropTable(
                name: "Exams",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Invigilators",
                schema: "app");

            // Rooms goes after Groups and before Venues.
            migrationBuilder.DropTable(
                name: "Rooms",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Teachers",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Languages",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Venues",
                schema: "app");

            // Schools is dropped last, after Candidates and Teachers, which pointed at it.
            migrationBuilder.DropTable(
                name: "Schools",
                schema: "app");
        }
    }
}
