namespace Dalravia.Charts.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Controls;

    using Microsoft.Windows.Design.Metadata;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle category ordering and new item type configuration for HeatPlotSeries.
    /// </summary>
    internal class HeatPlotSeriesMetadata : RasterHeatPlotSeriesBaseMetadata<HeatPlotSeriesStyle>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HeatPlotSeriesMetadata"/> class. 
        /// Constructs a new attribute table for HeatPlotSeries, initializing new members/override metadata defaults.
        /// </summary>
        public HeatPlotSeriesMetadata()
        {
            // The base constructor runs first, so any callbacks it adds are registered before this
            // one. These attributes are keyed to HeatPlotSeries members only.
            this.AddCallback(typeof(HeatPlotSeries), b =>
            {
                // All four properties share the styling category, so the property grid groups spot
                // size and feathering with the style.
                b.AddCustomAttributes(Extensions.GetMemberName<HeatPlotSeries>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<HeatPlotSeries>(x => x.SpotRadiusX), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<HeatPlotSeries>(x => x.SpotRadiusY), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<HeatPlotSeries>(x => x.FeatheringFactor), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
