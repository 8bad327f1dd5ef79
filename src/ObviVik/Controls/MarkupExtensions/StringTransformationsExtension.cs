/*
 * Applies a StringTransformations value to a string, after first turning literal \n sequences into
 * real line breaks.
 */
using System;

namespace ObviVik.Controls.MarkupExtensions
{
    public static class StringTransformationsExtension
    {
        public static string Apply(this StringTransformations transformation, string input)
        {
            // The verbatim pattern matches a backslash followed by the letter n, as typed in
            // markup, so "a\nb" written in XAML becomes two lines before any change of case.
            input = input.Replace(@"\n", Environment.NewLine);

            switch (transformation)
            {
                case StringTransformations.None:
                    return input;
                // ToLower and ToUpper follow the casing rules of the current culture.
                case StringTransformations.ToLower:
                    return input.ToLower();
                case StringTransformations.ToUpper:
                    return input.ToUpper();
                default:
                    return input;
            }
        }
    }
}
