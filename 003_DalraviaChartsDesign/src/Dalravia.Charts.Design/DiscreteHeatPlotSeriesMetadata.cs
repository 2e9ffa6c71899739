namespace Dalravia.Charts.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Controls;

    using Microsoft.Windows.Design.Metadata;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle category ordering and new item type configuration for DiscreteHeatPlotSeries.
    /// </summary>
    internal class DiscreteHeatPlotSeriesMetadata : RasterHeatPlotSeriesBaseMetadata<DiscreteHeatPlotSeriesStyle>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiscreteHeatPlotSeriesMetadata"/> class. 
        /// Constructs a new attribute table for DiscreteHeatPlotSeries, initializing new members/override metadata defaults.
        /// </summary>
        public DiscreteHeatPlotSeriesMetadata()
        {
            // The callback runs when the designer requests attributes for DiscreteHeatPlotSeries,
            // not at construction. The base constructor has already run, so its callbacks are
            // registered before this one.
            this.AddCallback(typeof(DiscreteHeatPlotSeries), b =>
            {
                // Each property is picked by lambda rather than by string, so renaming it breaks
                // the build instead of silently leaving it out of the styling category.
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.HighlightedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.SelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.HighlightedAndSelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.CellHeightFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<DiscreteHeatPlotSeries>(x => x.CellWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
