using Xamarin.Forms;

namespace ObviVik.Controls.Services
{
    /// <summary>Handed in by the app: the page that its navigation starts on.</summary>
    public interface IFirstViewService
    {
        Page FirstPage(bool isAppStarting);
    }
}
