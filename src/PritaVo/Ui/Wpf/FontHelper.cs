using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System;

namespace PritaVo.Ui.Wpf;

/// <summary>
/// Provides the application font family for the current UI culture, using the bundled SF NS font with locale-specific fallback fonts.
/// </summary>
/// <remarks>
/// Font paths are cached for performance, with locale detection occurring on first access only.
/// </remarks>
internal static class FontHelper
{
    // Base URI for font resolution, ensuring proper pack:// URI format
    private static readonly Uri AppBaseUri = new("pack://application:,,,/", UriKind.Absolute);

    // Default font path from the application resources
    private const string DefaultFont = "./Resources/#SF NS";

    /// <summary>
    /// Each value is a comma-separated WPF fallback list. SF NS comes first, and the locale font
    /// supplies glyphs it lacks. Keys match case-sensitively.
    /// </summary>
    private static readonly Dictionary<string, string> LocaleFonts = new()
    {
        // Arabic
        ["ar"] = "./Resources/#SF NS, ./Resources/#SF Arabic",

        // Japanese
        ["ja"] = "./Resources/#SF NS, ./Resources/#Hiragino Kaku Gothic Interface W4",

        // Korean
        ["ko"] = "./Resources/#SF NS, ./Resources/#Apple SD Gothic NeoI",

        // Chinese Simplified
        ["zh-Hans"] = "./Resources/#SF NS, ./Resources/#PingFang SC",

        // Chinese Traditional
        ["zh-Hant"] = "./Resources/#SF NS, ./Resources/#PingFang TC",
    };

    /// <summary>
    /// Gets the font family for the current UI culture with locale-specific fallbacks.
    /// Font paths are cached for performance, with locale detection occurring on first access only.
    /// </summary>
    public static FontFamily AppFontFamily => _cachedFont.Value;

    /// <summary>
    /// Creates a FontFamily instance with the appropriate font path for the current culture.
    /// </summary>
    private static FontFamily CreateFontFamily()
    {
        // Uses the UI culture, while language and flow direction elsewhere come from
        // CurrentCulture.
        string fontPath = ResolveFontPath(CultureInfo.CurrentUICulture);
        return new(AppBaseUri, fontPath);
    }

    /// <summary>
    /// Tries the full name, then the parent, then the two-letter code. For "zh-CN", "zh-CN" misses
    /// and the parent "zh-Hans" hits. The invariant culture falls through to DefaultFont.
    /// </summary>
    private static string ResolveFontPath(CultureInfo culture)
    {
        // Use dictionary lookup for O(1) performance
        if (LocaleFonts.TryGetValue(culture.Name, out string? fontPath))
        {
            return fontPath;
        }

        // Try parent culture if specific culture not found (e.g., for "ar-SA" -> "ar")
        if (culture.Parent != null && LocaleFonts.TryGetValue(culture.Parent.Name, out fontPath))
        {
            return fontPath;
        }

        // Check two-letter language name as final attempt
        if (LocaleFonts.TryGetValue(culture.TwoLetterISOLanguageName, out fontPath))
        {
            return fontPath;
        }

        // Fall back to default font
        return DefaultFont;
    }

    /// <summary>
    /// Lazy builds the font once, thread-safely. Culture changes after first access are never
    /// reflected.
    /// </summary>
    private static readonly Lazy<FontFamily> _cachedFont = new(CreateFontFamily);
}
