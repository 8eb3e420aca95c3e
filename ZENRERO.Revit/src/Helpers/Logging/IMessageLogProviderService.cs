using System;

namespace ZENRERO.Revit.Helpers.Logging
{
    /// <summary>
    /// Builds the texts written to the log and shows the error dialogs.
    /// </summary>
    public interface IMessageLogProviderService
    {
        void ShowErrorDialogWhenUnhandledExceptionWithCriticalLevel();

        void ShowErrorDialogWhenUnhandledExceptionWithErrorLevel(string action);

        void ShowErrorDialogForGeneralError();

        string GetWarningMessage(Exception ex);

        string GetErrorMessage(string locationError);

        string GetInfoMessage(string locationInfo);

        string GetErrorMessageWhenUnhandledExceptionWithErrorLevel(string action);
    }
}
