using System;

/// <summary>
/// The Contains overloads that the code calls and .NET Framework lacks.
/// </summary>
public static class StringExtensions
{
    public static bool Contains(this string text, string value, StringComparison comparisonType)
    {
        return text.IndexOf(value, comparisonType) >= 0;
    }

    public static bool Contains(this string text, string value, bool ignoreCase)
    {
        return text.Contains(value, ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
    }
}
