/*
 * Applies the current culture to a window: its language from the IETF tag, right-to-left flow for
 * right-to-left scripts, and the font family FontHelper picks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace PritaVo.Ui.Wpf;

internal static class LocalizationExtensions
{
    public static void SetUpLanguageAndFlowDirection(this Window window)
    {
        CultureInfo info = CultureInfo.CurrentCulture;
        window.Language = XmlLanguage.GetLanguage(info.IetfLanguageTag);
        window.FlowDirection = info.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        window.FontFamily = FontHelper.AppFontFamily;
    }
}
