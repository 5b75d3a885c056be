/*
 * Checks how configuration and translations are loaded. Each config test writes a JSON file named
 * Core.CONFIG_FILE into the folder above the one that holds the Core assembly, and loads it for
 * version "2024". The file is deleted even when loading throws. The test then reads Core.Config
 * and the page address that ViewModel.Instance builds from it. The translation test looks up one
 * known key and one missing key; the missing key comes back as itself.
 */
using System.IO;
using SyroVel;
using SyroVel.Views;
using Xunit;

namespace EvdeZo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, not in parallel, so these config loads
    /// never overlap on Core's shared static state.
    /// </summary>
    [Collection("Core")]
    public class ConfigTests
    {
        static void LoadConfig(string json)
        {
            // The config file goes one folder above the test assembly's own folder, and the
            // finally block removes it whatever LoadConfig does.
            var path = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(Core).Assembly.Location)), Core.CONFIG_FILE);
            File.WriteAllText(path, json);
            try { Core.LoadConfig("2024"); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void PageAddressKeepsTheConfiguredQueryAndAddsTheEmbedding()
        {
            LoadConfig("{\"url\": \"https://brief.example/app/?team=7\", \"profile\": \"work\"}");

            Assert.Equal("work", Core.Config.profile);
            // The configured query team=7 is kept, and the embedding keys are appended after an &.
            // The version 2024 is the one passed to LoadConfig.
            Assert.Equal("https://brief.example/app/?team=7&embedding=REVIT&embedding_version=2024&plugin_version=1.0.0&plugin_hash=dev",
                ViewModel.Instance.Uri.ToString());
        }

        [Fact]
        public void MalformedUrlFallsBackToTheDefaultAddress()
        {
            LoadConfig("{\"url\": \"not a url\"}");

            // A value that is not a URL yields the default address, with the same embedding query
            // appended.
            Assert.Equal("https://app.evdezo.example/?embedding=REVIT&embedding_version=2024&plugin_version=1.0.0&plugin_hash=dev",
                ViewModel.Instance.Uri.ToString());
        }
    }

    public class TranslationsTests
    {
        [Fact]
        public void GetStringReadsTheResourcesAndFallsBackToTheKey()
        {
            Assert.Equal("Create EvdeZo rooms", Translations.GetString("plugin.revit.create-rooms.undo-name"));
            Assert.Equal("plugin.revit.no-such-key", Translations.GetString("plugin.revit.no-such-key"));
        }
    }
}
