/*
 * Groups CandlestickSeries properties in the designer's property window. The candle width fraction
 * goes under the data category, and the eight rising and falling line appearance properties go
 * under styling. The single callback passed to AddCallback applies every attribute when the
 * designer builds the attribute table for that type.
 */
namespace Dalravia.Charts.Design {
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design.Metadata;
    using Dalravia.Charts;

    class CandlestickSeriesMetadata : AttributeTableBuilder {

        public CandlestickSeriesMetadata() {
            AddCallback(typeof(CandlestickSeries), b => {
				// Unlike BoxWidthFraction in the box plot metadata, this width fraction is filed
				// under data rather than styling.
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.CandleWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaData));
				// Category names are read from the resource file, so these properties share one
				// group only while DalraviaStyling resolves to the same text.
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.FallingLineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.FallingLineFill), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.FallingLineStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.FallingLineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.RisingLineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.RisingLineFill), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.RisingLineStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<CandlestickSeries>(x => x.RisingLineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));

            });
        }
    }
}
