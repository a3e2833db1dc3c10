/*
 * Describes a named arrangement of video elements as an ordered list of items, each holding grid
 * placement and sizing settings. ApplyLayoutToElements pairs the elements, the items and a list of
 * precomputed rectangles by index: item i places element i in its parent Grid, and rect i gives
 * that element's size. Callers must pass at least as many items and rects as there are elements.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SlingshotWPF.Code.Layout {
    public class RCLayout {
        public string Name;
        /// <summary>
        /// Order matters, because index i of this list is applied to element i.
        /// </summary>
        List<RCLayoutItem> LayoutItems;

        public int Count {
            get { return this.LayoutItems.Count; }
        }

        public RCLayout() {
            this.LayoutItems = new List<RCLayoutItem>();
        }

        public void AddLayoutItem(RCLayoutItem layoutItem) {
            this.LayoutItems.Add(layoutItem);
        }

        public RCLayoutItem LayoutItemAtIndex(int idx) {
            return this.LayoutItems[idx];
        }

        /// <summary>
        /// With fullLayout false only sizes change, and the grid cell, spans and alignment from an
        /// earlier full pass stay. For example, with 3 elements, rects[0] to rects[2] set each
        /// Width and Height.
        /// </summary>
        public void ApplyLayoutToElements(List<VideoWrapper> elements, List<RCRect> rects, bool fullLayout) {
            for (int i = 0; i < elements.Count; i++) {
                var trigger = elements[i];
                // Throws ArgumentOutOfRangeException if there are fewer items than elements, and
                // extra items are ignored.
                var li = this.LayoutItems[i];
                if (fullLayout) {
                    Grid.SetColumn(trigger, li.GridColumn);
                    Grid.SetColumnSpan(trigger, li.GridColumnSpan);
                    Grid.SetRow(trigger, li.GridRow);
                    Grid.SetRowSpan(trigger, li.GridRowSpan);
                    trigger.HorizontalAlignment = li.GridHorizontalAlignment;
                    trigger.VerticalAlignment = li.GridVerticalAlignment;
                }
                // The same index rule applies here, so rects must hold at least elements.Count
                // entries.
                RCRect r = rects[i];
                trigger.Height = r.Height;
                trigger.Width = r.Width;
            }
        }
    }

    public class RCLayoutItem {
        public int HeightRelative;
        public double HeightScale;
        public int WidthRelative;
        public double WidthScale;

        public RCLayoutHorizontalPosition HorizontalPosition;
        public int HorizontalRelative;
        public RCLayoutHorizontalPosition HorizontalRelativePosition;

        public RCLayoutVerticalPosition VerticalPosition;
        public int VerticalRelative;
        public RCLayoutVerticalPosition VerticalRelativePosition;


        public int GridColumn;
        public int GridColumnSpan;
        public int GridRow;
        public int GridRowSpan;

        public HorizontalAlignment GridHorizontalAlignment;
        public VerticalAlignment GridVerticalAlignment;



        /// <summary>
        /// Defaults are -1 for every relative field, a scale of 1.0 for both axes, None for every
        /// position, and one centered cell at column 0, row 0 with a span of 1.
        /// </summary>
        public RCLayoutItem() {
            this.HeightRelative = -1;
            this.HeightScale = 1.0;
            this.WidthRelative = -1;
            this.WidthScale = 1.0;
            this.HorizontalPosition = RCLayoutHorizontalPosition.None;
            this.HorizontalRelative = -1;
            this.HorizontalRelativePosition = RCLayoutHorizontalPosition.None;
            this.VerticalPosition = RCLayoutVerticalPosition.None;
            this.VerticalRelative = -1;
            this.VerticalRelativePosition = RCLayoutVerticalPosition.None;

            this.GridColumn = 0;
            this.GridColumnSpan = 1;
            this.GridRow = 0;
            this.GridRowSpan = 1;
            this.GridHorizontalAlignment = HorizontalAlignment.Center;
            this.GridVerticalAlignment = VerticalAlignment.Center;
        }
    }
}
