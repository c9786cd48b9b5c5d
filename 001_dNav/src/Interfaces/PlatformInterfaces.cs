/*
 * Declares the services that the shared code asks each platform for: the database connection and
 * crash-log files, version and device identity, app closing, the current time, the keyboard,
 * foreground state and the push token. On Android each one is registered with DependencyService in
 * MainActivity.OnCreate.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace dNav.Interfaces
{
    /// <summary>
    /// The platform's database connection, date settings and crash-log files.
    /// </summary>
    public interface IDataService
    {
        SQLiteConnection GetConnection(string key);
        bool OpenSetTimeDialog();
        List<Tuple<string, string>> GetFatalErrorMessageFileContents();
        void DeleteFatalErrorMessageFiless(List<Tuple<string, string>> files);
    }

    public interface IAppVersion
    {
        string Version { get; }
        int Build { get; }
        string HostPhoneEnvironment { get; }
        /// <summary>
        /// This property is write-only, so shared code can set the notification text but never read
        /// it back.
        /// </summary>
        string NotificationString { set; }
        string GetVersionAndBuildStringUsingFormat(string formatString);
        string GetUDI(string formatUDI, string WsEndpointPart, string StyleLayoutPart);
    }

    public interface ICloseApplication
    {
        void CloseTheApplication();
    }

    public interface IFixDateTime
    {
        DateTime Now { get; }
    }

    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }

    public interface IAppForegroundBackgroundState
    {
        bool IsAppInBackground();
    }
}

namespace dNav
{
    public interface IPushTokenHelper
    {
        string PushToken { get; }
        bool IsAndroid { get; }
    }
}
