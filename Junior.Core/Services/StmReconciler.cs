using System.Globalization;
using System.Text;

namespace Junior.Core.Services;

public sealed record ReconciliationResult(
    ReconciliationDecision Decision,
    int? MatchedBatchId,
    IReadOnlyList<BatchSuggestion> Suggestions);

/// <summary>
/// Szabatott összerendelő.
/// Három stratégia, sorrendben:
///   1. a tárgy szabatott azonosítója egyezik egy nyitott gyűjtemény
///      azonosítójával, és az összeg is egyezik        → AutoPay
///   2. ugyanaz, de az összeg eltér                    → AmountMismatch
///   3. nincs azonosító-egyezés → fuzzy pontozás       → SuggestManual
/// A pontozás egyszerű és indokolható:
///   - születési dátum egyezik   +60   (erős, ritkábban ütközik, mint a név)
///   - név hasonlóság (token-átfedés) +30 ... arányosan
///   - összeg egyezik            +10
/// Küszöb:
///   - ≥ 30                      → SuggestManual (javasolt)
///   - < 30                      → NoMatch (Backlog)
/// </summary>
public sealed class StmReconciler
{
    public const int SuggestionFloor = 30;

    private const int DobWeight = 60;
    private const int NameWeight = 30;
    private const int AmountWeight = 10;

    public ReconciliationResult Reconcile(
        ReconciliationInput tx,
        IReadOnlyCollection<ReconcilableBatch> openBatches)
    {
        // 1) Szabatott azonosító a tárgyban
        if (!string.IsNullOrWhiteSpace(tx.ExtractedReference))
        {
            // If several open batches share the reference (compared case-insensitively), only the
            // first one in collection order is used, and strategy 3 is never reached.
            var exact = openBatches.FirstOrDefault(b =>
                string.Equals(b.Reference, tx.ExtractedReference, StringComparison.OrdinalIgnoreCase));
            if (exact is not null)
            {
                // Amounts must be exactly equal. There is no tolerance, so any difference at all
                // gives AmountMismatch.
                if (exact.ExpectedAmount == tx.Amount)
                {
                    return new ReconciliationResult(
                        ReconciliationDecision.AutoPay,
                        exact.BatchId,
                        new[] { new BatchSuggestion(exact.BatchId, exact.Reference, 100, "Azonosító és összeg egyezik") });
                }
                // The batch id is still returned so the caller knows which batch the reference
                // points to, even though it is not auto-paid.
                return new ReconciliationResult(
                    ReconciliationDecision.AmountMismatch,
                    exact.BatchId,
                    new[] { new BatchSuggestion(exact.BatchId, exact.Reference, 80,
                        $"Azonosító egyezik, de az összeg eltér (várt {exact.ExpectedAmount}, érkezett {tx.Amount})") });
            }
        }

        // 2) Fuzzy pontozás — DOB > név > összeg
        var scored = openBatches
            .Select(b => Score(tx, b))
            .Where(s => s.Score >= SuggestionFloor)
            .OrderByDescending(s => s.Score)
            .ToList();

        // NoMatch means no batch reached SuggestionFloor, including when there are no open batches
        // at all.
        if (scored.Count == 0)
            return new ReconciliationResult(ReconciliationDecision.NoMatch, null, Array.Empty<BatchSuggestion>());

        // The sort is stable, so batches with equal scores keep their original order.
        return new ReconciliationResult(ReconciliationDecision.SuggestManual, null, scored);
    }

    private static BatchSuggestion Score(ReconciliationInput tx, ReconcilableBatch batch)
    {
        // A legjobb résztvevő-egyezés (DOB vagy név) viszi a fő pontszámot — egy
        // gyűjteményben több jelentkező van, és a tranzakció jellemzően csak
        // egyiküket nevezi meg.
        int best = 0;
        var reasons = new List<string>();
        // dobMatched and bestName are taken over all candidates, so the reason text can describe a
        // different candidate from the one that set the score.
        bool dobMatched = false;
        double bestName = 0;
        foreach (var c in batch.Candidates)
        {
            int s = 0;
            // A date of birth plus a full name match gives 60 + 30 = 90. Adding the amount gives
            // 100, which the Min keeps as the cap.
            if (tx.ExtractedDob is { } d && c.BirthDate == d) { s += DobWeight; dobMatched = true; }
            double name = NameSimilarity(tx.ExtractedName, c.Name);
            // A name with 2 of 3 tokens matching gives round(0.667 * 30) = 20.
            s += (int)Math.Round(name * NameWeight);
            bestName = Math.Max(bestName, name);
            if (s > best) best = s;
        }

        bool amountMatch = batch.ExpectedAmount == tx.Amount;
        // An amount match alone gives only 10, below the floor of 30. A full name match without a
        // date of birth gives exactly 30, which is still suggested.
        int total = Math.Min(100, best + (amountMatch ? AmountWeight : 0));

        if (dobMatched) reasons.Add("születési dátum egyezik");
        if (bestName >= 0.5) reasons.Add("név hasonló");
        reasons.Add(amountMatch ? "összeg egyezik" : $"összeg eltér (várt {batch.ExpectedAmount})");
        return new BatchSuggestion(batch.BatchId, batch.Reference, total, string.Join(", ", reasons));
    }

    /// <summary>
    /// Token-alapú hasonlóság 0.0–1.0: a jelentkező nevének tokenjei közül hány
    /// található meg a tranzakcióban (diakritikától függetlenül, kis-/nagybetűre
    /// nem érzékenyen).
    /// </summary>
    public static double NameSimilarity(string? txName, string? candidateName)
    {
        var a = Tokenize(txName);
        var b = Tokenize(candidateName);
        // An empty name, or one made only of single-letter tokens, scores 0.
        if (a.Count == 0 || b.Count == 0) return 0;
        // A jelentkező nevének tokenszáma szerint normalizálunk — a jelentkező neve
        // jellemzően részhalmaza a banki ellenérték-szövegnek.
        var denom = Math.Max(b.Count, 1);
        // This is normalized by the candidate's token count. Transaction "Kovács Anna Mária"
        // against candidate "Kovács Anna" gives 2/2 = 1.0; the reverse gives 2/3.
        var matches = b.Count(t => a.Contains(t));
        return (double)matches / denom;
    }

    private static HashSet<string> Tokenize(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return new HashSet<string>();
        var clean = RemoveDiacritics(s).ToLowerInvariant();
        // Hyphens and dots split names, so a double-barrelled surname counts as separate tokens.
        var parts = clean.Split(new[] { ' ', '-', '.', ',', '/', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // 1 karakternyi kezdőbetűk kihagyása
        return parts.Where(t => t.Length >= 2).ToHashSet();
    }

    private static string RemoveDiacritics(string s)
    {
        // FormD splits an accented letter into its base letter plus a combining mark. Dropping the
        // marks makes "á" compare equal to "a".
        var normalized = s.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        foreach (var ch in normalized)
        {
            var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
            if (cat != UnicodeCategory.NonSpacingMark) sb.Append(ch);
        }
        // Recompose whatever remains, so that equal tokens also compare equal as strings.
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }
}
