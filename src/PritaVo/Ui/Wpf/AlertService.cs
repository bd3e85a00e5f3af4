/*
 * Shows modal message boxes over the application's main window for information, errors, yes/no
 * questions and OK/Cancel warnings. Right-to-left reading and alignment are applied when the
 * current culture is right-to-left. The two confirming methods turn the clicked button into a
 * bool.
 */
using System.Globalization;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using PritaVo.Services;

namespace PritaVo.Ui.Wpf;

[Service(ServiceLifetime.Transient)]
public class AlertService : IAlertService
{
    /// <summary>
    /// Left at its default, with no flags, for left-to-right cultures; read once from
    /// CurrentCulture when the service is constructed.
    /// </summary>
    private readonly MessageBoxOptions _options;

    public AlertService()
    {
        bool isRTL = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft;

        if (isRTL)
        {
            _options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
        }
    }

    public void ShowInformation(string text, string caption)
    {
        MessageBox.Show(App.Current.MainWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, _options);
    }

    public void ShowError(string text, string caption)
    {
        MessageBox.Show(App.Current.MainWindow, text, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, _options);
    }

    public bool ShowQuestion(string text, string caption)
    {
        // Only a Yes click gives true; No and any other result give false.
        return MessageBox.Show(App.Current.MainWindow, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, _options) == MessageBoxResult.Yes;
    }

    public bool ShowWarning(string text, string caption)
    {
        // Only OK gives true; Cancel or closing the box gives false.
        return MessageBox.Show(App.Current.MainWindow, text, caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.No, _options) == MessageBoxResult.OK;
    }
}
