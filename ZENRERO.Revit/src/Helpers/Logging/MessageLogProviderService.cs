using System;
using System.Windows;


namespace ZENRERO.Revit.Helpers.Logging
{

    /// <summary>
    /// Provides mechanisms for logging, displaying user friendly error messages, and displaying debug messgaes
    /// </summary>
    public class MessageLogProviderService : IMessageLogProviderService
    {
        private readonly IMessageBoxService _msgBoxService;
        private const string ErrorCaption = "LotSpec";
        private const string FailedCommandMessage = "The command could not be completed successfully. Please contact support for assistance.";
        private const string FailedGeneralMessage = "An unexpected error occurred. Please try again or contact support.";

        public MessageLogProviderService(IMessageBoxService msgBoxService)
        {
            _msgBoxService = msgBoxService;
        }


        /// <summary>
        /// Use when an unhandled exception occurs with Critical Log Level (i.e. LogLevel.Critical)
        /// </summary>
        public void ShowErrorDialogWhenUnhandledExceptionWithCriticalLevel()
        {
            // All three dialogs share the same caption and differ only in text.
            _msgBoxService.Show(FailedCommandMessage, ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Use when an unhandled exception occurs with Error Log Level (i.e. LogLevel.Error)
        /// </summary>
        /// <param name="action">
        /// A string that describes the action the user tried which led to the exception.
        /// 
        /// Examples include:
        ///     "reviewing the changes in the diff report"
        /// </param>
        public void ShowErrorDialogWhenUnhandledExceptionWithErrorLevel(string action)
        {
            string errorMessageString = GetErrorMessageWhenUnhandledExceptionWithErrorLevel(action);

            _msgBoxService.Show(errorMessageString, ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Use when an error occurs in a command that you want to show in an error dialog to the user.
        /// </summary>
        public void ShowErrorDialogForGeneralError()
        {
            _msgBoxService.Show(FailedGeneralMessage, ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Creates a warning message.
        /// </summary>
        /// <param name="ex">Exception to be displayed</param>
        /// <returns>A warning string with exception message ex</returns>
        public string GetWarningMessage(Exception ex)
        {
            // The stack trace is null for an exception that was never thrown, which leaves that
            // part empty.
            return "Error Details: " + ex.Message + " | StackTrace: " + ex.StackTrace;
        }


        /// <summary>
        /// Creates an error message
        /// </summary>
        /// <param name="locationError">String containing a description of error location</param>
        /// <returns>Error message as a string</returns>
        public string GetErrorMessage(string locationError)
        {
            // For "Export" this gives "Error in Export.Execute".
            return "Error in " + locationError + ".Execute";
        }


        /// <summary>
        /// Creates an information message
        /// </summary>
        /// <param name="locationInfo">String containing the tool that file was generated from</param>
        /// <returns>String containing location info message</returns>
        public string GetInfoMessage(string locationInfo)
        {
            // For "Export" this gives "Starting Export...".
            return "Starting " + locationInfo + "...";
        }


        /// <summary>
        /// Returns the string to be displayed to the user when an unhandled exception error occurs
        /// </summary>
        /// <param name="action">
        /// A string that describes the action the user tried which led to the exception.
        /// 
        /// Examples include:
        ///     "reviewing the changes in the diff report"
        ///     "loading the diff report"
        /// </param>
        /// <returns>A string that would be shown in the Error Dialog that appears in response to an unhandled exception.</returns>
        public string GetErrorMessageWhenUnhandledExceptionWithErrorLevel(string action)
        {
            // A null, empty or blank action drops the "while ..." phrase; for "loading the diff
            // report" the message reads "An error occurred while loading the diff report. This
            // error has been logged. ..."
            string actionPart = string.IsNullOrEmpty(action) ? "" : $" while {action.Trim()}";

            return $"An error occurred{actionPart}. " +
                   "This error has been logged. " +
                   "Please contact support to initiate further investigation.";
        }
    }
}
