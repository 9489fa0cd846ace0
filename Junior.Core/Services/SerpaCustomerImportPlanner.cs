using Junior.Core.Contracts;

namespace Junior.Core.Services;

/// <summary>
/// Server-side classification of incoming Serpa customers against the
/// user's existing ones: the staged plan decides what the confirm step
/// inserts/updates/deletes, so classification must happen server-side
/// — never trust client-sent plans.
/// </summary>
public static class SerpaCustomerImportPlanner
{
    public static List<SerpaCustomerImportItemDto> Classify(
        IEnumerable<SerpaCustomerImportRowDto> incoming,
        IEnumerable<SerpaCustomerRowDto> existing)
    {
        var existingList = existing.ToList();
        var byCode = existingList
            .GroupBy(c => c.Code, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        // Same identity elsewhere → the existing customer's code, so the
        // user knows what it will merge into on update.
        var byIdentity = existingList
            .GroupBy(Key)
            .ToDictionary(g => g.Key, g => g.First().Code);

        var items = new List<SerpaCustomerImportItemDto>();
        foreach (var row in incoming)
        {
            var identity = SerpaInvoiceFormat.CustomerIdentityKey(
                row.Name, row.Zip, row.City, row.Address, row.TaxNumber);

            if (byCode.TryGetValue(row.Code, out var ex))
            {
                items.Add(new SerpaCustomerImportItemDto
                {
                    Row = row,
                    Kind = Key(ex) == identity ? "matched" : "conflict",
                    Existing = Key(ex) == identity ? null : ex
                });
            }
            else
            {
                items.Add(new SerpaCustomerImportItemDto
                {
                    Row = row,
                    Kind = "new",
                    DuplicateOfCode = byIdentity.TryGetValue(identity, out var dupCode) ? dupCode : null
                });
            }
        }
        return items;
    }

    private static string Key(SerpaCustomerRowDto c) =>
        SerpaInvoiceFormat.CustomerIdentityKey(c.Name, c.Zip, c.City, c.Address, c.TaxNumber);
}
