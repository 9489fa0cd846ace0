/*
 * Carries the server's rejection text for a GDPR export or anonymize request.
 */
namespace Junior.Settings.Services;

public sealed class GdprRequestRejectedException(string message) : Exception(message);
