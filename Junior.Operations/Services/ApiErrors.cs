using System.Text.Json;

namespace Junior.Operations.Services;

/// <summary>Turns a refused call into an exception that carries the server's own message.</summary>
internal static class ApiErrors
{
    public static async Task EnsureOkAsync(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode) return;
        throw new InvalidOperationException(await MessageAsync(response));
    }

    /// <summary>The <c>error</c> of a JSON body, else the body, else the status.</summary>
    public static async Task<string> MessageAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        try
        {
            var body = JsonSerializer.Deserialize<ErrorBody>(text, JsonOptions);
            if (!string.IsNullOrWhiteSpace(body?.Error)) return body.Error;
        }
        catch (JsonException)
        {
        }
        return string.IsNullOrWhiteSpace(text) ? $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}" : text;
    }

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    internal sealed record ErrorBody(string? Error);
}
