/*
 * A toggle button that, when clicked, opens its ContextMenu just below itself, with its checked
 * state bound to whether that menu is open, so it shows pressed while the menu is shown. Without a
 * menu, clicks toggle normally.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// Represents a button that when clicked has a dropdown menu.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register("DropDown", typeof(ContextMenu), 
            typeof(DropDownButton), new UIPropertyMetadata(null));

        public DropDownButton()
        {
            // The path resolves through the DropDown property, so IsChecked tracks whichever menu
            // is assigned later.
            Binding binding = new Binding("DropDown.IsOpen");
            binding.Source = this;
            this.SetBinding(ToggleButton.IsCheckedProperty, binding);
        }

        public ContextMenu DropDown
        {
            get
            {
                return (ContextMenu)GetValue(DropDownProperty);
            }
            set
            {
                SetValue(DropDownProperty, value);
            }
        }

        protected override void OnClick()
        {
            if (DropDown != null)
            {
                DropDown.PlacementTarget = this;
                DropDown.Placement = PlacementMode.Bottom;
                DropDown.IsOpen = true;
                // Skipping base.OnClick stops the normal toggle, leaving IsChecked to follow
                // IsOpen through the binding.
                return;
            }
            base.OnClick();
        }
    }
}
