using System.Windows;

namespace ZENRERO.Revit.Helpers.Logging
{
    /// <summary>
    /// Shows a message box; lets the logging services show dialogs without calling WPF directly.
    /// </summary>
    public interface IMessageBoxService
    {
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    }
}
