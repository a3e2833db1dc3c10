/*
 * A section header that shows a title. Each left-button release flips its collapsed flag and arrow
 * glyph, then raises Click so the owner can collapse or expand the section.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SlingshotWPF
{
    /// <summary>
    /// The header of a table section: shows its title, and a click collapses or expands the section.
    /// </summary>
    public partial class RCTableSectionHeaderView : UserControl
    {
        private bool isCollapsed;

        public event ClickEventHandler Click;

        public RCTableSectionHeaderView()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                isCollapsed = value;
                ArrowText.Text = isCollapsed ? "\u25B8" : "\u25BE";
            }
        }

        private void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag flips before Click is raised, so handlers read the new state.
            IsCollapsed = !IsCollapsed;
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
