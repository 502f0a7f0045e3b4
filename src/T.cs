/*
 * The translation entry point: _ translates a text for the current locale (the text itself when
 * no translation exists) and formats it only when arguments are given, so "{0} left" can be
 * formatted later by its caller. _TAG marks a literal for text extraction and returns it as is.
 */
public static class T
{
    public static string _(string text, params object[] args)
    {
        string translated = TranslationMng.Instance.Translate(text);
        return args != null && args.Length > 0 ? string.Format(translated, args) : translated;
    }

    public static string _TAG(string text)
    {
        return text;
    }
}
