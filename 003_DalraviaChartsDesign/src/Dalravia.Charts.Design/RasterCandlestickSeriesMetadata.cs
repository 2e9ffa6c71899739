namespace Dalravia.Charts.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.PropertyEditing;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle category ordering and new item type configuration for RasterCandlestickSeries.
    /// </summary>
    internal class RasterCandlestickSeriesMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterCandlestickSeriesMetadata"/> class. Constructs a new attribute table for RasterCandlestickSeries, which initializes new members/override old ones.
        /// </summary>
        public RasterCandlestickSeriesMetadata()
        {
            // This table derives directly from AttributeTableBuilder, so the candlestick
            // categories come only from this callback and nothing is inherited from a series base
            // table.
            this.AddCallback(typeof(RasterCandlestickSeries), b =>
            {
                // CandleWidthFraction sits in the styling category with the four state styles, so
                // the grid shows all visual settings together.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterCandlestickSeries>(x => x.CandleWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterCandlestickSeries>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterCandlestickSeries>(x => x.HighlightedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterCandlestickSeries>(x => x.SelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterCandlestickSeries>(x => x.HighlightedAndSelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
