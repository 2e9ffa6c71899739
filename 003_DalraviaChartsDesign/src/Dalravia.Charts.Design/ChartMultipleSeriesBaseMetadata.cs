/*
 * Assigns property-window categories for ChartMultipleSeriesBase from one callback registered in
 * the constructor. Stacking mode, the series collection and the data validation switch go under
 * data, and the palette goes under styling.
 */
namespace Dalravia.Charts.Design {
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design.Metadata;
    using Dalravia.Charts;

    class ChartMultipleSeriesBaseMetadata : AttributeTableBuilder {

        public ChartMultipleSeriesBaseMetadata() {
            AddCallback(typeof(ChartMultipleSeriesBase), b => {
				b.AddCustomAttributes(Extensions.GetMemberName<ChartMultipleSeriesBase>(x => x.StackingMode), new CategoryAttribute(Properties.Resources.DalraviaData));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartMultipleSeriesBase>(x => x.Palette), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				// Category labels come from localized resources, so the heading shown depends on
				// the resource text, not on these property names.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartMultipleSeriesBase>(x => x.Series), new CategoryAttribute(Properties.Resources.DalraviaData));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartMultipleSeriesBase>(x => x.DataValidationEnabled), new CategoryAttribute(Properties.Resources.DalraviaData));

            });
        }
    }
}
