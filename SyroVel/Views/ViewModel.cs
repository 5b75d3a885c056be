/*
 * Builds the single ViewModel that holds the page address to load and the base address against
 * which navigation and page messages are checked.
 */
using System;
using System.Reflection;

namespace SyroVel.Views
{
  public class ViewModel
  {
    const string DEFAULT_URL = "https://app.evdezo.example/";

    public static ViewModel Instance { get; private set; }

    /// <summary>
    /// A null or malformed URL falls back to the default address.
    /// </summary>
    public static void Create(string url, string revitVersion)
    {
      try
      {
        Create(new Uri(url ?? DEFAULT_URL), revitVersion);
      }
      catch
      {
        Create(new Uri(DEFAULT_URL), revitVersion);
      }
    }

    public static void Create(Uri uri, string revitVersion)
    {
      UriBuilder builder = new UriBuilder(uri);

      string pluginVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
      // Splits at the last dot: "1.4.2.abc" gives version 1.4.2 and hash abc; with no dot, both
      // values are the whole string.
      int lastIndex = pluginVersion.LastIndexOf('.');
      string pluginHash = pluginVersion.Substring(lastIndex + 1);
      if (lastIndex != -1)
      {
        pluginVersion = pluginVersion.Substring(0, lastIndex);
      }

      string queryToAdd = "embedding=REVIT" +
        $"&embedding_version={revitVersion}" +
        $"&plugin_version={pluginVersion}" +
        $"&plugin_hash={pluginHash}";
      // Query starts with '?', which is stripped; existing parameters are kept ahead of the added
      // ones.
      if (builder.Query?.Length > 0)
      {
        queryToAdd = builder.Query.Substring(1) + "&" + queryToAdd;
      }
      builder.Query = queryToAdd;

      // BaseUri keeps the address without the added parameters, so IsBaseOf checks compare against
      // it.
      Instance = new ViewModel
      {
        Uri = builder.Uri,
        BaseUri = uri
      };
    }

    public Uri Uri { get; private set; }

    public Uri BaseUri { get; private set; }
  }
}
