/*
 * Unit tests that pin down the finance rules. They cover turning an OTP statement transaction into
 * an import row, parsing the Serpa customer export and classifying its customers, and
 * StmReconciler's decisions, scores and name similarity. The CustomerSheet fixture and the Batch
 * helper are shared by several tests, while each test builds its own reconciler. The Hungarian
 * warning and reason texts are asserted either exactly or by their prefix, so changing their
 * wording breaks these tests.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Core.Tests;

public sealed class FinanceRulesTests
{
    [Fact]
    public void Stm_transaction_books_on_value_date_with_rounded_amount()
    {
        // ValueDate is one day after BookingDate so the test can tell which date becomes
        // BookedDate. The half-forint Amount exposes the rounding rule.
        var tx = new OtpStmTransaction
        {
            BookingDate = new DateOnly(2026, 8, 3),
            ValueDate = new DateOnly(2026, 8, 4),
            Amount = 1234.50m,
            Fee = 99m,
            Narration = "JR-2026-001 Kovács Anna",
            ExtractedReference = "JR-2026-001",
            RowHash = "abc",
        };

        var row = tx.ToImportRow();

        Assert.Equal(new DateTime(2026, 8, 4), row.BookedDate);
        // 1234.50 becomes 1235, not the even 1234, so the half rounds up rather than to even. The
        // 99 Fee is not subtracted from it.
        Assert.Equal(1235, row.Amount);
        Assert.Equal("JR-2026-001 Kovács Anna", row.Narrative);
        Assert.Equal("JR-2026-001", row.ExtractedReference);
        Assert.True(tx.IsCashDeposit);
    }

    /// <summary>
    /// A sheet as a spreadsheet reader returns it: a title row, the header row, one valid customer,
    /// an empty row, then four bad rows. Row numbers in the results are 1-based, so the data starts
    /// at row 3. Numeric cells are doubles.
    /// </summary>
    private static readonly object?[][] CustomerSheet =
    [
        ["Serpa partners"],
        ["Código", "Nombre", "Cím", null, null, "E-Mail", "NIF/VAT"],
        [1001d, "Kovács Kft", 1051d, "Budapest", "Fő u. 1", "a@pelda.hu; b@pelda.hu", "12345678-2-41"],
        [null, null],
        [null, "Kód nélkül"],
        ["AB CD", "Szóközös kód"],
        ["1002", null],
        ["1001", "Ismét"],
    ];

    [Fact]
    public void Customer_export_reads_rows_under_the_titled_header()
    {
        var result = SerpaCustomerExportParser.Parse(CustomerSheet);

        // Only row 3 survives. The double cells 1001 and 1051 come back as the strings "1001" and
        // "1051", and only the first address of the e-mail list is kept.
        var row = Assert.Single(result.Rows);
        Assert.Null(result.Error);
        Assert.Equal(3, row.SourceRow);
        Assert.Equal(("1001", "1051", "Budapest", "Fő u. 1"), (row.Code, row.Zip, row.City, row.Address));
        Assert.Equal("a@pelda.hu", row.Email);
        Assert.Equal("12345678-2-41", row.TaxNumber);
    }

    [Fact]
    public void Customer_export_skips_bad_rows_with_a_warning_each()
    {
        var warnings = SerpaCustomerExportParser.Parse(CustomerSheet).Warnings;

        // The all-null row 4 is skipped with no warning. Rows 5 to 8 each get one warning: missing
        // code, a code containing a space, missing name, and code 1001 repeated from row 3.
        Assert.Equal(4, warnings.Count);
        Assert.StartsWith("5. sor: hiányzó ügyfélkód", warnings[0]);
        Assert.StartsWith("6. sor: érvénytelen ügyfélkód", warnings[1]);
        Assert.StartsWith("7. sor (1002): hiányzó név", warnings[2]);
        Assert.StartsWith("8. sor: a(z) 1001 kód többször", warnings[3]);
    }

    [Fact]
    public void Customer_export_without_its_header_is_refused()
    {
        // Without the expected header the whole sheet is refused with an error code and no rows,
        // rather than with per-row warnings.
        var result = SerpaCustomerExportParser.Parse([["Név", "Cím"], ["Kovács", "Budapest"]]);

        Assert.Equal("not_a_customer_export", result.Error);
        Assert.Empty(result.Rows);
    }

    [Fact]
    public void Import_planner_matches_by_code_then_by_identity()
    {
        var existing = new[]
        {
            new SerpaCustomerRowDto { Code = "1001", Name = "Kovács Kft", Zip = "1051", City = "Budapest", Address = "Fő u. 1" },
        };
        // Traced through Classify: row 1 has the same code and the same identity key once case and
        // white space are ignored ("Fő u.1" equals "Fő u. 1"), so it is matched with no Existing.
        // Row 2 has the same code but another name, so it is a conflict carrying the stored
        // customer. Row 3 has a new code but the stored customer's data, so it is new with
        // DuplicateOfCode 1001. Row 4 is plainly new.
        var incoming = new[]
        {
            new SerpaCustomerImportRowDto { Code = "1001", Name = " KOVÁCS  kft", Zip = "1051", City = "budapest", Address = "Fő u.1" },
            new SerpaCustomerImportRowDto { Code = "1001", Name = "Nagy Bt", Zip = "1051", City = "Budapest", Address = "Fő u. 1" },
            new SerpaCustomerImportRowDto { Code = "2001", Name = "Kovács Kft", Zip = "1051", City = "Budapest", Address = "Fő u. 1" },
            new SerpaCustomerImportRowDto { Code = "2002", Name = "Új Kft", Zip = null, City = "Pécs", Address = "Tér 2" },
        };

        var items = SerpaCustomerImportPlanner.Classify(incoming, existing);

        Assert.Equal(["matched", "conflict", "new", "new"], items.Select(i => i.Kind));
        Assert.Null(items[0].Existing);
        Assert.Equal("Kovács Kft", items[1].Existing!.Name);
        Assert.Equal("1001", items[2].DuplicateOfCode);
        Assert.Null(items[3].DuplicateOfCode);
    }

    private static ReconcilableBatch Batch(int id, string reference, int amount, params ReconcilableCandidate[] candidates) =>
        new(id, reference, amount, candidates);

    [Fact]
    public void Reconciler_pays_a_batch_whose_reference_and_amount_match()
    {
        var batches = new[] { Batch(1, "JR-001", 20000), Batch(2, "JR-002", 30000) };

        // The reference is matched regardless of case ("jr-002" against "JR-002"), and the amount
        // is equal, so the result is AutoPay with a single suggestion scored 100.
        var result = new StmReconciler().Reconcile(new ReconciliationInput(30000, "jr-002", null, null), batches);

        Assert.Equal(ReconciliationDecision.AutoPay, result.Decision);
        Assert.Equal(2, result.MatchedBatchId);
        Assert.Equal(100, Assert.Single(result.Suggestions).Score);
    }

    [Fact]
    public void Reconciler_flags_a_matching_reference_with_another_amount()
    {
        var result = new StmReconciler().Reconcile(
            new ReconciliationInput(25000, "JR-001", null, null), [Batch(1, "JR-001", 20000)]);

        Assert.Equal(ReconciliationDecision.AmountMismatch, result.Decision);
        Assert.Equal(1, result.MatchedBatchId);
        // The mismatch reason names both the expected amount and the amount received.
        Assert.Contains("várt 20000, érkezett 25000", result.Suggestions[0].Reason);
    }

    [Fact]
    public void Reconciler_scores_birth_date_name_and_amount_without_a_reference()
    {
        var dob = new DateOnly(2012, 3, 4);
        var batches = new[]
        {
            Batch(1, "JR-001", 20000, new ReconcilableCandidate("Kovács Anna", dob)),
            Batch(2, "JR-002", 20000, new ReconcilableCandidate("Nagy Béla", null)),
            Batch(3, "JR-003", 25000, new ReconcilableCandidate("Kovács Anna", null)),
        };

        // JR-999 matches no batch, so scoring applies. Batch 1 matches birth date, name and amount
        // and scores 100, with the reasons in that order. Batch 3 has only a similar name and
        // scores 30. Batch 2 is not suggested although its amount matches. The accented candidate
        // name still counts as similar to the unaccented text.
        var result = new StmReconciler().Reconcile(
            new ReconciliationInput(20000, "JR-999", dob, "KOVACS ANNA MARIA"), batches);

        Assert.Equal(ReconciliationDecision.SuggestManual, result.Decision);
        Assert.Null(result.MatchedBatchId);
        Assert.Equal([(1, 100), (3, 30)], result.Suggestions.Select(s => (s.BatchId, s.Score)));
        Assert.Equal("születési dátum egyezik, név hasonló, összeg egyezik", result.Suggestions[0].Reason);
        Assert.DoesNotContain(result.Suggestions, s => s.BatchId == 2);
    }

    [Fact]
    public void Reconciler_leaves_weak_matches_in_the_backlog()
    {
        // A matching amount with an unrelated name yields NoMatch and no suggestions at all.
        var result = new StmReconciler().Reconcile(
            new ReconciliationInput(20000, null, null, "Ismeretlen"), [Batch(1, "JR-001", 20000, new ReconcilableCandidate("Kovács Anna", null))]);

        Assert.Equal(ReconciliationDecision.NoMatch, result.Decision);
        Assert.Empty(result.Suggestions);
    }

    [Fact]
    public void Name_similarity_is_normalised_by_the_candidate_name()
    {
        // The score is the share of the second argument's name parts found in the first, ignoring
        // case and accents: 2 of 2 gives 1, and 2 of 3 gives 2/3. Initials like these score 0.
        Assert.Equal(1.0, StmReconciler.NameSimilarity("Kovács Anna Mária", "kovacs anna"));
        Assert.Equal(2.0 / 3, StmReconciler.NameSimilarity("Kovács Anna", "Kovács Anna Mária"), 3);
        Assert.Equal(0, StmReconciler.NameSimilarity("K. A.", "K A"));
    }
}
