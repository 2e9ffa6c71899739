/*
 * Gives RasterContourSeries its design-time metadata. The constructor registers a callback on the
 * attribute table builder, which applies attributes to the series type when the designer asks for
 * them. It hides two properties, groups the styling properties under one category, and configures
 * the Z axis property.
 */
namespace Dalravia.Charts.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.PropertyEditing;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle category ordering and new item type configuration for RasterContourSeries.
    /// </summary>
    internal class RasterContourSeriesMetadata : RasterChartSeriesBase3DMetadata<CartesianPoint, ContourSeriesStyle>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterContourSeriesMetadata"/> class. 
        /// Constructs a new attribute table for RasterContourSeries, initializing new members/override metadata defaults.
        /// </summary>
        public RasterContourSeriesMetadata()
        {
            // Each property is named through a lambda passed to GetMemberName, so renaming it on
            // RasterContourSeries breaks the build rather than leaving a stale string.
            this.AddCallback(typeof(RasterContourSeries), b =>
            {
                // Browsable false keeps these two properties out of the property grid, so they
                // cannot be edited at design time.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.ContourRenderer), new BrowsableAttribute(false));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.ZoomPending), new BrowsableAttribute(false));
                // These properties all go into the group named by the DalraviaStyling resource
                // string, so changing that resource moves them together.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.ShowMajorIntervals), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.ShowMinorIntervals), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.HighlightedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.SelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.HighlightedAndSelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.AntiAliasingEnabled), new CategoryAttribute(Resources.DalraviaStyling));

                // ZAxis goes under the axes category, and NewItemTypes lets the property editor
                // create a LogicalIntervalAxis as its value.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterContourSeries>(x => x.ZAxis), new CategoryAttribute(Resources.DalraviaAxes), new NewItemTypesAttribute(typeof(LogicalIntervalAxis)));
            });
        }
    }
}
