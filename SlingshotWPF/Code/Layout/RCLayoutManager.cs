/*
 * Picks, for a given list of rectangle sizes, the arrangement that covers the most area inside a
 * bounding rectangle. Predefined arrangements are stored in slots by item count, and
 * BuildWindowsLayouts fills those slots, so it must run before ArrangedRects can find anything.
 * Each arrangement describes every rectangle after the first relative to earlier ones: its height
 * or width copies a scaled side of an earlier rect, and its edges are pinned to another rect's
 * edges or centre. ArrangedRects lays out each candidate in unscaled units, measures the bounding
 * box, scales it uniformly to fit the constraint, centres it, and keeps the candidate with the
 * largest total area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

namespace SlingshotWPF.Code.Layout {
	/// <summary>
	/// Holds the arrangement catalogue as a list of RCLayoutList slots indexed by item count, and
	/// evaluates those arrangements against concrete rectangle sizes.
	/// </summary>
	public class RCLayoutManager {
		/// <summary>
		/// Chooses which predefined arrangements BuildWindowsLayouts registers: All adds every one,
		/// HorizontalOnly adds single-row layouts, and VerticalOnly adds single-column layouts. The
		/// Condensed layouts are added only under All.
		/// </summary>
		public enum LayoutTypeFilter { All, HorizontalOnly, VerticalOnly };

		/// <summary>
		/// Slot i holds every registered layout with exactly i + 1 items, so the slot count set in
		/// the constructor is also the largest item count the manager accepts.
		/// </summary>
		List<RCLayoutList> layouts;

		/// <summary>
		/// Creates maxLayouts empty slots up front, so that AddLayout and ArrangedRects can index
		/// them directly. With maxLayouts of 0, every AddLayout call throws, including the first
		/// one made by BuildWindowsLayouts.
		/// </summary>
		public RCLayoutManager(int maxLayouts) {
			// The capacity argument makes List throw ArgumentOutOfRangeException when maxLayouts
			// is negative.
			layouts = new List<RCLayoutList>(maxLayouts);
			for (int i = 0; i < maxLayouts; i++) {
				// Every slot gets its own list, so layouts added for one item count never appear
				// under another.
				layouts.Add(new RCLayoutList());
			}
		}

		/// <summary>
		/// Adds layout to the layout manager. The layout is added a list of layouts in a slot
		/// corrsponding to layout.Count. Layout.Count must be > 0 and <= # of maxLayouts.
		/// </summary>
		/// <param name="layout"></param>
		public void AddLayout(RCLayout layout) {
			// An empty layout has no slot, because slot 0 is reserved for one-item layouts.
			if (layout.Count == 0) throw new ArgumentException("Layout cannot be empty", "layout");
			// layouts.Count is the number of slots, not the number of stored layouts. With 4
			// slots, a 5-item layout is rejected.
			if (layout.Count > this.layouts.Count) throw new ArgumentException("Layout cannot have more items than allowed", "layout");
			// A 3-item layout goes to slot 2. Duplicates are not detected, so adding the same
			// layout twice stores it twice and ArrangedRects evaluates it twice.
			layouts[layout.Count - 1].Add(layout);
		}

		/// <summary>
		/// Lays out a collection of rectangles (and finds the optimal layout) to maximize pixels using
		/// only those layouts that have exactly rects.Count items.
		/// </summary>
		/// <param name="rects"></param>
		/// <param name="constraint"></param>
		/// <param name="bestRects"></param>
		/// <param name="bestLayout"></param>
		public void ArrangedRects(
			List<RCRect> rects,
			RCRect constraint,
			out List<RCRect> bestRects,
			out RCLayout bestLayout)
		{
			// Both outputs stay null when rects is empty or when the matching slot holds no
			// layouts, so callers must check for null before use.
			bestRects = null;
			bestLayout = null;
			if (rects.Count == 0) {
				return;
			}
			// Starting below any real sum means the first candidate whose total area compares
			// normally always becomes the current best.
			double bestArea = Double.MinValue;
			// Only layouts with exactly rects.Count items are candidates. A rects list longer than
			// the slot count makes the List indexer throw ArgumentOutOfRangeException.
			RCLayoutList layoutList = this.layouts[rects.Count - 1];

			// Each candidate is scored independently and gets its own adjustedRects list, so the
			// list kept as bestRects is never modified by later iterations.
			foreach (RCLayout layout in layoutList) {
				List<RCRect> adjustedRects = new List<RCRect>(rects.Count);
				// The bounds start at 0 rather than at the first rect's edges, so the origin is
				// always inside the measured box. Item 0 is placed at the origin anyway, since it
				// has no relatives.
				double maxX = 0;
				double minX = 0;
				double maxY = 0;
				double minY = 0;

				// First, do the initial layout using the rules
				for (int ndx = 0; ndx < layout.Count; ndx++) {
					// Items are placed in order, and every Relative index reads adjustedRects,
					// which holds only items already placed. A layout must therefore refer only to
					// lower indexes; an index equal to or above the current one throws
					// ArgumentOutOfRangeException.
					RCLayoutItem layoutItem = layout.LayoutItemAtIndex(ndx);
					RCRect rect = rects[ndx];
					// Each rect starts at its source size at the origin. If the item has no size
					// or position rules, that size and position are kept.
					RCRect adjustedRect = new RCRect(0, 0, rect.Width, rect.Height);
					// The height rule is checked first, so an item that sets both HeightRelative
					// and WidthRelative follows only the height rule. Example: a 400x300 source
					// placed against a reference 200 high, with HeightScale 0.5, gets height 100
					// and width 100*400/300, about 133.3, which keeps the source aspect ratio.
					if (layoutItem.HeightRelative != -1) {
						RCRect rect2 = adjustedRects[layoutItem.HeightRelative];
						adjustedRect.Height = rect2.Height * layoutItem.HeightScale;
						adjustedRect.Width = adjustedRect.Height * rect.Width / rect.Height;
					}
					else if (layoutItem.WidthRelative != -1) {
						// The same scheme driven by width: a 300x600 source with a reference 400
						// wide and WidthScale 0.5 becomes 200 wide and 400 tall.
						RCRect rect2 = adjustedRects[layoutItem.WidthRelative];
						adjustedRect.Width = rect2.Width * layoutItem.WidthScale;
						adjustedRect.Height = adjustedRect.Width * rect.Height / rect.Width;
					}

					// Horizontal placement works in two steps. It picks an anchor x on the
					// reference rect, then sets which edge of this rect (or its centre) lands on
					// that anchor. Without a HorizontalRelative, X stays 0.
					if (layoutItem.HorizontalRelative != -1) {
						RCRect rect2 = adjustedRects[layoutItem.HorizontalRelative];
						double x;
						switch (layoutItem.HorizontalRelativePosition) {
							case RCLayoutHorizontalPosition.Center: x = rect2.MidX; break;
							case RCLayoutHorizontalPosition.Left: x = rect2.MinX; break;
							case RCLayoutHorizontalPosition.Right: x = rect2.MaxX; break;
							// Any other enum value anchors at x = 0 instead of at the reference
							// rect.
							default: x = 0; break;
						}
						// Example: anchor x = 400 from a reference's right edge. Left puts X at
						// 400, Center puts X at 400 - width/2, and Right puts X at 400 - width,
						// which extends into negative space when the reference sits at the origin.
						// Any other value leaves X at 0.
						switch (layoutItem.HorizontalPosition) {
							case RCLayoutHorizontalPosition.Center: adjustedRect.X = x - adjustedRect.Width / 2; break;
							case RCLayoutHorizontalPosition.Left: adjustedRect.X = x; break;
							case RCLayoutHorizontalPosition.Right: adjustedRect.X = x - adjustedRect.Width; break;
						}
					}
					// Vertical placement mirrors the horizontal step. Top maps to MinY and Bottom
					// to MaxY, so y grows downward.
					if (layoutItem.VerticalRelative != -1) {
						RCRect rect2 = adjustedRects[layoutItem.VerticalRelative];
						double y;
						switch (layoutItem.VerticalRelativePosition) {
							case RCLayoutVerticalPosition.Bottom: y = rect2.MaxY; break;
							case RCLayoutVerticalPosition.Middle: y = rect2.MidY; break;
							case RCLayoutVerticalPosition.Top: y = rect2.MinY; break;
							default: y = 0; break;
						}
						// Example: anchoring Bottom to a reference whose MinY is 0 gives Y =
						// -height, placing this rect above the reference. The second pass later
						// shifts that negative coordinate back into range.
						switch (layoutItem.VerticalPosition) {
							case RCLayoutVerticalPosition.Bottom: adjustedRect.Y = y - adjustedRect.Height; break;
							case RCLayoutVerticalPosition.Middle: adjustedRect.Y = y - adjustedRect.Height / 2; break;
							case RCLayoutVerticalPosition.Top: adjustedRect.Y = y; break;
						}
					}
					// Tracks the union of all placed rects, including negative extents produced by
					// Right or Bottom alignment against the origin.
					minX = Math.Min(minX, adjustedRect.MinX);
					minY = Math.Min(minY, adjustedRect.MinY);
					maxX = Math.Max(maxX, adjustedRect.MaxX);
					maxY = Math.Max(maxY, adjustedRect.MaxY);
					// The rect is appended only after it is fully sized and placed, so later items
					// see its final unscaled geometry.
					adjustedRects.Add(adjustedRect);
				}

				// The bounding box size is max minus min on each axis. For minX -200 and maxX 600
				// the width is 800.
				RCRect aspectConstraint = new RCRect(0, 0, maxX + minX * -1, maxY + minY * -1);
				double xRatio = constraint.Width / aspectConstraint.Width;
				double yRatio = constraint.Height / aspectConstraint.Height;
				// Using the smaller ratio scales uniformly so the whole box fits the constraint.
				// Example: an 800x300 box in a 400x400 constraint gives xRatio 0.5 and yRatio
				// about 1.33, so ratio is 0.5 and the scaled box is 400x150.
				double ratio = Math.Min(xRatio, yRatio);
				// Centres the scaled box on the slack axis. Continuing the example, X offset =
				// (400-400)/2 = 0 and Y offset = (400-150)/2 = 125.
				aspectConstraint.X = (constraint.Width - aspectConstraint.Width * ratio) / 2;
				aspectConstraint.Y = (constraint.Height - aspectConstraint.Height * ratio) / 2;
				double totalArea = 0;

				// Now recompute all rectangles relative to the origin
				for (int ndx = 0; ndx < rects.Count; ndx++) {
					// Each rect is shifted so the box's min corner becomes 0, then scaled, then
					// offset by the centring margins. Results are relative to a constraint whose
					// top-left is (0,0); constraint.X and constraint.Y are never read.
					RCRect r = adjustedRects[ndx];
					r.X += minX * -1;
					r.Y += minY * -1;
					r.X *= ratio;
					r.Y *= ratio;
					r.X += aspectConstraint.MinX;
					r.Y += aspectConstraint.MinY;
					r.Width *= ratio;
					r.Height *= ratio;
					// The modified rect is written back by index, so the list contains the
					// transformed values whatever copying RCRect does.
					adjustedRects[ndx] = r;
					// The score is the sum of the scaled rects' Area. Because all candidates fit
					// the same constraint, a layout that wastes less of the constraint scores
					// higher.
					totalArea += r.Area;
				}
				// The comparison is strict, so on a tie the earlier layout in slot order is kept.
				if (totalArea > bestArea) {
					bestArea = totalArea;
					bestRects = adjustedRects;
					bestLayout = layout;
				}
			}
		}

		/// <summary>
		/// This routine is to be called before any layouts are used, populating the 'layouts' array
		/// with a number of pre-existing layouts for use when arranging Rects.
		/// </summary>
		public void BuildWindowsLayouts() {
			// Same as calling the filtered overload with All, which registers every predefined
			// layout the slot count allows.
			BuildWindowsLayouts(LayoutTypeFilter.All);
		}

		/// <summary>
		/// This routine is to be called before any layouts are used, populating the 'layouts' array
		/// with a number of pre-existing layouts for use when arranging Rects.
		/// </summary>
		public void BuildWindowsLayouts(LayoutTypeFilter layoutTypeFilter) {
			// The one-item layout has no rules, so ArrangedRects simply scales the single rect to
			// fit and centres it.
			RCLayout l = new RCLayout();
			l.Name = "Single";
			RCLayoutItem r = new RCLayoutItem();
			l.AddLayoutItem(r);
			// The condition covers all three filter values, so Single is registered under every
			// filter.
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}

			// This checks the slot count, not the number of stored layouts. A manager built with 1
			// slot stops here with only Single registered.
			if (layouts.Count < 2) return;

			// Item 1 copies item 0's height and puts its left edge on item 0's right edge, with
			// tops aligned. Example: with sources 400x300 and 200x100, item 1 becomes 900x300 at
			// X=400, for an 1300x300 box.
			l = new RCLayout();
			l.Name = "2-Up Horizontal";
			r = new RCLayoutItem();
			// ArrangedRects reads none of the Grid settings; they travel with the layout object
			// returned through bestLayout.
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			r.GridHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly) {
				this.AddLayout(l);
			}

			// Item 1 copies item 0's width and hangs below it, left edges aligned with its top on
			// item 0's bottom. This is the vertical counterpart of 2-Up Horizontal.
			l = new RCLayout();
			l.Name = "2-Up Vertical";
			r = new RCLayoutItem();
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}

			// Each later size block is guarded the same way, so a manager with N slots gets
			// layouts for 1 through min(N, 6) items.
			if (layouts.Count < 3) return;

			// Item 0 takes the left side, and items 1 and 2 form a column to its right, each at
			// half of item 0's height. With item 0 300 tall, both are 150 tall, item 1 at Y=0 and
			// item 2 at Y=150, so the column matches item 0's height.
			l = new RCLayout();
			l.Name = "3-Up Horizonal Condensed";
			r = new RCLayoutItem();
			r.GridRowSpan = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			r.GridRow = 0;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			// Anchoring at item 0's middle rather than at item 1's bottom puts item 2 at exactly
			// half of item 0's height.
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Middle;
			r.GridColumn = 1;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Item 0 on top, with items 1 and 2 below it at half of item 0's width each. Item 1
			// starts at item 0's left edge and item 2 at item 0's horizontal centre, so the pair
			// spans item 0's width.
			l = new RCLayout();
			l.Name = "3-Up Vertical Condensed";
			r = new RCLayoutItem();
			r.GridColumnSpan = 2;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 0;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			// Item 0's centre is the anchor, so item 2 starts where a half-width item 1 ends.
			// Example: item 0 800 wide gives item 2 a left edge at X=400.
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Center;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 1;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Three items in one row, all at item 0's height and top-aligned. Each is chained to
			// the previous item's right edge, not to item 0.
			l = new RCLayout();
			l.Name = "3-Up Horizontal";
			r = new RCLayoutItem();
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			// Chaining to item 1 rather than item 0 keeps item 2 from overlapping item 1, because
			// item 1's width depends on its own aspect ratio.
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly) {
				this.AddLayout(l);
			}

			// Three items in one column, all at item 0's width and left-aligned. Each item's top
			// sits on the bottom of the item before it.
			l = new RCLayout();
			l.Name = "3-Up Vertical";
			r = new RCLayoutItem();
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			// Referring vertically to item 1 stacks item 2 under item 1. Width still comes from
			// item 0, so the column keeps one width.
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}

			// Four-item layouts need at least four slots.
			if (layouts.Count < 4) return;

			// Item 0 on the left with a column of three items to its right, each a third of item
			// 0's height. With item 0 300 tall, they are 100 tall at Y=0, 100 and 200.
			l = new RCLayout();
			l.Name = "4-Up Vertical Condensed";
			r = new RCLayoutItem();
			r.GridRowSpan = 3;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			// Dividing by floating point 3.0 keeps the fraction exact enough; integer division 1/3
			// would give 0 and collapse the rect.
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			r.GridRow = 0;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			// Item 2's top follows item 1's bottom and item 3's top follows item 2's bottom. Each
			// x anchor is item 0's right edge, so the column is left-aligned beside item 0.
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 1;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 2;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 1;
			r.GridRow = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Item 0 on top with a row of three items below it, each a third of item 0's width.
			// They sit left to right from item 0's left edge, all with tops on item 0's bottom.
			l = new RCLayout();
			l.Name = "4-Up Horizontal Condensed";
			r = new RCLayoutItem();
			r.GridColumnSpan = 3;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 0;
			r.GridRow = 1;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			// Item 2 is chained to item 1's right edge, and item 3 to item 2's right edge, so the
			// row stays contiguous.
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 1;
			r.GridRow = 1;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 2;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 2;
			r.GridRow = 1;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Four items in one row at item 0's height, each chained to the previous item's right
			// edge and top-aligned with item 0.
			l = new RCLayout();
			l.Name = "4-Up Horizontal";
			r = new RCLayoutItem();
			r.GridColumn = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 2;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 3;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly) {
				this.AddLayout(l);
			}

			// Four items in one column at item 0's width, each chained below the previous item and
			// left-aligned with item 0.
			l = new RCLayout();
			l.Name = "4-Up Vertical";
			r = new RCLayoutItem();
			r.GridRow = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 2;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 3;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}

			// Five-item layouts need at least five slots.
			if (layouts.Count < 5) return;

			// Item 0 sits in the middle, with half-height items on both sides: items 1 and 3 on
			// the left, items 2 and 4 on the right. Example: item 0 400x300 and item 1 from a
			// 200x150 source gives item 1 150x150 with its right edge at 0, so X=-150 and minX
			// becomes -150. The second pass shifts everything right by 150.
			l = new RCLayout();
			l.Name = "5-Up Horizontal Condensed";
			r = new RCLayoutItem();
			r.GridColumn = 1;
			r.GridRowSpan = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			// A Right edge on item 0's Left anchor is what places item 1 to the left of item 0,
			// and the Grid column 0 default matches that.
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			// Item 3 aligns its bottom with item 0's bottom and uses a right edge. It sets no
			// HorizontalRelativePosition, so its x anchor is whatever that property holds on a new
			// RCLayoutItem.
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			// Item 4 is item 2's lower counterpart: right of item 0, half height, bottom-aligned
			// with item 0.
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 2;
			r.GridRow = 1;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Item 0 sits in the middle row, with half-width items above (1 and 2) and below (3
			// and 4). Items 1 and 3 are left-aligned with item 0, and items 2 and 4 are
			// right-aligned with it.
			l = new RCLayout();
			l.Name = "5-Up Vertical Condensed";
			r = new RCLayoutItem();
			r.GridRow = 1;
			r.GridColumnSpan = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			// Bottom placed on item 0's Top anchor gives Y = -height, putting item 1 above item 0.
			// This negative extent is why minY is tracked.
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			// A Right edge on item 0's Right anchor keeps item 2 flush with item 0's right side,
			// whatever item 2's width.
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			// Items 3 and 4 hang below item 0 with tops on its bottom, mirroring items 1 and 2.
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 1;
			r.GridRow = 2;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Five items in one row at item 0's height, each chained to the previous item's right
			// edge and top-aligned with item 0.
			l = new RCLayout();
			l.Name = "5-Up Horizontal";
			r = new RCLayoutItem();
			r.GridColumn = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 2;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 3;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 3;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 4;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly) {
				this.AddLayout(l);
			}

			// Five items in one column at item 0's width, each chained below the previous item and
			// left-aligned with item 0.
			l = new RCLayout();
			l.Name = "5-Up Vertical";
			r = new RCLayoutItem();
			r.GridRow = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 2;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 3;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 3;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 4;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}

			// Six-item layouts are the largest built here, so with more slots the higher ones stay
			// empty unless filled through AddLayout.
			if (layouts.Count < 6) return;

			// Item 0 in the middle, with three third-height items stacked on its left (items 1 to
			// 3) and two half-height items stacked on its right (items 4 and 5). Both side columns
			// add up to item 0's height.
			l = new RCLayout();
			l.Name = "6-Up Horizontal Condensed";
			r = new RCLayoutItem();
			r.GridColumn = 1;
			r.GridRowSpan = 6;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			// The row spans are Grid metadata only; the geometry comes from HeightScale and the
			// Relative anchors.
			r.GridRowSpan = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			// Items 2 and 3 are chained under items 1 and 2, while their right edges stay pinned
			// to item 0's left edge, so the left column is right-aligned against item 0.
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			r.GridRowSpan = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Right;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 2;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 4;
			r.GridRowSpan = 2;
			r.GridHorizontalAlignment = HorizontalAlignment.Right;
			l.AddLayoutItem(r);
			// Item 4 starts at item 0's top on its right side. Item 5 is placed under item 4 by
			// its VerticalRelative of 4.
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			r.GridRowSpan = 3;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HeightScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 4;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 2;
			r.GridRow = 3;
			r.GridRowSpan = 3;
			r.GridHorizontalAlignment = HorizontalAlignment.Left;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Item 0 in the middle row, with two half-width items above it (1 and 2) and three
			// third-width items below it (3 to 5). Each group starts at item 0's left edge and is
			// chained left to right.
			l = new RCLayout();
			l.Name = "6-Up Vertical Condensed";
			r = new RCLayoutItem();
			r.GridRow = 1;
			r.GridColumnSpan = 6;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumnSpan = 3;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 0.5;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			// Item 2 is chained to item 1's right edge and bottom-aligned to item 0's top, so the
			// two top items form a contiguous row.
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Bottom;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 3;
			r.GridColumnSpan = 3;
			r.GridVerticalAlignment = VerticalAlignment.Bottom;
			l.AddLayoutItem(r);
			// Item 3 starts the lower row at item 0's left edge with its top on item 0's bottom.
			// Items 4 and 5 are chained from it.
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			r.GridColumnSpan = 2;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			// Item 4's left edge is item 3's right edge, and item 5 repeats this against item 4.
			// All three share item 0's bottom as their top.
			r.HorizontalRelative = 3;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 2;
			r.GridRow = 2;
			r.GridColumnSpan = 2;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.WidthScale = 1.0 / 3.0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 4;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridColumn = 4;
			r.GridRow = 2;
			r.GridColumnSpan = 2;
			r.GridVerticalAlignment = VerticalAlignment.Top;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All) {
				this.AddLayout(l);
			}

			// Six items in one row at item 0's height, each chained to the previous item's right
			// edge and top-aligned with item 0.
			l = new RCLayout();
			l.Name = "6-Up Horizontal";
			r = new RCLayoutItem();
			r.GridColumn = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 1;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 2;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 3;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 3;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 4;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.HeightRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 4;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Right;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Top;
			r.GridColumn = 5;
			l.AddLayoutItem(r);
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.HorizontalOnly) {
				this.AddLayout(l);
			}

			// Six items in one column at item 0's width, each chained below the previous item and
			// left-aligned with item 0.
			l = new RCLayout();
			l.Name = "6-Up Vertical";
			r = new RCLayoutItem();
			r.GridRow = 0;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 0;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 1;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 1;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 2;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 2;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 3;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 3;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 4;
			l.AddLayoutItem(r);
			r = new RCLayoutItem();
			r.WidthRelative = 0;
			r.HorizontalPosition = RCLayoutHorizontalPosition.Left;
			r.HorizontalRelative = 0;
			r.HorizontalRelativePosition = RCLayoutHorizontalPosition.Left;
			r.VerticalPosition = RCLayoutVerticalPosition.Top;
			r.VerticalRelative = 4;
			r.VerticalRelativePosition = RCLayoutVerticalPosition.Bottom;
			r.GridRow = 5;
			l.AddLayoutItem(r);
			// Nothing clears the slots before registering, so calling BuildWindowsLayouts again
			// appends a second copy of every layout it adds.
			if (layoutTypeFilter == LayoutTypeFilter.All || layoutTypeFilter == LayoutTypeFilter.VerticalOnly) {
				this.AddLayout(l);
			}
		}
	}
}
