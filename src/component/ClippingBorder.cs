/*
 * A Border that clips its single child to a rounded rectangle built from its CornerRadius and
 * BorderThickness. On every render pass, OnApplyChildClip builds that shape with GetRoundRectangle
 * from the child's current RenderSize and assigns it as the child's Clip, so the clip follows size
 * changes. The Child setter keeps the local Clip value each child had before it was inserted and
 * hands it back when that child is replaced. GetRoundRectangle is static and builds the same
 * outline for any rectangle.
 */
namespace TalsaLia.component
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ClippingBorder : Border
    {
        /// <summary>
        /// Last geometry assigned to the child's Clip; it is rebuilt on every render.
        /// </summary>
        Geometry clipGeometry;
        /// <summary>
        /// Local Clip value the current child had before this border overwrote it.
        /// </summary>
        object oldClip;

        protected override void OnRender(DrawingContext dc)
        {
            // The clip is set before the base draws, so it matches the size used for this frame.
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set
            {
                // Setting the same child again does nothing; rereading its Clip here would save
                // the border's own geometry in place of the child's value.
                if (this.Child != value)
                {
                    if (this.Child != null)
                    {
                        this.Child.SetValue(UIElement.ClipProperty, this.oldClip);
                    }

                    if (value != null)
                    {
                        // ReadLocalValue returns only a value set directly on the element, not one
                        // from a style or from inheritance.
                        this.oldClip = value.ReadLocalValue(UIElement.ClipProperty);
                    }
                    else
                    {
                        this.oldClip = null;
                    }
                    base.Child = value;
                }
            }
        }

        protected virtual void OnApplyChildClip()
        {
            UIElement child = this.Child;
            if (child != null)
            {
                // The rectangle starts at the origin because Clip is measured in the child's own
                // coordinate space.
                this.clipGeometry = GetRoundRectangle(new Rect(this.Child.RenderSize), this.BorderThickness, this.CornerRadius);
                child.Clip = this.clipGeometry;
            }
        }

        public static Geometry GetRoundRectangle(Rect baseRect, Thickness thickness, CornerRadius cornerRadius)
        {
            // Radii below double.Epsilon, negative ones included, give square corners.
            if (cornerRadius.TopLeft < double.Epsilon)
            {
                cornerRadius.TopLeft = 0;
            }
            if (cornerRadius.TopRight < double.Epsilon)
            {
                cornerRadius.TopRight = 0;
            }
            if (cornerRadius.BottomLeft < double.Epsilon)
            {
                cornerRadius.BottomLeft = 0;
            }
            if (cornerRadius.BottomRight < double.Epsilon)
            {
                cornerRadius.BottomRight = 0;
            }

            // Half of each border thickness is taken off the adjoining radii; a thickness that is
            // tiny or negative counts as zero.
            double halfLeftThick = thickness.Left * 0.5;
            if (halfLeftThick < double.Epsilon)
            {
                halfLeftThick = 0.0;
            }
            double halfTopThick = thickness.Top * 0.5;
            if (halfTopThick < double.Epsilon)
            {
                halfTopThick = 0.0;
            }
            double halfRightThick = thickness.Right * 0.5;
            if (halfRightThick < double.Epsilon)
            {
                halfRightThick = 0.0;
            }
            double halfBottomThick = thickness.Bottom * 0.5;
            if (halfBottomThick < double.Epsilon)
            {
                halfBottomThick = 0.0;
            }

            //  Create Rect for each corner
            Rect tlRect = new Rect(baseRect.Location.X, baseRect.Location.Y, Math.Max(0, cornerRadius.TopLeft - halfLeftThick), Math.Max(0, cornerRadius.TopLeft - halfTopThick));

            // Example: for a 200 by 100 rect with thickness 2 and radius 10, tlRect is (0,0,9,9),
            // trRect starts at x 191 and is 9 by 9, brRect is at (191,91) and blRect is at (0,91).
            // Each corner box sits flush with the outer edges it touches.
            Rect trRect = new Rect(baseRect.Location.X + (baseRect.Width - cornerRadius.TopRight) + halfRightThick, baseRect.Location.Y, Math.Max(0, cornerRadius.TopRight - halfRightThick), Math.Max(0, cornerRadius.TopRight - halfTopThick));

            Rect brRect = new Rect(baseRect.Location.X + (baseRect.Width - cornerRadius.BottomRight) + halfRightThick, baseRect.Location.Y + (baseRect.Height - cornerRadius.BottomRight) + halfBottomThick, Math.Max(0, cornerRadius.BottomRight - halfRightThick), Math.Max(0, cornerRadius.BottomRight - halfBottomThick));

            Rect blRect = new Rect(baseRect.Location.X, baseRect.Location.Y + (baseRect.Height - cornerRadius.BottomLeft) + halfBottomThick, Math.Max(0, cornerRadius.BottomLeft - halfLeftThick), Math.Max(0, cornerRadius.BottomLeft - halfBottomThick));

            // make sure edges don't overlap
            if (tlRect.Right > trRect.Left)
            {
                // When neighbouring corners cross, the side is split in proportion to their
                // widths. Example: width 20 with both corner widths at 15 gives 15/30 × 20 = 10,
                // so the two corners meet at x 10.
                double totalRadius = (tlRect.Width / (tlRect.Width + trRect.Width)) * baseRect.Width;
                tlRect = new Rect(tlRect.Location.X, tlRect.Location.Y, totalRadius, tlRect.Height);
                trRect = new Rect(baseRect.Left + totalRadius, trRect.Location.Y, Math.Max(0, baseRect.Width - totalRadius), trRect.Height);
            }

            if (trRect.Bottom > brRect.Top)
            {
                // The same proportional split is applied to the right side here, then to the
                // bottom and left sides below, each using its own pair of corners.
                double totalRadius = (trRect.Height / (trRect.Height + brRect.Height)) * baseRect.Height;
                trRect = new Rect(trRect.Location.X, trRect.Location.Y, trRect.Width, totalRadius);
                brRect = new Rect(brRect.Location.X, baseRect.Top + totalRadius, brRect.Width, Math.Max(0, baseRect.Height - totalRadius));
            }

            if (brRect.Left < blRect.Right)
            {
                double totalRadius = (blRect.Width / (blRect.Width + brRect.Width)) * baseRect.Width;
                blRect = new Rect(blRect.Location.X, blRect.Location.Y, totalRadius, blRect.Height);
                brRect = new Rect(baseRect.Left + totalRadius, brRect.Location.Y, Math.Max(0, baseRect.Width - totalRadius), brRect.Height);
            }

            if (blRect.Top < tlRect.Bottom)
            {
                double totalRadius = (tlRect.Height / (tlRect.Height + blRect.Height)) * baseRect.Height;
                tlRect = new Rect(tlRect.Location.X, tlRect.Location.Y, tlRect.Width, totalRadius);
                blRect = new Rect(blRect.Location.X, baseRect.Top + totalRadius, blRect.Width, Math.Max(0, baseRect.Height - totalRadius));
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                //  Start the figure for the top and right edge of the border
                context.BeginFigure(tlRect.BottomLeft, true, true);

                //  Top Left corner
                context.ArcTo(tlRect.TopRight, tlRect.Size, 0, false, SweepDirection.Clockwise, true, true);

                //  top and Right edges
                context.LineTo(trRect.TopLeft, true, true);

                //  Top Right corner
                context.ArcTo(trRect.BottomRight, trRect.Size, 0, false, SweepDirection.Clockwise, true, true);

                // Right edge down to the bottom-right corner.
                context.LineTo(brRect.TopRight, true, true);

                //  Bottom Right corner
                context.ArcTo(brRect.BottomLeft, brRect.Size, 0, false, SweepDirection.Clockwise, true, true);

                // Bottom edge leftwards to the bottom-left corner.
                context.LineTo(blRect.BottomRight, true, true);

                //  Bottom Left corner
                context.ArcTo(blRect.TopLeft, blRect.Size, 0, false, SweepDirection.Clockwise, true, true);
            }
            // The figure was begun as closed, so the left edge from blRect's top-left back to the
            // start point is implied.
            return geometry;
        }
    }
}
