/*
 * Maps the application's entity classes to SQL Server tables in the "app" schema through Entity
 * Framework Core, and is the single point through which data code reads and saves those entities.
 * Each DbSet property hands back the context's own set, while OnModelCreating sets keys, column
 * lengths, indexes, delete behaviour and seed rows. EF Core builds and caches this model, and
 * migrations are generated from it. Seed rows via HasData are written by migrations, not at
 * runtime. They cover languages, exam groups, portal state, mail rules and print layouts.
 */
using System;
using System.Linq;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Data
{
    /// <summary>
    /// Each instance tracks the entities it loads, so changes made through one context are
    /// persisted only by that same context's SaveChanges.
    /// </summary>
    public class JuniorDbContext : DbContext
    {
        /// <summary>
        /// The typed options carry the provider and connection setup from whoever builds the
        /// context, so this class itself never chooses a database.
        /// </summary>
        public JuniorDbContext(DbContextOptions<JuniorDbContext> options) : base(options) { }

        /// <summary>
        /// These properties are expression-bodied over Set&lt;T&gt;(), so they need no setter and
        /// return the same tracked set on every access.
        /// </summary>
        public DbSet<School>       Schools       => Set<School>();
        public DbSet<Candidate>    Candidates    => Set<Candidate>();
        public DbSet<Parent>       Parents       => Set<Parent>();
        public DbSet<Teacher>      Teachers      => Set<Teacher>();
        public DbSet<Venue>        Venues        => Set<Venue>();
        public DbSet<Room>         Rooms         => Set<Room>();
        public DbSet<Invigilator>  Invigilators  => Set<Invigilator>();
        public DbSet<Language>     Languages     => Set<Language>();
        public DbSet<ExamGroup>    ExamGroups    => Set<ExamGroup>();
        public DbSet<Exam>         Exams         => Set<Exam>();
        public DbSet<Group>        Groups        => Set<Group>();
        public DbSet<Booking>      Bookings      => Set<Booking>();
        public DbSet<RegistrationBatch> RegistrationBatches => Set<RegistrationBatch>();
        public DbSet<BankTransaction>   BankTransactions    => Set<BankTransaction>();
        public DbSet<Invoice>           Invoices            => Set<Invoice>();
        public DbSet<SerpaCustomer>     SerpaCustomers      => Set<SerpaCustomer>();
        public DbSet<SerpaExport>       SerpaExports        => Set<SerpaExport>();
        public DbSet<TeacherAccessCode> TeacherAccessCodes  => Set<TeacherAccessCode>();
        /// <summary>
        /// The property name is singular because the table is used as a single seeded row,
        /// configured below with id 1.
        /// </summary>
        public DbSet<RegistrationPortalState> RegistrationPortalState => Set<RegistrationPortalState>();
        public DbSet<MailRule>          MailRules           => Set<MailRule>();
        public DbSet<EmailOutbox>       EmailOutbox         => Set<EmailOutbox>();
        public DbSet<EmailOutboxAttachment> EmailOutboxAttachments => Set<EmailOutboxAttachment>();

        public DbSet<PrintLayout>       PrintLayouts        => Set<PrintLayout>();
        public DbSet<AuditLog>          AuditLogs           => Set<AuditLog>();
        public DbSet<RuntimeSetting>    RuntimeSettings     => Set<RuntimeSetting>();
        public DbSet<Consent>           Consents            => Set<Consent>();
        public DbSet<PostalCode>        PostalCodes         => Set<PostalCode>();
        public DbSet<LegalDocumentVersion> LegalDocumentVersions => Set<LegalDocumentVersion>();

        protected override void OnModelCreating(ModelBuilder b)
        {
            // Every table without its own schema lands in "app", so changing this string moves all
            // tables in the next migration.
            b.HasDefaultSchema("app");

            b.Entity<School>(e => {
                e.HasKey(x => x.SchoolId);
            });

            b.Entity<Candidate>(e => {
                e.HasKey(x => x.CandidateId);
                // With SetNull, deleting a school or parent keeps the candidate and clears the
                // key, so SchoolId and ParentId must stay nullable.
                e.HasOne(x => x.School).WithMany(x => x.Candidates).HasForeignKey(x => x.SchoolId).OnDelete(DeleteBehavior.SetNull);
                e.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId).OnDelete(DeleteBehavior.SetNull);
                // AutoInclude makes every Candidates query join and load Parent unless the query
                // calls IgnoreAutoIncludes.
                e.Navigation(x => x.Parent).AutoInclude(true);
            });

            // Postai irányítószám-törzs
            b.Entity<PostalCode>(e => {
                e.HasKey(x => x.PostalCodeId);
                // Code and City are required and so become non-null columns, while Part may be
                // null.
                e.Property(x => x.Code).HasMaxLength(10).IsRequired();
                e.Property(x => x.City).HasMaxLength(100).IsRequired();
                e.Property(x => x.Part).HasMaxLength(100);
                // The plain index on Code alone serves lookups by code, since one code may map to
                // several cities.
                e.HasIndex(x => x.Code);
                // One code can appear with several cities, but the same Code and City pair only
                // once. Part is not in the key, so two rows differing only by Part collide.
                e.HasIndex(x => new { x.Code, x.City }).IsUnique();
            });

            b.Entity<Parent>(e => {
                e.HasKey(x => x.ParentId);
                e.Property(x => x.Name).HasMaxLength(200);
                e.Property(x => x.Email).HasMaxLength(256);
                e.Property(x => x.Phone).HasMaxLength(40);
                e.Property(x => x.PostCode).HasMaxLength(20);
                e.Property(x => x.City).HasMaxLength(100);
                e.Property(x => x.Address).HasMaxLength(200);
                e.Property(x => x.Relationship).HasMaxLength(40);
                e.Property(x => x.IdNumber).HasMaxLength(40);
            });

            b.Entity<Teacher>(e => {
                e.HasKey(x => x.TeacherId);
                e.Property(x => x.Email).HasMaxLength(256);
                // The Email index is not unique, so two teachers may share an address and a lookup
                // by email can return more than one row.
                e.HasIndex(x => x.Email);
                e.HasOne(x => x.School).WithMany(x => x.Teachers).HasForeignKey(x => x.SchoolId).OnDelete(DeleteBehavior.SetNull);
            });

            b.Entity<Venue>(e => {
                e.HasKey(x => x.VenueId);
            });

            b.Entity<Room>(e => {
                e.HasKey(x => x.RoomId);
                // With Restrict, deleting a venue that still has rooms fails on SaveChanges until
                // its rooms are removed or reassigned.
                e.HasOne(x => x.Venue).WithMany(x => x.Rooms).HasForeignKey(x => x.VenueId).OnDelete(DeleteBehavior.Restrict);
            });

            b.Entity<Invigilator>(e => {
                e.HasKey(x => x.InvigilatorId);
            });

            b.Entity<Language>(e => {
                e.HasKey(x => x.LanguageId);
                // HasData needs explicit keys. Changing these ids or names makes the next
                // migration update or delete rows that Exam rows reference, and that Exam rows
                // block through Restrict.
                e.HasData(
                    new Language { LanguageId = 1, Name = "Angol" },
                    new Language { LanguageId = 2, Name = "Német" },
                    new Language { LanguageId = 3, Name = "Francia" }
                );
            });

            b.Entity<ExamGroup>(e => {
                e.HasKey(x => x.ExamGroupId);
                e.Property(x => x.Code).HasMaxLength(10);
                // Exam group codes must be unique. The seed below produces eight groups with Code
                // and Name the same letter, for example i = 2 giving ExamGroupId 3 with code "C".
                e.HasIndex(x => x.Code).IsUnique();
                // Seed the A-H groups
                e.HasData(Enumerable.Range(0, 8).Select(i => new ExamGroup {
                    ExamGroupId = i + 1, Code = ((char)('A' + i)).ToString(), Name = ((char)('A' + i)).ToString()
                }).ToArray());
            });

            b.Entity<Exam>(e => {
                e.HasKey(x => x.ExamId);
                // An exam holds its language with Restrict, so a language used by any exam cannot
                // be deleted. Deleting a venue instead clears Exam.VenueId.
                e.HasOne(x => x.Language).WithMany(x => x.Exams).HasForeignKey(x => x.LanguageId).OnDelete(DeleteBehavior.Restrict);
                e.HasOne(x => x.Venue).WithMany(x => x.Exams).HasForeignKey(x => x.VenueId).OnDelete(DeleteBehavior.SetNull);

                // Optimistic concurrency for the results-lock manager. The
                // controller flips ExamStatus.Locked <-> InProgress by reading
                // the exam, deciding, and saving back; without this, two
                // concurrent toggles "loose"-save (last write wins) and can
                // silently lock/unlock the wrong way.
                e.Property(x => x.ResultsLockedBy).HasMaxLength(256);
                // IsRowVersion maps to a SQL Server rowversion column that the database changes on
                // every write. EF adds it to the WHERE of each update, so a save based on a stale
                // read throws DbUpdateConcurrencyException, which the caller must handle.
                e.Property(x => x.RowVersion).IsRowVersion();
            });

            b.Entity<Group>(e => {
                e.HasKey(x => x.GroupId);
                e.Property(x => x.Code).HasMaxLength(10);
                // Groups are deleted along with their exam. Booking.ExamId is Restrict, though, so
                // an exam that still has bookings cannot be deleted at all.
                e.HasOne(x => x.Exam).WithMany(x => x.Groups).HasForeignKey(x => x.ExamId).OnDelete(DeleteBehavior.Cascade);
                // Room and the three invigilator links have no inverse collection, and Restrict
                // blocks deleting a room or invigilator that any group uses. Restrict also keeps
                // the three foreign keys into Invigilator from forming multiple cascade paths,
                // which SQL Server rejects.
                e.HasOne(x => x.Room).WithMany().HasForeignKey(x => x.RoomId).OnDelete(DeleteBehavior.Restrict);
                e.HasOne(x => x.LabInvigilator).WithMany().HasForeignKey(x => x.LabInvigilatorId).OnDelete(DeleteBehavior.Restrict);
                e.HasOne(x => x.WriInvigilator).WithMany().HasForeignKey(x => x.WriInvigilatorId).OnDelete(DeleteBehavior.Restrict);
                e.HasOne(x => x.OrlInvigilator).WithMany().HasForeignKey(x => x.OrlInvigilatorId).OnDelete(DeleteBehavior.Restrict);
            });

            b.Entity<Booking>(e => {
                e.HasKey(x => x.BookingId);
                e.HasOne(x => x.Exam).WithMany(x => x.Bookings).HasForeignKey(x => x.ExamId).OnDelete(DeleteBehavior.Restrict);
                // Deleting a candidate removes their bookings. Deleting a batch or group only
                // clears BatchId or GroupId, so bookings outlive them.
                e.HasOne(x => x.Candidate).WithMany(x => x.Bookings).HasForeignKey(x => x.CandidateId).OnDelete(DeleteBehavior.Cascade);
                e.HasOne(x => x.Batch).WithMany(x => x.Bookings).HasForeignKey(x => x.BatchId).OnDelete(DeleteBehavior.SetNull);
                e.HasOne(x => x.Group).WithMany(x => x.Bookings).HasForeignKey(x => x.GroupId).OnDelete(DeleteBehavior.SetNull);
                e.Property(x => x.Reference).HasMaxLength(50);
                // The filter limits uniqueness to rows that have a Reference. Any number of
                // bookings may have a null Reference, but two bookings cannot share the same
                // non-null value.
                e.HasIndex(x => x.Reference).IsUnique().HasFilter("[Reference] IS NOT NULL");
                e.Property(x => x.StatusChangedBy).HasMaxLength(256);
                e.Property(x => x.StatusReason).HasMaxLength(500);
                // This index on Status supports queries that filter bookings by status.
                e.HasIndex(x => x.Status);
            });

            b.Entity<RegistrationBatch>(e => {
                e.HasKey(x => x.BatchId);
                e.Property(x => x.Reference).HasMaxLength(40);
                // A batch Reference must be unique across all batches. Its 40-character limit
                // matches BankTransaction.ExtractedReference below.
                e.HasIndex(x => x.Reference).IsUnique();
                // Deleting a teacher leaves their batches in place with TeacherId cleared.
                e.HasOne(x => x.Teacher).WithMany(x => x.Batches).HasForeignKey(x => x.TeacherId).OnDelete(DeleteBehavior.SetNull);
                e.Property(x => x.BillingMode).HasMaxLength(20);
                e.Property(x => x.BillingName).HasMaxLength(200);
                e.Property(x => x.BillingZip).HasMaxLength(20);
                e.Property(x => x.BillingCity).HasMaxLength(100);
                e.Property(x => x.BillingAddress).HasMaxLength(200);
                e.Property(x => x.BillingTaxNumber).HasMaxLength(20);
            });

            b.Entity<BankTransaction>(e => {
                e.HasKey(x => x.BankTransactionId);
                e.Property(x => x.Status).HasMaxLength(20);
                e.Property(x => x.RowHash).HasMaxLength(64);
                e.Property(x => x.ExtractedReference).HasMaxLength(40);
                // With a unique RowHash, saving a bank row whose hash already exists fails. Any
                // import that may repeat rows has to check for the hash first or handle the update
                // error.
                e.HasIndex(x => x.RowHash).IsUnique();
                e.HasIndex(x => x.Status);
                // ExtractedReference is indexed for lookups and is independent of MatchedBatchId.
                // Deleting the matched batch clears MatchedBatchId but keeps the transaction.
                e.HasIndex(x => x.ExtractedReference);
                e.HasOne(x => x.MatchedBatch).WithMany().HasForeignKey(x => x.MatchedBatchId).OnDelete(DeleteBehavior.SetNull);
            });

            // ----- Invoices (kimenő SzámlázzOnline + bejövő Serpa-feldolgozás) -----
            b.Entity<Invoice>(e => {
                e.HasKey(x => x.InvoiceId);
                e.Property(x => x.Direction).HasMaxLength(20);
                e.Property(x => x.Status).HasMaxLength(20);
                e.Property(x => x.InvoiceNumber).HasMaxLength(40);
                // InvoiceNumber is indexed but not unique, so lookups by number can return several
                // invoices.
                e.HasIndex(x => x.InvoiceNumber);
                // CustomerCode has the same 15-character limit as SerpaCustomer.Code, but no
                // foreign key links them, so the two are matched only by value.
                e.Property(x => x.CustomerCode).HasMaxLength(15);
                // Invoices keep their rows when the linked batch or SerpaExport is deleted, and
                // only the links are cleared.
                e.HasOne(x => x.Batch).WithMany().HasForeignKey(x => x.BatchId).OnDelete(DeleteBehavior.SetNull);
                e.HasOne(x => x.Export).WithMany(x => x.Invoices).HasForeignKey(x => x.SerpaExportId).OnDelete(DeleteBehavior.SetNull);
            });
            b.Entity<SerpaCustomer>(e => {
                e.HasKey(x => x.SerpaCustomerId);
                e.Property(x => x.Code).HasMaxLength(15);
                // A customer Code may exist only once. Deleting its SerpaExport clears
                // SerpaExportId and keeps the customer.
                e.HasIndex(x => x.Code).IsUnique();
                e.Property(x => x.Source).HasMaxLength(20);
                e.HasOne(x => x.Export).WithMany(x => x.NewCustomers).HasForeignKey(x => x.SerpaExportId).OnDelete(DeleteBehavior.SetNull);
            });
            b.Entity<SerpaExport>(e => {
                e.HasKey(x => x.SerpaExportId);
                e.Property(x => x.Sorozat).HasMaxLength(4);
            });

            // ----- Registration portal: access codes & open/close state -----
            b.Entity<TeacherAccessCode>(e => {
                e.HasKey(x => x.TeacherAccessCodeId);
                // Since IsUsed is not mapped, a LINQ query that refers to it cannot be translated
                // to SQL, and it can only be read on entities already loaded.
                e.Ignore(x => x.IsUsed); // derived; kept off the schema
                e.Property(x => x.CodeHash).HasMaxLength(64);
                // The unique index rejects a second code with the same CodeHash and makes lookups
                // by hash an index seek.
                e.HasIndex(x => x.CodeHash).IsUnique();
                // A teacher's access codes are deleted with the teacher. Deleting the batch that
                // used a code only clears UsedByBatchId.
                e.HasOne(x => x.Teacher).WithMany(t => t.AccessCodes).HasForeignKey(x => x.TeacherId).OnDelete(DeleteBehavior.Cascade);
                e.HasOne(x => x.UsedByBatch).WithMany().HasForeignKey(x => x.UsedByBatchId).OnDelete(DeleteBehavior.SetNull);
            });
            b.Entity<RegistrationPortalState>(e => {
                // The seeded UpdatedAt is a fixed constant because HasData values must match
                // between model builds, or every migration would contain a spurious update.
                e.HasKey(x => x.RegistrationPortalStateId);
                // start portals open so adoption doesn't lock out existing teachers
                e.HasData(new RegistrationPortalState {
                    RegistrationPortalStateId = 1, IndividualOpen = true, GroupOpen = true,
                    UpdatedAt = new DateTime(2026, 6, 5, 0, 0, 0, DateTimeKind.Utc)
                });
            });

            // ----- Mail system -----
            b.Entity<EmailOutbox>(e => {
                e.HasKey(x => x.EmailOutboxId);
                e.Property(x => x.RuleKey).HasMaxLength(60);
                e.Property(x => x.To).HasMaxLength(320);
                // This index on SentAt supports queries that filter or sort outbox rows by send
                // time.
                e.HasIndex(x => x.SentAt);
            });

            b.Entity<EmailOutboxAttachment>(e => {
                e.HasKey(x => x.EmailOutboxAttachmentId);
                e.Property(x => x.FileName).HasMaxLength(255);
                e.Property(x => x.ContentType).HasMaxLength(100);
                // Attachments belong to their outbox row, so deleting the message deletes its
                // attachments too.
                e.HasOne(x => x.EmailOutbox)
                    .WithMany(o => o.Attachments)
                    .HasForeignKey(x => x.EmailOutboxId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            b.Entity<MailRule>(e => {
                e.HasKey(x => x.MailRuleId);
                e.Property(x => x.Key).HasMaxLength(60);
                // Rules are addressed by Key, which must be unique. The seeded keys below occupy
                // four of them.
                e.HasIndex(x => x.Key).IsUnique();
                e.Property(x => x.TriggerEvent).HasMaxLength(40);
                e.Property(x => x.Recipient).HasMaxLength(40);
                e.Property(x => x.AttachmentType).HasMaxLength(40);
                // Like all seed values, these timestamps are constants so that HasData stays
                // stable between migrations.
                var seedDate = new DateTime(2026, 6, 4, 0, 0, 0, DateTimeKind.Utc);
                var scheduleNoticeDate = new DateTime(2026, 6, 10, 0, 0, 0, DateTimeKind.Utc);
                // 2026-07-06: új beosztási összesítő szabályok (vizsga-napra bontott PDF).
                var scheduleSummaryDate = new DateTime(2026, 7, 6, 0, 0, 0, DateTimeKind.Utc);
                // If this seed text is edited, the next migration emits updates that overwrite
                // these four rows with the new values. Rule 1 seeds an empty Subject and Body.
                // Rules 2 to 4 share the same trigger but differ in recipient and attachment. Rule
                // 2's body is HTML, while rules 3 and 4 use plain text with line breaks and
                // {{...}} placeholders.
                e.HasData(
                    new MailRule {
                        MailRuleId = 1,
                        Key = "RegistrationConfirmation",
                        Name = "Jelentkezés visszaigazolása",
                        TriggerEvent = "RegistrationReceived",
                        Recipient = "BatchContact",
                        AttachmentType = "None",
                        IsEnabled = true,
                        IsSystem = true,
                        Subject = "",
                        Body = "",
                        AttachmentName = null,
                        UpdatedAt = seedDate
                    },
                    new MailRule {
                        MailRuleId = 2,
                        Key = "ScheduleNotice",
                        Name = "Vizsga beosztás",
                        TriggerEvent = "BeosztasClosed",
                        Recipient = "Candidates",
                        AttachmentType = "CandidateSchedulePdf",
                        IsEnabled = true,
                        IsSystem = true,
                        Subject = "Vizsgabeosztás",
                        Body = "<p>Kedves Vizsgázónk!</p><p>Köszönjük, hogy érdeklődsz Junior vizsgánk iránt. Jelentkezésedet megkaptuk, és mellékletben küldjük a vizsgabeosztásodat.</p><p>Néhány hasznos tipp a vizsgáddal kapcsolatban:</p><ul><li>a vizsgabeosztásban szereplő teremhez érkezz a kezdési időpontodnál 15 perccel korábban</li><li>ne felejts el hozni magaddal személyi igazolványt vagy diákigazolványt</li><li>a vizsgán ne használj se ceruzát, se rotringot, mindig kék vagy fekete tollal írj</li><li>a vizsgán tilos mobiltelefont használni</li><li>a szóbeli vizsga időtartama 7-10 perc, a beszédértés (labor) vizsga időtartama 10 perc, az írásbeli vizsga időtartama 45 perc</li></ul><p>Ha Neked vagy szüleidnek szüksége van igazolásra arról, hogy a vizsgán megjelentél, kérjük, a mellékelt „Vizsgabeosztás” nevű pdf dokumentumot nyomtasd ki, és hozd magaddal. A vizsga után az ügyfélszolgálaton le fogják pecsételni.</p><p>Ha kérdésed van keress minket e-mailen (<a href=\"mailto:info@vizsgakozpont.example\">info@vizsgakozpont.example</a>)</p><p>Szeretettel várunk!</p>",
                        AttachmentName = "Vizsgabeosztás.pdf",
                        UpdatedAt = scheduleNoticeDate
                    },
                    new MailRule {
                        MailRuleId = 3,
                        Key = "ScheduleSummaryContactTeacher",
                        Name = "Beosztási összesítő — kapcsolattartó tanár",
                        TriggerEvent = "BeosztasClosed",
                        Recipient = "ContactTeachers",
                        AttachmentType = "ExamSummaryPdf",
                        IsEnabled = true,
                        IsSystem = true,
                        Subject = "Vizsgabeosztás — összesítő ({{VizsgaDatum}}, {{Nyelv}})",
                        Body = "Tisztelt Kapcsolattartó Tanár!\n\nElkészült a(z) {{VizsgaDatum}} napi {{Nyelv}} Junior nyelvvizsga beosztása. Mellékelten küldjük az összesítőt a vizsga paramétereivel (helyszín, kezdési időpontok, névsor és szóbeli sorrend).\n\nHelyszín: {{Helyszin}} ({{HelyszinCim}})\nLétszám: {{Letszam}} fő\nVárható befejezés: {{VizsgaVege}}\n\nÜdvözlettel:\nMinta Vizsgaközpont",
                        AttachmentName = "Vizsgabeosztás összesítő.pdf",
                        UpdatedAt = scheduleSummaryDate
                    },
                    new MailRule {
                        MailRuleId = 4,
                        Key = "ScheduleSummaryExaminer",
                        Name = "Beosztási értesítő — vizsgáztató",
                        TriggerEvent = "BeosztasClosed",
                        Recipient = "Examiners",
                        AttachmentType = "ExamSummaryPdf",
                        IsEnabled = true,
                        IsSystem = true,
                        Subject = "Vizsgabeosztás — vizsgáztatói értesítő ({{VizsgaDatum}}, {{Nyelv}})",
                        Body = "Tisztelt Vizsgáztató!\n\nElkészült a(z) {{VizsgaDatum}} napi {{Nyelv}} Junior nyelvvizsga beosztása, a vizsga anyaga felvehető. Mellékelten küldjük az összesítőt a vizsga végső paramétereivel (helyszín, kezdési időpontok, névsor és szóbeli sorrend).\n\nHelyszín: {{Helyszin}} ({{HelyszinCim}})\nLétszám: {{Letszam}} fő\nVárható befejezés: {{VizsgaVege}}\n\nÜdvözlettel:\nMinta Vizsgaközpont",
                        AttachmentName = "Vizsgabeosztás összesítő.pdf",
                        UpdatedAt = scheduleSummaryDate
                    }
                );
            });

            // ----- Print layout (per-document-type hardware margin offset) -----
            b.Entity<PrintLayout>(e => {
                e.HasKey(x => x.PrintLayoutId);
                e.Property(x => x.Key).HasMaxLength(40);
                // Each layout has a unique Key. The two seeded layouts start with zero X and Y
                // offsets, and only "certificate" sets a LineFactor, which stays null for
                // "etikett".
                e.HasIndex(x => x.Key).IsUnique();
                var layoutSeedDate = new DateTime(2026, 6, 14, 0, 0, 0, DateTimeKind.Utc);
                e.HasData(
                    new PrintLayout { PrintLayoutId = 1, Key = "certificate", DisplayName = "Tanúsítvány", OffsetXmm = 0, OffsetYmm = 0, LineFactor = 1.22, UpdatedAt = layoutSeedDate },
                    new PrintLayout { PrintLayoutId = 2, Key = "etikett",     DisplayName = "Etikett (címke ív)", OffsetXmm = 0, OffsetYmm = 0, LineFactor = null, UpdatedAt = layoutSeedDate }
                );
            });

            // ----- Audit log -----
            b.Entity<AuditLog>(e => {
                e.HasKey(x => x.AuditLogId);
                e.Property(x => x.Actor).HasMaxLength(256);
                e.Property(x => x.Action).HasMaxLength(60);
                e.Property(x => x.TargetType).HasMaxLength(60);
                e.Property(x => x.TargetId).HasMaxLength(60);
                // These indexes on TimestampUtc and Action support audit queries by time or by
                // action.
                e.HasIndex(x => x.TimestampUtc);
                e.HasIndex(x => x.Action);
            });

            // ----- Runtime key/value settings -----
            b.Entity<RuntimeSetting>(e => {
                // The setting's name is itself the primary key, at most 80 characters, so writing
                // an existing key has to update that row instead of adding another.
                e.HasKey(x => x.Key);
                e.Property(x => x.Key).HasMaxLength(80);
                e.Property(x => x.Value).HasMaxLength(400);
            });

            // ----- GDPR consent log -----
            b.Entity<Consent>(e => {
                e.HasKey(x => x.ConsentId);
                e.Property(x => x.ConsentType).HasMaxLength(40);
                e.Property(x => x.PolicyVersion).HasMaxLength(60);
                e.Property(x => x.SubjectName).HasMaxLength(255);
                e.Property(x => x.SubjectEmail).HasMaxLength(255);
                e.Property(x => x.IpAddress).HasMaxLength(64);
                e.Property(x => x.UserAgent).HasMaxLength(256);
                // Consent rows have no inverse collection on the batch. Deleting a batch clears
                // RegistrationBatchId but keeps the consent record.
                e.HasOne(x => x.RegistrationBatch)
                 .WithMany()
                 .HasForeignKey(x => x.RegistrationBatchId)
                 .OnDelete(DeleteBehavior.SetNull);
                // This index on CreatedAt supports listing consents by time.
                e.HasIndex(x => x.CreatedAt);
            });

            // ----- Legal documents (privacy policy, exam rules): every publish is a new version -----
            b.Entity<LegalDocumentVersion>(e => {
                // Each publish inserts a new row with its own id. The DocumentKey and Version
                // pair, not the id, identifies which version of a document a row holds.
                e.HasKey(x => x.LegalDocumentVersionId);
                e.Property(x => x.DocumentKey).HasMaxLength(40);
                e.Property(x => x.Title).HasMaxLength(200);
                e.Property(x => x.PublishedBy).HasMaxLength(256);
                // Two publishes from the same base version collide here; the loser gets stale_version.
                e.HasIndex(x => new { x.DocumentKey, x.Version }).IsUnique();
            });
        }
    }
}
