/*
 * Writes any crash of the WPF application to the NLog log. On startup it subscribes one handler to
 * each of three unhandled-exception sources, and each handler passes the exception to one shared
 * logging method.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using NLog;

namespace QR7Labeller
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private static Logger _logger = LogManager.GetCurrentClassLogger();

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
      // The handlers are attached only after base.OnStartup returns, so exceptions thrown inside
      // it are not logged here.
      SetupExceptionHandling();
    }

    #region Exception Handling

    private void SetupExceptionHandling()
    {
      AppDomain.CurrentDomain.UnhandledException += (s, e) =>
          LogUnhandledException((Exception)e.ExceptionObject,
              "AppDomain.CurrentDomain.UnhandledException");

      // Handled is left false, so the dispatcher exception still continues on its normal path
      // after it has been logged.
      Dispatcher.UnhandledException += (s, e) =>
      {
        LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
      };

      TaskScheduler.UnobservedTaskException += (s, e) =>
        LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
    }

    private void LogUnhandledException(Exception exception, string source)
    {
      string message = $"Unhandled exception ({source})";
      try
      {
        AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
        message = string.Format("Unhandled exception in {0} v{1}",
            assemblyName.Name, assemblyName.Version);
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Exception in LogUnhandledException");
      }
      finally
      {
        // The finally block logs the original exception even if reading the assembly name throws.
        // The source text stays in the message only in that failure case, because a successful
        // lookup replaces it.
        _logger.Error(exception, message);
      }
    }
    #endregion

  }
}
