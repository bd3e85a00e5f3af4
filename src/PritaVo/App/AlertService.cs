using System.Windows.Forms;
using PritaVo.Services;

namespace PritaVo.App;

/// <summary>
/// Implementation of <see cref="IAlertService"/> using Windows MessageBox.
/// Provides system message boxes for display to users.
/// </summary>
internal class AlertService : IAlertService
{
    /// <summary>
    /// Reference to the form that will be used as the owner for message boxes.
    /// </summary>
    private readonly Form _ownerForm;

    /// <summary>
    /// Initializes a new instance of the AlertService class.
    /// </summary>
    /// <param name="ownerForm">The form that will be used as the owner for all message boxes.</param>
    public AlertService(Form ownerForm)
    {
        _ownerForm = ownerForm;
    }

    /// <summary>
    /// Shows an information message box to the user.
    /// Handles cross-thread invocation if called from background thread.
    /// </summary>
    /// <param name="text">The message text to display.</param>
    /// <param name="caption">The caption/title of the message box.</param>
    public void ShowInformation(string text, string caption)
    {
        // Check if we need to invoke on owner form's thread
        if (_ownerForm.InvokeRequired)
        {
            // Invoke blocks the calling thread until the user dismisses the box, so background
            // callers wait just like UI callers do.
            _ownerForm.Invoke(new MethodInvoker(() => { _ShowInformation(text, caption); }));
            return;
        }

        _ShowInformation(text, caption);
    }

    /// <summary>
    /// Internal method to actually show the message box on the appropriate thread.
    /// </summary>
    /// <param name="text">The message text to display.</param>
    /// <param name="caption">The caption/title of the message box.</param>
    private void _ShowInformation(string text, string caption)
    {
        // Passing the owner keeps the box modal to the wizard window and above it.
        MessageBox.Show(_ownerForm, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
