namespace WhatsApp.Helper
{
    /// <summary>
    /// The language the pages and dialogs load (a file stem under Languages/).
    /// </summary>
    public static class LanguageHelper
    {
        public static string CurrentLanguageName { get; set; } = "en";

        /// <summary>Whether the search bar starts with its all/deleted/existing filter box shown.</summary>
        public static bool IsShowCombox { get; set; } = true;
    }
}
