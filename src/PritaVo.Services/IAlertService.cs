namespace PritaVo.Services;

/// <summary>
/// Tells the user something that needs no answer.
/// </summary>
public interface IAlertService
{
    void ShowInformation(string text, string caption);
}
