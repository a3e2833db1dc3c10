/*
 * Shows one video, taken from the primary video window, in its own window and lays it out with an
 * RCLayoutManager built for a single video. AddToExternalVideoWindow makes a new External-state
 * VideoWrapper from the one passed in, sizes the window to it, lays it out and shows the window.
 * When the window closes, each held wrapper is taken out of the grid and handed back through
 * ParentPrimaryVideoWindow.AbsorbExternalVideo, so that field must be set before a window holding
 * videos closes. For preview or mirrored streams, each move or resize restarts a three-second
 * timer, and its tick saves the window's placement to SlingshotSettings once the user stops moving
 * it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Layout;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for ExternalVideoWindow.xaml
    /// </summary>
    public partial class ExternalVideoWindow : Window
    {
        /// <summary>
        /// Sets both the initial capacity of the video list and the count the layout manager builds
        /// its window layouts for.
        /// </summary>
        private const int MaxVideos = 1;

        private RCLayoutManager LayoutManager;
        private RCLayout CurrentLayout;

        public PrimaryVideoWindow ParentPrimaryVideoWindow;

        public List<VideoWrapper> Videos;
        private bool IsVideoPreview;
        private bool IsSharedVideo;

        /// <summary>
        /// Created only in AddToExternalVideoWindow for preview or mirrored streams, and touched
        /// only when IsVideoPreview or IsSharedVideo is set.
        /// </summary>
        private DispatcherTimer LocationAndSizeTrackingTimer;
        private double InitialWidth, InitialHeight;

        public ExternalVideoWindow()
        {
            InitializeComponent();

            this.Videos = new List<VideoWrapper>(MaxVideos);
            this.LayoutManager = new RCLayoutManager(MaxVideos);
            this.LayoutManager.BuildWindowsLayouts();
        }

        private void ExternalVideoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ExternalVideoWindow_Loaded", SlingshotLog.Level.Information);

            // The window's size minus the grid's rendered size is the space taken by borders and
            // chrome, and adding it lets the grid reach the requested size; for example, Width 640
            // with a grid of 624 gives a difference of 16, so Width becomes 656.
            var diffWidth = this.Width - ExternalVideoGrid.ActualWidth;
            this.Width += diffWidth;

            var diffHeight = this.Height - ExternalVideoGrid.ActualHeight;
            this.Height += diffHeight;

            LayoutVideoWindow();

            // Add the window to the list of open windows
            SlingshotAppWindow.AddToOpenWindows(this);
        }

        private void ExternalVideoWindow_Activated(object sender, EventArgs e)
        {
        }

        private void ExternalVideoWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutVideoWindow();

            if (IsVideoPreview || IsSharedVideo)
            {                
                // Stopping and then starting restarts the full interval, so a burst of resize
                // events saves settings only once, three seconds after the last one.
                LocationAndSizeTrackingTimer.Stop();
                LocationAndSizeTrackingTimer.Start();
            }
        }

        private void ExternalVideoWindow_LocationChanged(object sender, EventArgs e)
        {
            if (IsVideoPreview || IsSharedVideo)
            {
                LocationAndSizeTrackingTimer.Stop();
                LocationAndSizeTrackingTimer.Start();
            }
        }

        void LocationAndSizeTrackingTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes each burst of moves or resizes produce a single save.
            LocationAndSizeTrackingTimer.Stop();

            if (IsVideoPreview || IsSharedVideo)
            {
                if (IsVideoPreview)
                {
                    SlingshotSettings.VideoPreviewWindowTop = this.Top;
                    SlingshotSettings.VideoPreviewWindowLeft = this.Left;
                    SlingshotSettings.VideoPreviewWindowHeight = this.Height;
                    SlingshotSettings.VideoPreviewWindowWidth = this.Width;
                }
                else
                {
                    // For the shared video only the position is saved, not the size.
                    SlingshotSettings.SharedVideoWindowTop = this.Top;
                    SlingshotSettings.SharedVideoWindowLeft = this.Left;
                }
                SlingshotSettings.Save();
            }
        }

        private void ExternalVideoWindow_Closing(object sender, CancelEventArgs e)
        {
            SlingshotLog.WriteLine("ExternalVideoWindow_Closing", SlingshotLog.Level.Information);

            // Clean up        
            SlingshotAppWindow.RemoveFromOpenWindows(this);

            if (Videos != null && Videos.Count > 0)
            {
                // Each wrapper goes back to the primary window, and the list is cleared afterwards
                // so that no wrapper is referenced by both windows.
                foreach (var vid in Videos)
                {
                    // Remove it from the video container - vw will take care of itself once the window is closed
                    this.VideoContainerGrid.Children.Remove(vid);

                    // Give it back to the main window
                    ParentPrimaryVideoWindow.AbsorbExternalVideo(vid);
                }
                Videos.Clear();
            }
        }

        private void ExternalVideoWindow_Closed(object sender, EventArgs e)
        {
            SlingshotLog.WriteLine("ExternalVideoWindow_Closed", SlingshotLog.Level.Information);
        }

        public VideoWrapper AddToExternalVideoWindow(VideoWrapper videoWrapper)
        {
            // Frame size, stream id and device key are copied into a fresh wrapper in External
            // state; the wrapper passed in is not added to this window.
            VideoWrapper vw = new VideoWrapper(videoWrapper.VideoFrameSize.Width, videoWrapper.VideoFrameSize.Height, videoWrapper.StreamId, videoWrapper.DevicePK, VideoWrapper.WrapperState.External);

            vw.ParentWindow = this;
            // The title is set only once, from the first video that has a display title.
            if (String.IsNullOrEmpty(this.Title) && !String.IsNullOrEmpty(videoWrapper.DisplayTitle))
            {
                this.Title = videoWrapper.DisplayTitle;
            }

            // The window starts at the source wrapper's rendered size, and the Loaded handler then
            // enlarges it by the size of the chrome.
            this.Width = videoWrapper.ActualWidth;
            this.Height = videoWrapper.ActualHeight;

            Videos.Add(vw);
            this.VideoContainerGrid.Children.Add(vw);

            this.LayoutVideoWindow();

            // Preview streams set the preview flag and mirrored streams set the shared flag; both
            // start position tracking.
            if (vw.StreamId == (int)StreamID.Preview || vw.StreamId == (int)StreamID.Mirrored)
            {
                if (vw.StreamId == (int)StreamID.Preview)
                {
                    IsVideoPreview = true;
                    SlingshotSettings.IsVideoPreviewExternal = true;
                }
                else
                {
                    IsSharedVideo = true;
                    SlingshotSettings.IsSharedVideoExternal = true;
                }

                this.LocationChanged += new EventHandler(ExternalVideoWindow_LocationChanged);

                LocationAndSizeTrackingTimer = new DispatcherTimer();
                // The save runs three seconds after the last move or resize.
                LocationAndSizeTrackingTimer.Interval = new TimeSpan(0, 0, 3);
                LocationAndSizeTrackingTimer.Tick += this.LocationAndSizeTrackingTimer_Tick;
            }

            if (!this.IsVisible)
            {
                // It is possible for this next call to throw an InvalidOperationException,asserting
                // that the window has been simultaneously closed.  If that occurs, bail
                // on showing the window.
                try
                {
                    this.Show();
                }
                catch (Exception e)
                {
                    SlingshotLog.WriteLine("Unable to show the external video window. Exception: " + e.Message, SlingshotLog.Level.Critical);
                    // The caller gets null, but the new wrapper stays in Videos and in the grid.
                    return null;
                }
            }

            return vw;
        }

        private void LayoutVideoWindow()
        {
            /* 
             * This routine determines the best layout for the current set of videos.  It
             * is called whenever initial videos are added, when a new video is added and
             * when the main window is resized.
             */
            if (Videos == null || Videos.Count < 1)
            {
                return;
            }

            List<RCRect> videoFrameSizes = Videos.Select(item => item.VideoFrameSize).ToList();

            // The container is the grid's rendered size, which can be zero before the first layout
            // pass.
            RCRect containerRect = new RCRect(0, 0, this.ExternalVideoGrid.ActualWidth, this.ExternalVideoGrid.ActualHeight);

            List<RCRect> arrangedRects;
            RCLayout bestLayout;
            this.LayoutManager.ArrangedRects(videoFrameSizes, containerRect, out arrangedRects, out bestLayout);

            // apply to window if there is a change
            if (CurrentLayout != bestLayout)
            {
                bestLayout.ApplyLayoutToElements(this.Videos, arrangedRects, true);
                CurrentLayout = bestLayout;
            }
            else
            {
                bestLayout.ApplyLayoutToElements(this.Videos, arrangedRects, false);
            }
        }
    }
}
