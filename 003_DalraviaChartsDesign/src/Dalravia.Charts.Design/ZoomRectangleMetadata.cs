/*
 * Groups three ZoomRectangle properties under the data category for a visual designer. The
 * callback that does this runs only when the designer builds that type's attribute table.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;

namespace Dalravia.Charts.Design
{
    internal class ZoomRectangleMetadata : AttributeTableBuilder
    {
        public ZoomRectangleMetadata()
            : base()
        {
            AddCallback(typeof(ZoomRectangle), b =>
            {
                // Lambdas keep these member names checked at compile time, so renaming a property
                // breaks the build here.
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomRectangle>(x => x.NotZoomableBackground), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomRectangle>(x => x.NotZoomableForeground), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomRectangle>(x => x.Border), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
