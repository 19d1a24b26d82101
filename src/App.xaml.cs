/*
 * Handles startup and last-chance error reporting. Startup registers the AppDomain handler and
 * keeps any command-line arguments. Both unhandled-exception paths show one message box, then shut
 * the application down.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace プチダンプ {
  /// <summary>
  /// App.xaml の相互作用ロジック
  /// </summary>
  public partial class App : Application {
    public static string[] CommandLineArgs { get; private set; }

    /// <summary>
    /// The first handler to run sets this to 1. Later exceptions on either path skip the message
    /// box and go straight to Shutdown, so a second failure does not add another dialog.
    /// </summary>
    private int flg;
    private void Application_Startup(object sender, StartupEventArgs e) {
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      // With no arguments, CommandLineArgs keeps its default of null rather than an empty array,
      // so readers must check for null.
      if (e.Args.Length == 0) {
        return;
      }
      CommandLineArgs = e.Args;
    }
    private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
      if (flg != 0) {
        e.Handled = true;
        Shutdown();
        return;
      }
      flg = 1;
      try {
        MessageBox.Show("回復不可能なエラーが発生しました。\n" + e.Exception.Message, "System", MessageBoxButton.OK, MessageBoxImage.Stop);
      } finally {
        e.Handled = true;
        Shutdown();
      }
    }
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      if (flg != 0) {
        Dispatcher.Invoke(() => Shutdown());
        return;
      }
      flg = 1;
      try {
        Exception ex = (Exception)e.ExceptionObject;
        MessageBox.Show("回復不可能なエラーが発生しました。\n" + ex.Message, "ドメインで処理されない例外", MessageBoxButton.OK, MessageBoxImage.Stop);
      } finally {
        // This handler can run on a worker thread, and Shutdown must run on the UI thread.
        Dispatcher.Invoke(() => Shutdown());
      }
    }
  }
}
