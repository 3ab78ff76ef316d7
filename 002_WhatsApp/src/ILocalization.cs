/*
 * Declares one callback that receives a language name when the language changes.
 */
namespace WhatsApp
{
    public interface ILocalization
    {
        void OnLanguageChanged(string languageName);
    }
}
