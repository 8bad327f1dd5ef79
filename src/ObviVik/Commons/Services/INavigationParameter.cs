/*
 * A marker with no members, for values handed to a page when navigating.
 */
namespace ObviVik.Commons.Services
{
    public interface INavigationParameter
    {
    }
}
