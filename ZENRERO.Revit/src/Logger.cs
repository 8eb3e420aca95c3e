/*
 * Provides static logging entry points that forward to a shared LogService logger and do nothing
 * while that logger is null. Critical, error, info and exception warnings are first formatted
 * through messageLogProvider; the other methods pass their message straight through. The provider
 * is created once with a MessageBoxService so it can show dialogs.
 */
using LotSpec.Logging;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.Helpers.Logging;
using System;
using System.Collections.Generic;

public class Logger
{
    /// <summary>
    /// The service is able to display popups in case of exception.
    /// </summary>
    public static IMessageLogProviderService messageLogProvider = new MessageLogProviderService(new MessageBoxService());


    public static void HandleAndLogCriticalException(String message, Exception ex)
    {
        // The dialog is shown before logging and whether or not a logger is set, so the user is
        // told even when nothing is recorded.
        messageLogProvider.ShowErrorDialogWhenUnhandledExceptionWithCriticalLevel();
        LogCritical(message, ex);
    }




    #region Logging

    public static void LogCritical(string locationError, Exception ex)
    {
        // LogService._logger is read on every call, so a logger assigned later takes effect
        // without touching this class.
        if (LogService._logger != null)
        {
            LogService._logger.LogCritical(messageLogProvider.GetErrorMessage(locationError), ex);
        }
    }

    public static void LogWarning(Exception ex)
    {
        if (LogService._logger != null)
        {
            // Unlike the string overload, the exception is turned into text by the provider and is
            // not passed to the logger itself.
            LogService._logger.LogWarning(messageLogProvider.GetWarningMessage(ex));
        }
    }

    public static void LogWarning(String message)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogWarning(message);
        }
    }

    public static void LogError(string locationError, Exception ex)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogError(messageLogProvider.GetErrorMessage(locationError), ex);
        }
    }

    public static void LogInfo(String locationInfo)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogInformation(messageLogProvider.GetInfoMessage(locationInfo));
        }
    }

    public static void LogEvent(String eventName)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogEvent(eventName);
        }
    }

    public static void LogDebug(string locationInfo, Dictionary<string, string> properties = null)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogDebug(locationInfo, properties);
        }
    }

    public static void LogTrace(string message, Dictionary<string, string> properties = null)
    {
        if (LogService._logger != null)
        {
            LogService._logger.LogTrace(message, properties);
        }
    }

    #endregion

}
