/*
 * Registers design-time metadata for BoxPlotSeries so that its box, whisker and point appearance
 * properties appear under the styling category in the designer's property window. The attribute
 * table builder runs the callback when the designer asks for the type's attributes, and nothing
 * here changes how the series behaves at run time.
 */
namespace Dalravia.Charts.Design {
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design.Metadata;
    using Dalravia.Charts;

    class BoxPlotSeriesMetadata : AttributeTableBuilder {

        public BoxPlotSeriesMetadata() {
            // Each property is named through a lambda, so renaming or removing it breaks the build
            // here instead of leaving a stale member name behind.
            AddCallback(typeof(BoxPlotSeries), b => {
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.BoxWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.WhiskerWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.PointStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.PointFill), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.PointStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<BoxPlotSeries>(x => x.PointStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));

            });
        }
    }
}
