/*
 * Sets the invariant culture for every thread, makes sure the crash log folder exists under the
 * user's roaming application data, and hooks process exit and unhandled exceptions so system
 * cursors are always put back. Exceptions on the UI thread are logged, shown in a message box and
 * marked handled so the app keeps running, while other unhandled exceptions are only logged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AlvoFen;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        // Force invariant culture app-wide so the config file always round-trips
        // as scan codes ("0064"), no matter what locale the user's OS uses.
        CultureInfo.DefaultThreadCurrentCulture   = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        // The default cultures only reach threads created afterwards, and the startup thread
        // already exists, so its cultures are set directly.
        Thread.CurrentThread.CurrentCulture   = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

        Directory.CreateDirectory(Path.GetDirectoryName(Log)!);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Native.RestoreSystemCursors();
        DispatcherUnhandledException += (_, a) =>
        {
            Native.RestoreSystemCursors();   // never strand the user with an invisible cursor
            var root = a.Exception.GetBaseException();
            File.AppendAllText(Log, $"{DateTime.Now}: {a.Exception}\nBase Exception: {root}\n\n");
            MessageBox.Show("TALNORIX NOW Pad encountered an unexpected error:\n\n" + root.Message + "\n\nDetails saved to:\n" + Log, "TALNORIX NOW Pad Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops the dispatcher from shutting the application
            // down.
            a.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, a) =>
        {
            Native.RestoreSystemCursors();
            File.AppendAllText(Log, $"{DateTime.Now}: {a.ExceptionObject}\n");
        };
        base.OnStartup(e);
    }
    static readonly string Log = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "TALNORIX NOW Pad", "crash.log");
}
