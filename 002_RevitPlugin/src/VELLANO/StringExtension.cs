using System;

namespace VELLANO
{
  /// <summary>
  /// String helpers.
  /// </summary>
  public static class StringExtension
  {
    /// <summary>
    /// Provides String.Contains with a chosen string comparison
    /// </summary>
    internal static bool ContainsWithComparison(this string text, string value, StringComparison stringComparison)
    {
      return text.IndexOf(value, stringComparison) >= 0;
    }
  }
}
