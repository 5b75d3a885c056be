/*
 * Looks up localized strings from the embedded resource set for the current culture, which starts
 * as en-US, and returns the key itself when no entry exists. Setting CurrentLanguage replaces that
 * culture.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SyroVel
{
    public class Translations
    {
        static CultureInfo language = new CultureInfo("en-US");
        static ResourceManager resourceManager = new ResourceManager("SyroVel.evdezo", typeof(Translations).Assembly);
        public static string GetString(string key)
        {
            return resourceManager.GetString(key, language) ?? key;
        }

        public static string CurrentLanguage
        {
            get { return language.TwoLetterISOLanguageName; }
            set { language = new CultureInfo(value); }
        }
    }
}
