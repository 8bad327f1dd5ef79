namespace ObviVik.Controls.ViewModels
{
    /// <summary>Handed in by the app: the view model of its flyout menu.</summary>
    public interface IBurgerMenuViewModel
    {
        bool IsMenuOpened { get; set; }
    }
}
