namespace Junior.Core.Services;

/// <summary>Shared rules of the Serpa invoice import: customer identity and net amounts.</summary>
public static class SerpaInvoiceFormat
{
    /// <summary>The VAT rate of the exam fee, in percent.</summary>
    public const decimal VatPercent = 27m;

    /// <summary>
    /// Identity of a customer by its data, not its code: case and white space are ignored and a
    /// null part counts as empty, so the same customer typed twice gives the same key.
    /// </summary>
    public static string CustomerIdentityKey(string? name, string? zip, string? city, string? address, string? taxNumber) =>
        string.Join("|", new[] { name, zip, city, address, taxNumber }.Select(Normalize));

    /// <summary>The net amount of a gross amount at <see cref="VatPercent"/>, rounded to fillér.</summary>
    public static decimal NetFromGross(decimal gross) =>
        Math.Round(gross * 100m / (100m + VatPercent), 2, MidpointRounding.AwayFromZero);

    private static string Normalize(string? part) =>
        string.Concat((part ?? "").Where(c => !char.IsWhiteSpace(c))).ToLowerInvariant();
}
