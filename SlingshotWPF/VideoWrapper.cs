/*
 * Draws one stream in a bordered tile. A DispatcherTimer runs while the tile is loaded and, about
 * every 33 ms, polls SessionController for the stream's back buffer and copies it into a
 * WriteableBitmap shown by an Image, with a title laid over the bottom. VideoFrameSize gives the
 * buffer's pixel size; PrimaryVideoWindow updates it, and the bitmap is rebuilt on the next tick
 * after it changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SlingshotWPF.Code.Controller;
using SlingshotWPF.Code.Layout;

namespace SlingshotWPF
{
    /// <summary>
    /// One video stream, drawn from the frames that the engine leaves in the stream's back buffer (BGRA, VideoFrameSize).
    /// </summary>
    public class VideoWrapper : Border
    {
        public enum WrapperState
        {
            Primary,
            External
        }

        /// <summary>
        /// Uniform keeps the frame's aspect ratio inside whatever size the layout gives the tile.
        /// </summary>
        private readonly Image FrameImage = new Image { Stretch = Stretch.Uniform };
        private readonly TextBlock TitleText = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(6), VerticalAlignment = VerticalAlignment.Bottom };
        /// <summary>
        /// 33 ms gives roughly 30 ticks per second; the timer runs only between Loaded and
        /// Unloaded, so a tile outside the visual tree does not poll.
        /// </summary>
        private readonly DispatcherTimer FrameTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        private WriteableBitmap FrameBitmap;

        public int StreamId { get; private set; }
        public string DevicePK { get; private set; }
        public WrapperState State { get; private set; }
        public RCRect VideoFrameSize { get; set; }
        public ExternalVideoWindow ParentWindow { get; set; }

        public string DisplayTitle
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public VideoWrapper(double width, double height, int streamId, string devicePK, WrapperState state)
        {
            StreamId = streamId;
            DevicePK = devicePK;
            State = state;
            VideoFrameSize = new RCRect(0, 0, width, height);
            // The element starts at the frame's own size until a layout resizes it.
            Width = width;
            Height = height;
            Background = Brushes.Black;

            Grid content = new Grid();
            content.Children.Add(FrameImage);
            content.Children.Add(TitleText);
            Child = content;

            FrameTimer.Tick += FrameTimer_Tick;
            Loaded += (sender, e) => FrameTimer.Start();
            Unloaded += (sender, e) => FrameTimer.Stop();
        }

        private void FrameTimer_Tick(object sender, EventArgs e)
        {
            // a wrapper that has not drawn yet draws the frame in the back buffer, whose dirty flag another wrapper may have taken
            if (!SessionController.GetBackBufferDirty(StreamId) && FrameBitmap != null)
            {
                return;
            }
            IntPtr buffer = SessionController.GetBackBuffer(StreamId);
            int width = (int)VideoFrameSize.Width;
            int height = (int)VideoFrameSize.Height;
            // With no buffer or a zero size, nothing is drawn and the last frame stays.
            if (buffer == IntPtr.Zero || width <= 0 || height <= 0)
            {
                return;
            }
            // The bitmap is recreated only when the frame size changes, and the Image is repointed
            // to the new one.
            if (FrameBitmap == null || FrameBitmap.PixelWidth != width || FrameBitmap.PixelHeight != height)
            {
                FrameBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
                FrameImage.Source = FrameBitmap;
            }
            // Expects width×height×4 bytes with a stride of width×4; a 640×480 frame copies
            // 1,228,800 bytes at a stride of 2560.
            FrameBitmap.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * height * 4, width * 4);
        }
    }
}
