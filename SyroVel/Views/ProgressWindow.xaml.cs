/*
 * Shows a modal progress dialog over the host window while items are processed one by one on the
 * UI thread. Run positions the dialog and keeps the static Instance only for the duration of the
 * call. _Run feeds the items from a background task through the dispatcher, stops early when the
 * dialog is closed, and then throws a cancelled BBR_Exception.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SyroVel.Views;

namespace SyroVel.Views
{
  public partial class ProgressWindow : Window
  {
    [DllImport("user32.dll")]
    internal static extern int GetDpiForWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    internal static extern int GetDpiForSystem();

    public static double DPI_NORMAL = 96d;

    public static ProgressWindow Instance { get; private set; }

    public ProgressWindow()
    {
      InitializeComponent();
    }

    public static bool Run<T>(IntPtr parentWindowHandle, System.Drawing.Rectangle parentWindowRect, string titleKey, T[] items, Action<T> bulkAction)
    {
      Instance = new();

      if (parentWindowHandle != IntPtr.Zero && Instance.WindowStartupLocation == WindowStartupLocation.CenterOwner)
      {
        Instance.WindowStartupLocation = WindowStartupLocation.Manual;
        // The parent rectangle is in physical pixels: at 144 DPI the scale is 1.5, so a
        // 1920-pixel-wide parent at left 0 centers a 400-wide dialog at 1920/1.5/2 - 200 = 440.
        double dpiScale = GetDpiForWindow(parentWindowHandle) / DPI_NORMAL;
        Instance.Loaded += (_, _) =>
        {
          Instance.Left = parentWindowRect.Left / dpiScale + parentWindowRect.Width / dpiScale / 2 - Instance.ActualWidth / 2;
          Instance.Top = parentWindowRect.Top / dpiScale + parentWindowRect.Height / dpiScale / 2 - Instance.ActualHeight / 2;
        };
      }

      try
      {
        return Instance._Run<T>(parentWindowHandle, titleKey, items, bulkAction);
      }
      finally
      {
        Instance = null;
      }
    }

    private bool _Run<T>(IntPtr parentWindowHandle, string titleKey, T[] items, Action<T> bulkAction)
    {
      WindowInteropHelper helper = new(this);
      helper.Owner = parentWindowHandle;
      progressBar.Maximum = items.Length;
      Title = Translations.GetString("plugin.revit." + titleKey + ".progressbar-title");

      bool? result = null;
      Task task = Task.Run(() =>
      {
        Stopwatch s = Stopwatch.StartNew();
        try
        {
          foreach (T item in items)
          {
            DispatcherPriority priority = DispatcherPriority.Normal;
            // After 100 ms of work, one item goes at Background priority so rendering and input
            // get a turn, keeping the bar moving and the dialog closable.
            if (s.ElapsedMilliseconds > 100)
            {
              priority = DispatcherPriority.Background;
              s.Restart();
            }

            if (Dispatcher.Invoke(() =>
            {
              bulkAction.Invoke(item);
              progressBar.Value += 1d;
              // True once the dialog has a result, meaning it was closed; the loop then ends as
              // cancelled.
              return DialogResult != null;
            }, priority))
            {
              result = false;
              break;
            }
          }
        }
        finally
        {
          // Closes the dialog only when the loop was not cancelled; an exception from the action
          // passes through here and resurfaces from task.Wait.
          Dispatcher.Invoke(() =>
          {
            if (result == null)
            {
              result = true;
              Close();
            }
          });
        }
      });

      ShowDialog();

      // Pumps the dispatcher while the task runs, because its pending Dispatcher.Invoke calls need
      // this UI thread before task.Wait can return.
      while (task.Status == TaskStatus.Running)
      {
        Dispatcher.Invoke(delegate { }, DispatcherPriority.Background);
      }
      task.Wait();

      if (!result.Value)
      {
        throw new BBR_Exception(BBR_UserError.cancelled, "ProgressWindow");
      }
      else
      {
        return result.Value;
      }
    }
  }
}
