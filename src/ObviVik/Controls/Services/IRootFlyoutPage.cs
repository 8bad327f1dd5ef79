using System;

namespace ObviVik.Controls.Services
{
    /// <summary>Implemented by an app's flyout page, which is told the view model type of its detail.</summary>
    public interface IRootFlyoutPage
    {
        Type DetailViewModelType { get; set; }
    }
}
