/*
 * Groups the LineSeries properties into headings in the designer's property grid. The constructor
 * registers one callback for LineSeries with the AttributeTableBuilder base. When the designer
 * later asks for that type's metadata, the callback attaches a CategoryAttribute to each listed
 * member. The show switches go under the data heading, the line, point and area styles, brushes
 * and sizes under styling, and the data-label settings under labels.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Holds no state of its own. All the metadata lives in the attribute table that the base class
    /// builds from the registered callback.
    /// </summary>
    class LineSeriesMetadata : AttributeTableBuilder
    {
        public LineSeriesMetadata()
        {
            // The lambda runs later, on the builder b that the base supplies, so no member is
            // looked up while the constructor runs.
            AddCallback(typeof(LineSeries), b =>
            {
                // Each member is named through a lambda passed to Extensions.GetMemberName rather
                // than a string literal. The heading text comes from a Resources property, so the
                // grid shows whatever that resource holds.
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.ShowPoints), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.ShowLine), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.ShowArea), new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LineStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.AreaStyle), new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointFill), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointStroke), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointStrokeThickness), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointSize), new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LineStroke), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LineStrokeThickness), new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.AreaFill), new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.PointShape), new CategoryAttribute(Resources.DalraviaStyling));

                // These five members share the labels heading. A LineSeries property that is not
                // listed anywhere in this callback gets no category from this table.
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LabelStyle), new CategoryAttribute(Resources.DalraviaLabels));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LabelDistance), new CategoryAttribute(Resources.DalraviaLabels));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LabelFormatString), new CategoryAttribute(Resources.DalraviaLabels));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.ShowDataLabels), new CategoryAttribute(Resources.DalraviaLabels));
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.LabelPosition), new CategoryAttribute(Resources.DalraviaLabels));

                // SelectionHelperLineThickness goes under the data heading, unlike the other
                // thickness values above, which are placed under styling.
                b.AddCustomAttributes(Extensions.GetMemberName<LineSeries>(x => x.SelectionHelperLineThickness), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
