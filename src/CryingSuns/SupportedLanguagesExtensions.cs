/*
 * Maps each supported language to a language-region tag such as "fr-FR". Any value without a case
 * returns the literal "UNKNOWN" instead of failing, so callers must check for that string
 * themselves.
 */
namespace CryingSuns{
    public static class SupportedLanguagesExtensions{
        public static string GetIsoCode(this SupportedLanguages _supportedLanguage){
            switch(_supportedLanguage){
                case SupportedLanguages.EN:
                    return "en-US";

                case SupportedLanguages.FR:
                    return "fr-FR";

                case SupportedLanguages.DE:
                    return "de-DE";

                case SupportedLanguages.RU:
                    return "ru-RU";

                case SupportedLanguages.ZH:
                    return "zh-CN";

                case SupportedLanguages.ES:
                     return "es-ES";

                default:
                    return "UNKNOWN";
            }
        }
    }
}
