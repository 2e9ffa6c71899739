/*
 * Supplies design-time metadata for HlocSeries by registering a callback for that type. The
 * callback places its properties into two localized property-window categories. The two width
 * fractions go under Data. The style, fill, stroke and thickness properties for falling and rising
 * lines go under Styling, giving one matching set of four for each direction.
 */
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class HlocSeriesMetadata : AttributeTableBuilder
    {
        public HlocSeriesMetadata()
        {
            AddCallback(typeof(HlocSeries),
              b =>
              {
                  //Data
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.TickWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaData));
                  // These four falling-line entries mirror the four rising-line entries below.
                  // Keeping the two lists in step keeps both directions grouped alike in the
                  // property window.
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.FallingLineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.FallingLineFill), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.FallingLineStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.FallingLineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));


                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.RisingLineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.RisingLineFill), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.RisingLineStroke), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.RisingLineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaStyling));

                  // CentreLineWidthFraction joins TickWidthFraction in Data rather than Styling,
                  // so the two width fractions appear together.
                  b.AddCustomAttributes(Extensions.GetMemberName<HlocSeries>(x => x.CentreLineWidthFraction), new CategoryAttribute(Properties.Resources.DalraviaData));
                  

              });

        }
    }
}
