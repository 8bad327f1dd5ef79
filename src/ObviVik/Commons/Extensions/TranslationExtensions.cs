/*
 * Returns the input string unchanged; percentage formatting passes its template through it.
 */
namespace ObviVik.Commons.Extensions
{
    public static class TranslationExtensions
    {
        public static string TranslateFromFrToCurrentLocale(this string input)
        {
            return input;
        }
    }
}
