
/*
 * Languages: UNKNOWN is 0 and the default, followed by six two-letter codes.
 */
namespace CryingSuns
{
    public enum SupportedLanguages
    {
        UNKNOWN,
        EN,
        FR,
        DE,
        RU,
        ZH,
        ES
    }
}
