/*
 * Wraps the WPF MessageBox behind IMessageBoxService, passing text, caption, buttons and icon
 * through and returning the user's choice.
 */
using ZENRERO.Revit.Helpers.Logging;
using System.Windows;

namespace ZENRERO.Revit.Helpers
{
    public class MessageBoxService : IMessageBoxService
    {

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

    }
}
