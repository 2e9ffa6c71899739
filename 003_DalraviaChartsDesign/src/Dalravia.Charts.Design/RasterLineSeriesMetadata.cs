/*
 * Registers design-time metadata for RasterLineSeries, assigning each listed property a
 * property-grid category whose display text comes from the Resources class. The point, line and
 * area toggles go under the data category. The four style properties and anti-aliasing go under
 * the styling category.
 */
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;
using System.ComponentModel;
namespace Dalravia.Charts.Design
{
    class RasterLineSeriesMetadata : AttributeTableBuilder
    {
        public RasterLineSeriesMetadata()
            : base()
        {
            // The delegate is not run here; the designer's attribute table invokes it later, when
            // metadata for RasterLineSeries is first requested.
            AddCallback(typeof(RasterLineSeries), delegate(AttributeCallbackBuilder b) 
            {
                // GetMemberName receives the property as a lambda instead of as a string literal.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.ShowPoints),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.ShowLine),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.ShowArea),
                    new CategoryAttribute(Resources.DalraviaData));

                // Each style property, plain, highlighted, selected or both, gets the same styling
                // category, so all four appear together.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.DefaultStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.HighlightedStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.SelectedStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.HighlightedAndSelectedStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                // Anti-aliasing is a rendering option, so it sits with the styles rather than with
                // the data toggles.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterLineSeries>(x => x.AntiAliasingEnabled),
                    new CategoryAttribute(Resources.DalraviaStyling));
            }
            );
        }
    }
}
