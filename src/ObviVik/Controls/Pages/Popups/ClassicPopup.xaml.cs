/*
 * Popup page whose layout is loaded from its XAML; its behavior comes from BasePopupPage.
 */
using ObviVik.Controls.Pages.Popups;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.Pages.Popups
{
	public partial class ClassicPopup : BasePopupPage
	{
		public ClassicPopup ()
		{
			InitializeComponent ();
		}
	}
}
