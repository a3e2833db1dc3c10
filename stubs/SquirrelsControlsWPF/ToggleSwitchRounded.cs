// Stand-in for the maker's SquirrelsControlsWPF library (not the real library): an on/off switch.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SquirrelsControlsWPF
{
    public class ToggleSwitchRounded : ToggleButton
    {
        public event RoutedEventHandler ToggleSwitchClick;

        protected override void OnClick()
        {
            base.OnClick();
            ToggleSwitchClick?.Invoke(this, new RoutedEventArgs());
        }
    }
}
