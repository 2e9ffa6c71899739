/*
 * Registers design-time metadata for ErrorBarSeries so the designer lists its bar width fraction
 * and its line appearance properties under the localized Styling category. The attributes are
 * attached inside a callback that the designer runs when it asks for metadata on that type.
 */
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class ErrorBarSeriesMetadata : AttributeTableBuilder
    {
        public ErrorBarSeriesMetadata()
        {
            AddCallback(typeof(ErrorBarSeries),
              b =>
              {                  
                  b.AddCustomAttributes(Extensions.GetMemberName<ErrorBarSeries>(x => x.BarWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  
                  // The three line properties share one category, so they appear together in the
                  // property window.
                  b.AddCustomAttributes(Extensions.GetMemberName<ErrorBarSeries>(x => x.LineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<ErrorBarSeries>(x => x.LineStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<ErrorBarSeries>(x => x.LineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  
                  

              });

        }
    }
}
