namespace tougou_core.Common.Helpers
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The downloaded text for the key (App.XmlText). A key with no text gives the key itself,
        /// as menu addresses and server messages do, or null without fallbackToKey.
        /// </summary>
        public static string GetString(string key, bool fallbackToKey = true)
        {
            if (key != null && App.XmlText != null && App.XmlText.GetAll().TryGetValue(key, out var text))
            {
                return text;
            }
            return fallbackToKey ? key : null;
        }
    }

    public class AlertHelper
    {
        /// <summary>Set once the main page has appeared.</summary>
        public static bool isPageLoaded;
    }
}
