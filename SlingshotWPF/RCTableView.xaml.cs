/*
 * Drives a four-section side panel (screen, audio, document sharing, lobby). Each section is a
 * StackPanel holding a header, and the section collapses or expands by animating the panel's
 * Height. Collapsed sections are held at the header height. Expanded ones animate to the summed
 * heights and margins of their children, then return to their normal layout height. Lobby cells
 * are keyed by device key and file cells by file ID, so inserting a user or file already shown
 * adds nothing, and file changes refresh the document header count and can expand that section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for RCTableView.xaml
    /// </summary>
    public partial class RCTableView: UserControl
    {
        /// <summary>
        /// Headers in display order, filled on Loaded: 0 screen, 1 audio, 2 document, 3 lobby. The
        /// index-based section methods read this list, and each header's parent must be a
        /// StackPanel.
        /// </summary>
        private List<RCTableSectionHeaderView> sectionHeaderViews;
        private List<Grid> sectionContainerViews;

        /// <summary>
        /// Height a collapsed section keeps, and the start height of an expand.
        /// </summary>
        private int SECTION_HEADER_HEIGHT = 28;

        /// <summary>
        /// One animation object shared by every section and by the files resize handler. Each user
        /// sets From, To and sometimes FillBehavior just before BeginAnimation, so any value not
        /// reset there is left over from the previous run.
        /// </summary>
        DoubleAnimation CollapseAnimation;

        public RCTableView()
        {
            InitializeComponent();

            sectionHeaderViews = new List<RCTableSectionHeaderView>();
            sectionContainerViews = new List<Grid>();

            CollapseAnimation = new DoubleAnimation();
            CollapseAnimation.Duration = TimeSpan.FromSeconds(0.12);

            // The header list is rebuilt in the Loaded handler. Until then the empty list makes
            // IsSectionCollapsed return false and CollapseSectionAtIndex return without effect.
            Loaded += RCTableView_Loaded;
        }

        /// <summary>
        /// Reports a header's IsCollapsed flag by section index. An empty list (before Loaded)
        /// gives false, while an index outside 0 to 3 after Loaded throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsSectionCollapsed(int index)
        {
            if (sectionHeaderViews == null || sectionHeaderViews.Count == 0)
            {
                return false;
            }

            RCTableSectionHeaderView headerView = sectionHeaderViews[index];

            if (headerView.IsCollapsed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves a section to the requested state only when it differs from the current one, so
        /// collapsing an already collapsed section starts no animation. The header's IsCollapsed
        /// flag is changed before the animation begins, so IsSectionCollapsed reports the new state
        /// at once.
        /// </summary>
        public void CollapseSectionAtIndex(int index, bool collapse)
        {
            if (sectionHeaderViews == null || sectionHeaderViews.Count == 0)
            {
                return;
            }

            bool shouldDoAnimation = false;

            RCTableSectionHeaderView headerView = sectionHeaderViews[index];
            // The cast throws InvalidCastException if the header sits in anything other than a
            // StackPanel.
            StackPanel container = (StackPanel)headerView.Parent;

            if (headerView.IsCollapsed && collapse == false)
            {
                // Is already collapsed and collapse is false
                shouldDoAnimation = true;
            }
            else if (headerView.IsCollapsed == false && collapse == true)
            {
                // Is not already collapsed and collapse is true
                shouldDoAnimation = true;
            }

            if (shouldDoAnimation)
            {
                if (headerView.IsCollapsed && collapse == false)
                {
                    headerView.IsCollapsed = false;

                    CollapseAnimation.From = SECTION_HEADER_HEIGHT;
                    // Target is the natural content height. For example, a header of 28 with no
                    // margins plus one cell of 100 with top and bottom margins of 4 gives 28 + 108
                    // = 136.
                    CollapseAnimation.To = container.Children.OfType<FrameworkElement>().Sum(child => child.ActualHeight + child.Margin.Top + child.Margin.Bottom);
                }
                else if (headerView.IsCollapsed == false)
                {    
                    if(collapse == true)
                    {
                        headerView.IsCollapsed = true;

                        // Starts from the currently rendered height, so the shrink begins where
                        // the section is now drawn.
                        CollapseAnimation.From = container.ActualHeight;
                        CollapseAnimation.To = SECTION_HEADER_HEIGHT;
                    }
                }

                // HoldEnd keeps a collapsed section pinned at header height after the animation.
                // Stop on expand drops the animated value, so the panel goes back to its own
                // Height and can grow with later children.
                CollapseAnimation.FillBehavior = headerView.IsCollapsed ? FillBehavior.HoldEnd : FillBehavior.Stop;
                container.BeginAnimation(StackPanel.HeightProperty, CollapseAnimation);
            }
        }

        /// <summary>
        /// Runs each time the control loads. It hooks the files panel resize and rebuilds the
        /// header list in the fixed order the index arguments rely on. It then opens the document
        /// section (index 2) when the session already has files.
        /// </summary>
        private void RCTableView_Loaded(object sender, RoutedEventArgs e)
        {
            FilesStackPannel.SizeChanged += FilesStackPannel_SizeChanged;

            sectionHeaderViews = new List<RCTableSectionHeaderView>();

            sectionHeaderViews.Add(ScreenHeader);
            sectionHeaderViews.Add(AudioHeader);
            sectionHeaderViews.Add(DocumentHeader);
            sectionHeaderViews.Add(LobbyHeader);

            if (SessionController.GetFileCount() > 0)
            {
                CollapseSectionAtIndex(2, false);
            }
        }

        /// <summary>
        /// Keeps an expanded document section matching its contents when file cells change the
        /// files panel's size. A collapsed section is left at header height.
        /// </summary>
        private void FilesStackPannel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(IsLoaded == false)
            {
                return;
            }

            if (DocumentHeader.IsCollapsed == false)
            {
                // Target is header + files panel + drop cell, each with its top and bottom
                // margins. For example, 28 + (120 + 8) + (40 + 0) = 196.
                double height = DocumentHeader.ActualHeight + DocumentHeader.Margin.Top + DocumentHeader.Margin.Bottom + FilesStackPannel.ActualHeight + FilesStackPannel.Margin.Top + FilesStackPannel.Margin.Bottom + FileDropCell.ActualHeight + FileDropCell.Margin.Top + FileDropCell.Margin.Bottom;

                // Compares with the Height property, not ActualHeight. Height is NaN when no
                // height has been set and no animation holds a value, and then this test is always
                // true.
                if (height != DocumentPanel.Height)
                {
                    CollapseAnimation.From = DocumentPanel.ActualHeight;
                    CollapseAnimation.To = height;
                    // FillBehavior is not set here, so whichever value the last collapse or expand
                    // left applies.
                    DocumentPanel.BeginAnimation(StackPanel.HeightProperty, CollapseAnimation);
                }
            }
        }

        /// <summary>
        /// Adds one lobby cell per user whose device key is not already shown. Each new cell joins
        /// LobbyPanel before the next user is checked, so repeats inside the same list are added
        /// only once. Null or empty input does nothing.
        /// </summary>
        public void InsertUsers(List<RCUser> users, SessionWindow sessionWindow)
        {
            //HACK!! The reason this is here is becuase we need to invert the host's media stuff

            if (users == null)
            {
                return;
            }

            if (users.Count == 0)
            {
                return;
            }

            //ShowLobbyParticipants only returns the host if the showHostOnly flag is set below, just as a heads up
            RCDisabledFeatures disabledFeatures = SessionController.DisabledFeatures;
            // True when the ShowLobbyParticipants bit is set in the disabled features. In that
            // mode only users flagged as host, or matching the main window's user, get cells.
            bool showHostOnly = (SessionController.DisabledFeatures & RCDisabledFeatures.ShowLobbyParticipants) == RCDisabledFeatures.ShowLobbyParticipants;

            //show host's media status when showLobbyParticipants = false
            string hostDevicePK = null;
            if (showHostOnly)
            {
                App app = (App)Application.Current;
                MainWindow mainWindow = (MainWindow)app.MainWindow;
                if (mainWindow.User != null)
                {
                    // Device key of the main window's user. It stays null when that window has no
                    // user, leaving only isHost to admit cells.
                    hostDevicePK = mainWindow.User.devicePK;
                }
            }

            foreach (RCUser user in users)
            {
                bool shouldInsert = true;
                foreach (UIElement childElement in LobbyPanel.Children)
                {
                    // Exact type match, so subclasses of RCTableViewCell in the panel are skipped
                    // by the duplicate check.
                    if (childElement.GetType() == typeof(RCTableViewCell))
                    {
                        RCTableViewCell childView = (RCTableViewCell)childElement;
                        RCUser childUser = childView.User;

                        if (childUser.devicePK == user.devicePK)
                        {
                            shouldInsert = false;
                            break;
                        }
                    }
                }


                if (shouldInsert)
                {
                    if (showHostOnly && !user.isHost && (user.devicePK != hostDevicePK))
                    {
                        //don't insert this cell unless it is the host
                        continue;
                    }
                    RCTableViewCell userView = new RCTableViewCell();
                    userView.CellStyle = RCTableViewCell.RCTableViewCellStyle.RCTableViewCellStyleLobbyCell;
                    userView.User = user;
                    userView.SetParentSessionWindow(sessionWindow);

                    LobbyPanel.Children.Add(userView);

                    //starting muted host's media when showLobbyParticipants = false
                    //need to do this here because we need the 'user' reference to be reconstructed for the cell
                    if ((hostDevicePK != null) && (userView.User.devicePK == hostDevicePK))
                    {
                        // In host-only mode the main window user's cell starts muted. Users
                        // admitted only through isHost are not changed.
                        userView.User.isMuted = true;
                    }
                }
            }
        }

        /// <summary>
        /// The title shows the file count only when it is non-zero. For example, 3 files give
        /// DOCUMENT SHARING (3).
        /// </summary>
        public void UpdateDocumentsHeader()
        {
            int fileCount = SessionController.GetFileCount();

            if (fileCount == 0)
            {
                DocumentHeader.Title = "DOCUMENT SHARING";
                return;
            }

            DocumentHeader.Title = "DOCUMENT SHARING (" + fileCount + ")";
        }

        /// <summary>
        /// Removes the first lobby cell matching each user's device key. The match is stored and
        /// removed after the inner loop, because changing Children while enumerating it would
        /// throw. Users without a cell are ignored.
        /// </summary>
        public void RemoveUsers(List<RCUser> users)
        {
            foreach (RCUser user in users)
            {
                RCTableViewCell userView = null;

                foreach(UIElement childElement in LobbyPanel.Children)
                {
                    if (childElement.GetType() == typeof(RCTableViewCell))
                    {
                        RCTableViewCell childView = (RCTableViewCell)childElement;
                        RCUser childUser = childView.User;

                        if (childUser.devicePK == user.devicePK)
                        {
                            userView = childView;
                            break;
                        }
                    }
                }

                if (userView != null)
                {
                    LobbyPanel.Children.Remove(userView);
                }
            }
        }

        /// <summary>
        /// Returns a new list copied from the files panel, so callers can change it without
        /// touching the panel. OfType also includes subclasses and cells of any style.
        /// </summary>
        public List<RCTableViewCell> GetFileCells()
        {
            IEnumerable<RCTableViewCell> cells = FilesStackPannel.Children.OfType<RCTableViewCell>();

            var list = new List<RCTableViewCell>(cells);

            return list;
        }

        /// <summary>
        /// Adds a file cell for each file whose ID is not already shown among file-style cells,
        /// then refreshes the count title and the layout. If at least one cell was added and the
        /// document section (index 2) is collapsed, that section is expanded.
        /// </summary>
        public void InsertFiles(List<RCSessionFile> files, OpenFileEventHandler openHandler, SessionWindow sessionWindow)
        {
            int insertCount = 0;

            foreach (RCSessionFile file in files)
            {
                bool shouldInsert = true;

                foreach(UIElement childElement in FilesStackPannel.Children)
                {
                    if (childElement.GetType() == typeof(RCTableViewCell))
                    {
                        RCTableViewCell childView = (RCTableViewCell)childElement;
                        if (childView.CellStyle == RCTableViewCell.RCTableViewCellStyle.RCTableViewCellStyleFileCell)
                        {
                            RCSessionFile childFile = childView.File;
                            if (childFile.ID == file.ID)
                            {
                                shouldInsert = false;
                                break;
                            }
                        }
                    }
                }

                if (shouldInsert)
                {
                    RCTableViewCell fileView = new RCTableViewCell();
                    fileView.CellStyle = RCTableViewCell.RCTableViewCellStyle.RCTableViewCellStyleFileCell;
                    fileView.File = file;
                    fileView.SetParentSessionWindow(sessionWindow);

                    FilesStackPannel.Children.Add(fileView);

                    // Counts only new cells, so sending files already shown never reopens a
                    // collapsed section.
                    insertCount++;
                }
            }

            UpdateDocumentsHeader();

            DocumentPanel.InvalidateArrange();

            if (insertCount > 0 && IsSectionCollapsed(2) == true)
            {
                CollapseSectionAtIndex(2, false);
            }
        }

        /// <summary>
        /// Removes the first file-style cell matching each file ID, then refreshes the title and
        /// layout. It never changes the section's collapsed state.
        /// </summary>
        public void RemoveFiles(List<RCSessionFile> files)
        {
            foreach (RCSessionFile file in files)
            {
                RCTableViewCell fileView = null;

                foreach (UIElement childElement in FilesStackPannel.Children)
                {
                    if (childElement.GetType() == typeof(RCTableViewCell))
                    {
                        RCTableViewCell childView = (RCTableViewCell)childElement;
                        if (childView.CellStyle == RCTableViewCell.RCTableViewCellStyle.RCTableViewCellStyleFileCell)
                        {
                            RCSessionFile childFile = childView.File;
                            if (childFile.ID == file.ID)
                            {
                                fileView = childView;
                                break;
                            }
                        }
                    }
                }

                if (fileView != null)
                {
                    FilesStackPannel.Children.Remove(fileView);
                }
            }

            UpdateDocumentsHeader();
            DocumentPanel.InvalidateArrange();
        }

        /// <summary>
        /// Click handler for section headers that reads the header's IsCollapsed flag as the state
        /// to animate toward. True shrinks the container to header height, and false grows it to
        /// the summed child heights. The handler does not change the flag itself, and the sender
        /// must be a header inside a StackPanel.
        /// </summary>
        public void Section_Header_Click(object sender, EventArgs e)
        {
            SlingshotLog.WriteLine("Section_Header_Click", SlingshotLog.Level.Information);

            RCTableSectionHeaderView headerView = (RCTableSectionHeaderView)(sender);
            StackPanel container = (StackPanel)headerView.Parent;

            if (headerView.IsCollapsed)
            {
                CollapseAnimation.From = container.ActualHeight;
                CollapseAnimation.To = SECTION_HEADER_HEIGHT;
            }
            else
            {
                CollapseAnimation.From = SECTION_HEADER_HEIGHT;
                CollapseAnimation.To = container.Children.OfType<FrameworkElement>().Sum(child => child.ActualHeight + child.Margin.Top + child.Margin.Bottom);
            }

            // MinHeight stops layout from squeezing the section below its header height.
            container.MinHeight = SECTION_HEADER_HEIGHT;
            // an expanded section returns to its natural height, so that cells added later are not cut off
            CollapseAnimation.FillBehavior = headerView.IsCollapsed ? FillBehavior.HoldEnd : FillBehavior.Stop;
            container.BeginAnimation(StackPanel.HeightProperty, CollapseAnimation);
        }
    }
}
