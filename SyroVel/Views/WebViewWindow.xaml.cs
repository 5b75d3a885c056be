/*
 * Hosts the web page in a single tool window owned by the host window. Show creates it at most
 * once and ShowWebview loads Core's configuration, initializes WebView2 and only then sets the
 * page address. Navigation and incoming messages are accepted only under ViewModel's BaseUri;
 * accepted actions go to Core, with edits wrapped in host transactions. Core.PostMessage events
 * are forwarded to the page as script calls. The window's bounds are saved to the registry on
 * closing and restored on the next open.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using SyroVel;
using SyroVel.Views;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyroVel.Views
{
  using Microsoft.Win32;

  public partial class WebViewWindow
  {
    /// <summary>
    /// Registry value holding the JSON of the last normal bounds and maximized flag; read in the
    /// constructor, written on Closing.
    /// </summary>
    const string BrowserStartupInfoRegKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\EvdeRa2024";
    const string BrowserStartupInfoRegName = "BrowserStartupInfo";

    /// <summary>
    /// Values count up from 1 and only the cast number reaches DWM, so DWMWA_EXTENDED_FRAME_BOUNDS
    /// must stay ninth.
    /// </summary>
    private enum DwmWindowAttribute : uint
    {
      DWMWA_NCRENDERING_ENABLED = 1,
      DWMWA_NCRENDERING_POLICY,
      DWMWA_TRANSITIONS_FORCEDISABLED,
      DWMWA_ALLOW_NCPAINT,
      DWMWA_CAPTION_BUTTON_BOUNDS,
      DWMWA_NONCLIENT_RTL_LAYOUT,
      DWMWA_FORCE_ICONIC_REPRESENTATION,
      DWMWA_FLIP3D_POLICY,
      DWMWA_EXTENDED_FRAME_BOUNDS,
      DWMWA_HAS_ICONIC_BITMAP,
      DWMWA_DISALLOW_PEEK,
      DWMWA_EXCLUDED_FROM_PEEK,
      DWMWA_CLOAK,
      DWMWA_CLOAKED,
      DWMWA_FREEZE_REPRESENTATION,
      DWMWA_LAST
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
      public int Left;
      public int Top;
      public int Right;
      public int Bottom;
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

    /// <summary>
    /// Extended frame bounds describe the visible frame, without the invisible resize border that
    /// plain window bounds include.
    /// </summary>
    public static System.Drawing.Rectangle GetWindowRectangleInScreenspace(IntPtr hWnd)
    {
      RECT r;
      int size = Marshal.SizeOf(typeof(RECT));
      DwmGetWindowAttribute(hWnd, (int)DwmWindowAttribute.DWMWA_EXTENDED_FRAME_BOUNDS, out r, size);
      POINT topLeft = new POINT { x = r.Left, y = r.Top };
      POINT bottomRight = new POINT { x = r.Right, y = r.Bottom };

      // DWM reports physical pixels; both corners are converted to logical coordinates for the
      // window's monitor before width and height are taken.
      PhysicalToLogicalPointForPerMonitorDPI(hWnd, ref topLeft);
      PhysicalToLogicalPointForPerMonitorDPI(hWnd, ref bottomRight);
      return new System.Drawing.Rectangle(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
    }

    /// <summary>
    /// Repeated calls reuse the existing window, restore it if minimized and bring it forward; the
    /// result is true only when a window was created.
    /// </summary>
    public static bool Show(IWebHost host, IntPtr parentWindowHandle, System.Drawing.Rectangle parentWindowRect)
    {
      bool newly = false;
      if (window == null)
      {
        window = new WebViewWindow(host, parentWindowHandle, parentWindowRect);
        window.Closed += (s, e) =>
        {
          // Clearing the static reference lets the next Show build a fresh window.
          webHost.Exit();
          window = null;
        };
        // Returns at its first await, after the window is shown; web view start-up continues
        // asynchronously.
        window.ShowWebview();
        newly = true;
      }
      if (window.WindowState == WindowState.Minimized)
      {
        window.WindowState = WindowState.Normal;
      }
      window.Activate();
      return newly;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);

      // While Core is still handling an event, closing proceeds only if the user answers Yes.
      if (Core.IsExecutingEvent)
      {
        e.Cancel = MessageBox.Show(this, Translations.GetString("plugin.revit.close-while-still-busy.message"), Translations.GetString("plugin.revit.close-while-still-busy.title"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
      }
    }

    // set window to null on close
    internal static WebViewWindow window;
    /// <summary>
    /// Set when an untrusted message resets the page; delivered and cleared on the next ready
    /// action.
    /// </summary>
    Exception lastException = null;
    /// <summary>
    /// Stays false until the page sends its first parseable message; SendMessage drops everything
    /// before that.
    /// </summary>
    private bool applicationLoaded = false;
    /// <summary>
    /// Static because the Closed handler registered in Show calls Exit on it.
    /// </summary>
    static IWebHost webHost = null;

    public WebViewWindow(IWebHost host, IntPtr parentWindowHandle, System.Drawing.Rectangle parentWindowRect)
    {
      InitializeComponent();
      InitializeWindow(parentWindowHandle);

      webHost = host;

      webView.NavigationStarting += (sender, args) =>
      {
        // Any navigation outside BaseUri is cancelled and reported to the page.
        args.Cancel = !CheckBaseUrl(new Uri(args.Uri));
        if (args.Cancel)
        {
          Core.SendError("Navigation to " + args.Uri + " requested.", "");
        }
      };

      string json = Registry.GetValue(BrowserStartupInfoRegKey, BrowserStartupInfoRegName, null) as string;
      SavedWindowState pos = Core.Deserialize<SavedWindowState>(json);
      if (pos != null)
      {
        this.Left = pos.rect.Left;
        this.Top = pos.rect.Top;
        this.Width = pos.rect.Width;
        this.Height = pos.rect.Height;
        // Once loaded, the restored bounds are kept only if they lie fully on the window's current
        // screen. Otherwise the window drops to its minimum size and is centered on the host, and
        // the maximized flag is ignored.
        Loaded += (e, s) =>
        {
          IntPtr hWnd = new WindowInteropHelper(this).Handle;
          System.Drawing.Rectangle boundsInScreenspace = GetWindowRectangleInScreenspace(hWnd);
          if (System.Windows.Forms.Screen.FromHandle(hWnd).Bounds.Contains(boundsInScreenspace))
          {
            if (pos.maximized)
            {
              WindowState = WindowState.Maximized;
            }
          }
          else
          {
            this.Width = MinWidth;
            this.Height = MinHeight;
            CenterWindowToParent(parentWindowHandle, parentWindowRect);
          }
        };
      }
      else
      {
        CenterWindowToParent(parentWindowHandle, parentWindowRect);
      }

      Core.PostMessage += HostOnPostMessage;
      Closing += (s, e) =>
      {
        // RestoreBounds gives the normal-state bounds even while maximized, so a maximized window
        // reopens with a usable size.
        string json = JsonConvert.SerializeObject(new SavedWindowState
        {
          rect = RestoreBounds,
          maximized = WindowState == WindowState.Maximized
        });
        Microsoft.Win32.Registry.SetValue(BrowserStartupInfoRegKey, BrowserStartupInfoRegName, json);
      };

      Closed += (sender, e) =>
      {
        // Unsubscribes so that Core no longer forwards messages to a closed window.
        Core.PostMessage -= HostOnPostMessage;
      };
    }

    private void CenterWindowToParent(IntPtr parentWindowHandle, System.Drawing.Rectangle parentWindowRect)
    {
      // Uses the parent's DPI when a handle exists and the system DPI otherwise; the parent
      // rectangle is in physical pixels and this window's size in logical units.
      double dpiScale = ((parentWindowHandle != IntPtr.Zero) ? ProgressWindow.GetDpiForWindow(parentWindowHandle) : ProgressWindow.GetDpiForSystem()) / ProgressWindow.DPI_NORMAL;
      this.Left = parentWindowRect.Left / dpiScale + parentWindowRect.Width / dpiScale / 2 - this.Width / 2;
      this.Top = parentWindowRect.Top / dpiScale + parentWindowRect.Height / dpiScale / 2 - this.Height / 2;
    }

    private void HostOnPostMessage(PostMessage e)
    {
      SendMessage(e);
    }

    public async Task ShowWebview()
    {
      // Configuration must be loaded first, because InitializeWebAsync reads the profile from it.
      Core.LoadConfig(webHost.Version);

      System.Windows.Threading.DispatcherOperation<Task> t = Dispatcher.InvokeAsync(async () =>
      {
        await webView.InitializeWebAsync(webHost.Version);
      });
      base.Show();
      // The outer await waits for the dispatcher operation and the inner one for the
      // initialization Task it returned; Source is set only after WebView2 is ready.
      await await t;
      webView.Source = ViewModel.Instance.Uri;
    }

    private class SavedWindowState
    {
      public Rect rect;
      public bool maximized;
    }

    /// <summary>
    /// Envelope sent to the page as JSON: the request id it answers, the action name and a payload.
    /// </summary>
    public class PostMessage
    {
      public PostMessage(string id, Wv2SendAction actionName, object actionPayload)
      {
        this.id = id;
        this.action = actionName;
        this.payload = actionPayload;
      }

      public string id { get; private set; }

      [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
      public Wv2SendAction action { get; private set; }

      public object payload { get; private set; }
    }

    private void InitializeWindow(IntPtr parentWindowHandle)
    {
      // The designed size becomes the minimum size; the restore logic falls back to it when saved
      // bounds are off-screen.
      this.MinHeight = this.Height;
      this.MinWidth = this.Width;
      var interopHelper = new WindowInteropHelper(this);
      interopHelper.Owner = parentWindowHandle;
    }

    private void ResetWithException(Exception e)
    {
      lastException = e;
      // Reloading the start page makes it send ready again, and that is when lastException is
      // reported.
      webView.Source = ViewModel.Instance.Uri;
    }

    private bool CheckBaseUrl(Uri srcUri)
    {
      // A null source is accepted; otherwise the address must lie under BaseUri.
      return (srcUri == null || ViewModel.Instance.BaseUri.IsBaseOf(srcUri));
    }

    /// <summary>
    /// Checks the message source, parses the request, rejects unknown and exit, and reports any
    /// exception from the action back to the page under the request id.
    /// </summary>
    private void OnWebViewInteraction(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
      Uri src = new Uri(e.Source);
      if (!CheckBaseUrl(src))
      {
        ResetWithException(new Exception("Webview interaction aborted. Untrusted source: " + src.OriginalString));
        return;
      }

      WvReceiveAction request = Core.Deserialize<WvReceiveAction>(e.WebMessageAsJson);
      if (request == null)
      {
        Core.SendError("JSON parse error: " + e.WebMessageAsJson, "");
        return;
      }

      // Set only after a successful parse, so a malformed first message does not enable outgoing
      // messages.
      applicationLoaded = true;

      if (request.action is BB2RevitActions.unknown or BB2RevitActions.exit)
      {
        Core.SendError("Unrecognized BB2 action: " + e.WebMessageAsJson, request.id);
        return;
      }

      try
      {
        ExecuteWebviewAction(request);
      }
      catch (Exception ex)
      {
        Core.SendException(ex, request.id);
      }
    }

    /// <summary>
    /// Read-only actions call Core directly. Edits run inside a named host transaction whose
    /// callback returns true on success. A payload that is not a JSON object reaches Core as null.
    /// </summary>
    private void ExecuteWebviewAction(WvReceiveAction request)
    {
      switch (request.action)
      {
        case BB2RevitActions.ready:
          // The connected model is resent before any pending exception is delivered.
          Core.LoadConnectedModelPayload(request.id);
          if (lastException != null)
          {
            Core.SendException(lastException, request.id);
            lastException = null;
          }
          break;

        case BB2RevitActions.exit:
          webHost.Exit();
          break;

        case BB2RevitActions.connectedModel:
          webHost.StartTransaction(() =>
          {
            Core.SaveConnectedModel((request.payload as JObject)?.ToObject<BBR_ConnectedModelPayload>());
            Core.LoadConnectedModelPayload(request.id);
            return true;
          }, "connect-model", request.id);
          break;

        case BB2RevitActions.rooms:
          Core.SendRooms(request.id);
          break;

        case BB2RevitActions.createRooms:
          webHost.StartTransaction(() =>
          {
            if (Core.CreateRooms(request.id, (request.payload as JObject)?.ToObject<BBR_CreateRoomsPayload>()))
            {
              Core.SendRooms(request.id);
              return true;
            }
            return false;
          }, "create-rooms", request.id);
          break;

        case BB2RevitActions.connectRooms:
          webHost.StartTransaction(() =>
          {
            if (Core.ConnectRooms((request.payload as JObject)?.ToObject<BBR_ConnectRoomsPayload>()))
            {
              Core.SendMessage(request.id, Wv2SendAction.success, null);
              return true;
            }
            Core.SendError("Could not connect rooms", request.id);
            return false;
          }, "connect-room", request.id);
          break;

        case BB2RevitActions.roomParameterSelection:
          Core.SendRoomParameterSelection(request.id);
          break;

        case BB2RevitActions.roomParameterSync:
          webHost.StartTransaction(() =>
          {
            if (Core.SyncRoomParameters((request.payload as JObject)?.ToObject<BBR_RoomParameterSync>()))
            {
              Core.SendMessage(request.id, Wv2SendAction.success, null);
              return true;
            }
            return false;
          }, "room-parameters-sync", request.id);
          break;

        default:
          Core.SendError("Unknown action: " + request.action.ToString(), request.id);
          break;

        // Ignored without a reply.
        case BB2RevitActions.notready:
          break;
      }
    }

    public async Task SendMessage(PostMessage message)
    {
      if (applicationLoaded)
      {
        try
        {
          // Calls the page's dispatchWebViewEvent with the serialized message on the UI thread.
          await Dispatcher.InvokeAsync(() => webView.ExecuteScriptAsync("dispatchWebViewEvent(" + JsonConvert.SerializeObject(message) + ")"));
        }
        catch (Exception) { } // swallow 'PostMessage' failures
      }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
      public int x;
      public int y;
    }

    [DllImport("user32.dll")]
    private static extern int PhysicalToLogicalPointForPerMonitorDPI(IntPtr hWnd, ref POINT point);

    private void WebView_OnUnloaded(object sender, RoutedEventArgs e)
    {
    }
  }
}
