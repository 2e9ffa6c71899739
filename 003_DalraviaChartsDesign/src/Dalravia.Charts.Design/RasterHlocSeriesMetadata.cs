namespace Dalravia.Charts.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    using Microsoft.Windows.Design.Metadata;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle category ordering and new item type configuration for RasterHlocSeries.
    /// </summary>
    internal class RasterHlocSeriesMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterHlocSeriesMetadata"/> class. Constructs a new attribute table for RasterHlocSeries, initializing new members.
        /// </summary>
        public RasterHlocSeriesMetadata()
        {
            // The table derives directly from AttributeTableBuilder, so RasterHlocSeries gets only
            // the categories added in this callback.
            this.AddCallback(typeof(RasterHlocSeries), b =>
            {
                // Both width fractions join the styling category with the four state styles. A new
                // styling property must be added here too, or it stays outside this group in the
                // grid.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.TickWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.CentreLineWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.HighlightedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.SelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterHlocSeries>(x => x.HighlightedAndSelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
