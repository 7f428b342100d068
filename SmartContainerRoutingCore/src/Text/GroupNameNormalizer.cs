/*
 * Produces a lowercase, sanitized group key, or null for unusable input.
 */
namespace SmartContainerRouting.Core.Text;

public static class GroupNameNormalizer
{
    public static string? Normalize(string? value) => DisplayNameSanitizer.Sanitize(value)?.ToLowerInvariant();
}
