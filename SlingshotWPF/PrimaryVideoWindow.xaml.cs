/*
 * Collects up to six video streams reported through IVideoListener and arranges them in a grid
 * with RCLayoutManager. Each stream is held either in Videos, shown here, or in ExternalWindows
 * after a double-click pops it out. A repeated report for a known stream becomes a frame-size
 * update, and a close removes the stream from whichever collection holds it. The window shows
 * itself with its first video and hides when the last one leaves. Closing only hides it until
 * TearDown sets IsTornDown; after that, closes go through and popped-out videos are not taken
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;
using SlingshotWPF.Code.Layout;

namespace SlingshotWPF
{
    /// <summary>
    /// Shows the session's videos (the camera preview, shared screens, other users' cameras); a double-click pops one out
    /// into an ExternalVideoWindow, and closing that window brings it back here.
    /// </summary>
    public partial class PrimaryVideoWindow : Window, IVideoListener
    {
        /// <summary>
        /// Streams beyond this cap are dropped, not queued, both on arrival and when an external
        /// window hands one back.
        /// </summary>
        private const int MaxVideos = 6;

        /// <summary>
        /// Its layouts are built once in the constructor and sized to the same cap.
        /// </summary>
        private readonly RCLayoutManager LayoutManager = new RCLayoutManager(MaxVideos);
        private readonly List<VideoWrapper> Videos = new List<VideoWrapper>(MaxVideos);
        /// <summary>
        /// Keyed by stream id; an entry lasts from the double-click until the video is handed back
        /// or its stream closes.
        /// </summary>
        private readonly Dictionary<int, ExternalVideoWindow> ExternalWindows = new Dictionary<int, ExternalVideoWindow>();
        /// <summary>
        /// Compared by reference with each new best layout, so ApplyLayoutToElements learns whether
        /// the arrangement changed.
        /// </summary>
        private RCLayout CurrentLayout;
        /// <summary>
        /// Set by TearDown; it lets Closing actually close and stops AbsorbExternalVideo from
        /// re-adding videos.
        /// </summary>
        private bool IsTornDown;

        public SessionWindow ParentSessionWindow { get; set; }

        public PrimaryVideoWindow()
        {
            InitializeComponent();
            LayoutManager.BuildWindowsLayouts();
        }

        public void DidReceiveVideoWindow(Session session, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation)
        {
            // Treating a repeat report as an update means a stream never gets two wrappers,
            // whether it is shown here or popped out.
            if (FindVideo(streamID) != null || ExternalWindows.ContainsKey(streamID))
            {
                DidUpdateVideoWindow(session, hWnd, streamID, width, height, devicePK, orientation);
                return;
            }
            // A seventh stream is ignored without notice.
            if (Videos.Count < MaxVideos)
            {
                AddVideo(new VideoWrapper(width, height, streamID, devicePK, VideoWrapper.WrapperState.Primary) { DisplayTitle = TitleForStream(streamID, devicePK) });
            }
        }

        public void DidUpdateVideoWindow(Session session, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation)
        {
            ExternalVideoWindow external;
            // For a popped-out stream, its external window's wrappers get the new size; otherwise
            // the matching wrappers here do. LayoutVideos only rearranges this window's wrappers.
            IEnumerable<VideoWrapper> videos = ExternalWindows.TryGetValue(streamID, out external) ? external.Videos : Videos.Where(video => video.StreamId == streamID);
            foreach (VideoWrapper video in videos)
            {
                video.VideoFrameSize = new RCRect(0, 0, width, height);
            }
            LayoutVideos();
        }

        public void DidCloseVideoWindow(Session session, int streamID)
        {
            VideoWrapper video = FindVideo(streamID);
            if (video != null)
            {
                RemoveVideo(video);
            }
            ExternalVideoWindow external;
            if (ExternalWindows.TryGetValue(streamID, out external))
            {
                ExternalWindows.Remove(streamID);
                // The external window's video list is emptied before Close, so the window closes
                // with no video in it.
                external.Videos.Clear();
                external.Close();
            }
        }

        public void TearDown()
        {
            IsTornDown = true;
            // Iterates over a copy, because AbsorbExternalVideo removes entries from
            // ExternalWindows, and changing the live dictionary during enumeration would throw.
            foreach (ExternalVideoWindow external in ExternalWindows.Values.ToList())
            {
                external.Videos.Clear();
                external.Close();
            }
            ExternalWindows.Clear();
            Videos.Clear();
            VideoContainerGrid.Children.Clear();
        }

        public void SharingDeviceNameChanged(string sharingDeviceName)
        {
            VideoWrapper video = FindVideo((int)StreamID.Mirrored);
            if (video != null)
            {
                video.DisplayTitle = sharingDeviceName;
            }
        }

        public void AbsorbExternalVideo(VideoWrapper video)
        {
            // The entry is dropped even when there is no room here, so a handed-back video may end
            // up shown nowhere.
            ExternalWindows.Remove(video.StreamId);
            if (!IsTornDown && Videos.Count < MaxVideos)
            {
                // The handed-back wrapper is not reused; a new Primary wrapper copies its size,
                // stream, device and title.
                AddVideo(new VideoWrapper(video.VideoFrameSize.Width, video.VideoFrameSize.Height, video.StreamId, video.DevicePK, VideoWrapper.WrapperState.Primary) { DisplayTitle = video.DisplayTitle });
            }
        }

        private VideoWrapper FindVideo(int streamID)
        {
            return Videos.FirstOrDefault(video => video.StreamId == streamID);
        }

        private void AddVideo(VideoWrapper video)
        {
            video.MouseLeftButtonDown += Video_MouseLeftButtonDown;
            Videos.Add(video);
            VideoContainerGrid.Children.Add(video);
            // The first video shows the window, owned by ParentSessionWindow unless an owner is
            // already set.
            if (!IsVisible)
            {
                Owner = Owner ?? ParentSessionWindow;
                Show();
            }
            LayoutVideos();
        }

        private void RemoveVideo(VideoWrapper video)
        {
            Videos.Remove(video);
            VideoContainerGrid.Children.Remove(video);
            LayoutVideos();
            // The window hides at zero videos and shows again through AddVideo.
            if (Videos.Count == 0)
            {
                Hide();
            }
        }

        private void Video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SlingshotLog.WriteLine("Video_MouseLeftButtonDown", SlingshotLog.Level.Information);

            // Single clicks are ignored; only a double-click pops a video out.
            if (e.ClickCount != 2)
            {
                return;
            }
            VideoWrapper video = (VideoWrapper)sender;
            ExternalVideoWindow external = new ExternalVideoWindow { ParentPrimaryVideoWindow = this };
            // Registered before RemoveVideo, so the stream still counts as known for later size
            // updates and closes.
            ExternalWindows[video.StreamId] = external;
            external.AddToExternalVideoWindow(video);
            RemoveVideo(video);
        }

        private static string TitleForStream(int streamID, string devicePK)
        {
            // The preview gets a fixed title, the mirrored stream gets the sharing user's device
            // name, and any other stream gets its device owner's display name. Each falls back to
            // null when no user is found.
            if (streamID == (int)StreamID.Preview)
            {
                return "Video Preview";
            }
            if (streamID == (int)StreamID.Mirrored)
            {
                RCUser sharingUser = SessionController.GetSharingUser();
                return sharingUser == null ? null : sharingUser.sharingDeviceName;
            }
            RCUser user = devicePK == null ? null : SessionController.UserForDevicePK(devicePK);
            return user == null ? null : user.DisplayName;
        }

        private void LayoutVideos()
        {
            if (Videos.Count == 0)
            {
                // Resetting to null makes the next arrangement count as a layout change.
                CurrentLayout = null;
                return;
            }
            List<RCRect> videoFrameSizes = Videos.Select(video => video.VideoFrameSize).ToList();
            // ActualWidth and ActualHeight are zero before the first layout pass; the SizeChanged
            // handler lays the videos out again once real sizes exist.
            RCRect containerRect = new RCRect(0, 0, VideoContainerGrid.ActualWidth, VideoContainerGrid.ActualHeight);
            List<RCRect> arrangedRects;
            RCLayout bestLayout;
            LayoutManager.ArrangedRects(videoFrameSizes, containerRect, out arrangedRects, out bestLayout);
            bestLayout.ApplyLayoutToElements(Videos, arrangedRects, CurrentLayout != bestLayout);
            CurrentLayout = bestLayout;
        }

        private void PrimaryVideoWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutVideos();
        }

        // While the session runs, closing only hides the window.
        private void PrimaryVideoWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!IsTornDown)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
