/*
 * A WPF user control that puts a plain text box and a password box behind one shared placeholder,
 * lock icon and alert icon. Its public properties choose which inner box is visible and enabled,
 * apply a named style resource, move the icons and switch an error state. Each setter changes the
 * child elements as soon as it runs. The constructor sets the Normal type and Single style after
 * the XAML is loaded, then routes both boxes' edits to one handler that updates the placeholder
 * and clears the error. A mouse press anywhere on the control focuses whichever box is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SlingshotCLI;

namespace SlingshotWPF {
    /// <summary>
    /// Interaction logic for RCTextField.xaml
    /// </summary>
    
    public partial class RCTextField : UserControl {
        public enum RCTextFieldStyle {
            Single,
            Top,
            Middle,
            Bottom
        }

        public enum RCTextFieldType {
            Normal,
            Password
        }

        /// <summary>
        /// Setting this only changes the hint text; whether the hint shows is decided by
        /// TextChangedHandler.
        /// </summary>
        public string Placeholder {
            get { return PlaceholderBox.Text; }
            set { PlaceholderBox.Text = value; }
        }

        /// <summary>
        /// Text and Password read separate inner boxes; switching TextFieldType hides one box but
        /// leaves its value in place.
        /// </summary>
        public string Text {
            get { return TextBox.Text; }
            set { TextBox.Text = value; }
        }

        public string Password {
            get { return PasswordBox.Password; }
            set { PasswordBox.Password = value; }
        }

        private RCTextFieldStyle _TextFieldStyle;
        public RCTextFieldStyle TextFieldStyle {
            get { return _TextFieldStyle; }
            set {
                _TextFieldStyle = value;
                // Each value maps to one style resource key; FindResource throws if that key
                // cannot be found.
                switch( _TextFieldStyle ) {
                    case RCTextFieldStyle.Single:
                        ControlStyle.Style = (Style)FindResource("MainTextBoxSingle");
                        break;
                    case RCTextFieldStyle.Top:
                        ControlStyle.Style = (Style)FindResource("MainTextBoxTop");
                        break;
                    case RCTextFieldStyle.Middle:
                        ControlStyle.Style = (Style)FindResource("MainTextBoxMiddle");
                        break;
                    case RCTextFieldStyle.Bottom:
                        ControlStyle.Style = (Style)FindResource("MainTextBoxBottom");
                        break;
                }
            }
        }

        private RCTextFieldType _FieldType;
        public RCTextFieldType TextFieldType {
            get { return _FieldType; }
            set {
                _FieldType = value;
                switch( _FieldType ) {
                    case RCTextFieldType.Normal:
                        TextBox.Visibility = Visibility.Visible;
                        TextBox.IsEnabled = true;
                        PasswordBox.Visibility = Visibility.Hidden;
                        PasswordBox.IsEnabled = false;
                        // In Normal mode the lock icon follows ShowLockIcon, while Password mode
                        // below shows it whatever ShowLockIcon holds.
                        if( ! _ShowLockIcon ) {
                            PasswordLockIcon.Visibility = Visibility.Hidden;
                        } else {
                            PasswordLockIcon.Visibility = Visibility.Visible;
                        }
                        break;
                    case RCTextFieldType.Password:
                        TextBox.Visibility = Visibility.Hidden;
                        TextBox.IsEnabled = false;
                        PasswordBox.Visibility = Visibility.Visible;
                        PasswordBox.IsEnabled = true;
                        PasswordLockIcon.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        private double _IconOffset = 8;
        public double IconOffset {
            get { return _IconOffset; }
            set {
                _IconOffset = value;
                // Only the right margin changes, set to the offset plus 8, so an offset of 8 gives
                // 16; the other three sides keep their current values.
                PasswordLockIcon.Margin = new Thickness(PasswordLockIcon.Margin.Left, PasswordLockIcon.Margin.Top, _IconOffset + 8, PasswordLockIcon.Margin.Bottom);
                AlertIcon.Margin = new Thickness(AlertIcon.Margin.Left, AlertIcon.Margin.Top, _IconOffset + 8, AlertIcon.Margin.Bottom);
            }
        }

        private bool _HasError;
        public bool HasError {
            get { return _HasError; }
            set {
                _HasError = value;
                if(_HasError) {
                    // While in error, the alert icon takes the lock icon's place.
                    if ( PasswordLockIcon.IsVisible ) {
                        PasswordLockIcon.Visibility = Visibility.Hidden;
                    }
                    AlertIcon.Visibility = Visibility.Visible;
                } else {
                    // When the error clears, the lock icon returns only for a Password field or
                    // when ShowLockIcon is set.
                    if ( !PasswordLockIcon.IsVisible ) {
                        if ( _FieldType == RCTextFieldType.Password || _ShowLockIcon ) {
                            PasswordLockIcon.Visibility = Visibility.Visible;
                        }
                    }
                    AlertIcon.Visibility = Visibility.Hidden;
                }
            }
        }

        private bool _ShowLockIcon;
        public bool ShowLockIcon {
            get { return _ShowLockIcon; }
            set {
                // The icon changes at once, whatever the field type or error state.
                _ShowLockIcon = value;
                if(_ShowLockIcon) {
                    PasswordLockIcon.Visibility = Visibility.Visible;
                } else {
                    PasswordLockIcon.Visibility = Visibility.Hidden;
                }
            }
        }

        public RCTextField() {
            InitializeComponent();
            // These setters touch named child elements, so they must run after InitializeComponent
            // has created them.
            TextFieldType = RCTextFieldType.Normal;
            TextFieldStyle = RCTextFieldStyle.Single;

            TextBox.TextChanged += new TextChangedEventHandler(TextChangedHandler);
            // Both boxes share one handler, which tells them apart by the sender.
            PasswordBox.PasswordChanged += new RoutedEventHandler(TextChangedHandler);

            // Clicks on the placeholder, icons or border still reach this handler, which then
            // focuses the active input box.
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler( MouseClickedHandler );
        }

        public void MouseClickedHandler( object sender, EventArgs e ) {
            if( TextFieldType == RCTextFieldType.Normal ) {
                TextBox.Focus();
            } else {
                PasswordBox.Focus();
            }
        }

        public void TextChangedHandler( object sender, EventArgs e ) {
            // The placeholder shows only while the box that raised the event is empty, for example
            // after the last character is deleted.
            if( sender == TextBox ) {
                if( TextBox.Text.Length == 0 ) {
                    PlaceholderBox.Visibility = Visibility.Visible;
                } else {
                    PlaceholderBox.Visibility = Visibility.Hidden;
                }
            } else {
                if( PasswordBox.Password.Length == 0 ) {
                    PlaceholderBox.Visibility = Visibility.Visible;
                } else {
                    PlaceholderBox.Visibility = Visibility.Hidden;
                }
            }
            // Any edit clears the error state, so the alert icon goes away as soon as the user
            // types.
            HasError = false;
        }
    }
}
