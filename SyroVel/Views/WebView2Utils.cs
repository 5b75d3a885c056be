/*
 * Starts the WebView2 runtime for a web view, using one user data folder per host version and the
 * profile named in Core's configuration, which must already be loaded. A failure is shown through
 * the host and rethrown.
 */
using System;
using System.IO;
using SyroVel;

namespace SyroVel.Views
{
  using Microsoft.Web.WebView2.Core;
  using Microsoft.Web.WebView2.Wpf;
  using System.Threading.Tasks;

  public static class WebView2Utils
  {
    private const string UserDataFolder = "EvdeRa";

    public static async Task InitializeWebAsync(this WebView2 webView, string revitVersion)
    {
      try
      {
        string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), UserDataFolder + revitVersion);
        CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
        CoreWebView2ControllerOptions controllerOptions = env.CreateCoreWebView2ControllerOptions();
        controllerOptions.ProfileName = Core.Config.profile;
        await webView.EnsureCoreWebView2Async(env, controllerOptions);
      }
      catch (Exception e)
      {
        Core.webhost.ShowStartupException(e);
        throw;
      }
    }
  }
}
