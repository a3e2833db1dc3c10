using System.Windows;

namespace SlingshotWPF
{
    /// <summary>
    /// A see-through highlight over a display, shown while the user points at that display in the share-desktop menu.
    /// </summary>
    public partial class RCDisplayOverlayWindow : Window
    {
        public RCDisplayOverlayWindow(Rect frame)
        {
            InitializeComponent();
            Frame = frame;
        }

        /// <summary>
        /// Moves the highlight over this rectangle of the desktop and shows it.
        /// </summary>
        public Rect Frame
        {
            // Reads the window's current bounds, so the value reflects any later move or resize,
            // not only what was last set.
            get { return new Rect(Left, Top, Width, Height); }
            set
            {
                Left = value.X;
                Top = value.Y;
                Width = value.Width;
                Height = value.Height;
                // Setting a frame always makes the window fully opaque. Callers hide it by setting
                // Opacity back to 0, not by closing it.
                Opacity = 1;
            }
        }
    }
}
