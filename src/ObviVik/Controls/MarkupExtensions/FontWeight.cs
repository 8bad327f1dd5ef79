/*
 * Font weights from Thin to Black in rising order, with Regular as 3.
 */
namespace ObviVik.Controls.MarkupExtensions
{
    public enum FontWeight
    {
        Thin,
        ExtraLight,
        Light,
        Regular,
        Medium,
        SemiBold,
        Bold,
        ExtraBold,
        Black
    }
}
