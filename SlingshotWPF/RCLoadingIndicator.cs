using System.Windows;
using System.Windows.Controls;

namespace SlingshotWPF
{
    /// <summary>
    /// A busy bar that shows while something is being connected.
    /// </summary>
    public class RCLoadingIndicator : ProgressBar
    {
        public RCLoadingIndicator()
        {
            // Hidden rather than Collapsed keeps the bar's layout space, so showing it does not
            // move its neighbours.
            Visibility = Visibility.Hidden;
        }

        public void StartAnimating()
        {
            IsIndeterminate = true;
            Visibility = Visibility.Visible;
        }

        public void StopAnimating()
        {
            // Leaving indeterminate mode stops the animation while the bar is hidden.
            IsIndeterminate = false;
            Visibility = Visibility.Hidden;
        }
    }
}
