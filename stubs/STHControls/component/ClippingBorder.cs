// Stand-in for the vendor's control library (STHControls / STHControlsR3XDISPATCHER), which is not in the repository:
// a border that clips its child to its rounded corners.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace STHControls.component
{
    public class ClippingBorder : Border
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            if (Child != null)
            {
                double radius = Math.Max(0, CornerRadius.TopLeft - Math.Max(BorderThickness.Left, BorderThickness.Top) / 2);
                Child.Clip = new RectangleGeometry(new Rect(Child.RenderSize), radius, radius);
            }
            return size;
        }
    }
}
