/*
 * How text is cased: left as is, in lower case or in upper case.
 */
namespace ObviVik.Controls.MarkupExtensions
{
    public enum StringTransformations
    {
        None,
        ToLower,
        ToUpper
    }
}
