/*
 * Sorts TemplatedLineSeries properties into two property-grid headings for the designer. The three
 * point templates, for normal, selected and highlighted points, go under data. The legend point
 * container's width, height and render transform go under legend. The constructor only registers
 * the callback, and the base class runs it when the designer asks for that type's metadata.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class TemplatedLineSeriesMetadata : AttributeTableBuilder
    {
        public TemplatedLineSeriesMetadata()
        {
            AddCallback(typeof(TemplatedLineSeries), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.PointTemplate), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.SelectedPointTemplate), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.HighlightedPointTemplate), new CategoryAttribute(Resources.DalraviaData));

                // This legend group sets the legend point container's size and transform apart
                // from the point templates above, which sit under the data heading.
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.LegendPointContainerWidth), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.LegendPointContainerHeight), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedLineSeries>(x => x.LegendPointRenderTransform), new CategoryAttribute(Resources.DalraviaLegend));
            });
        }
    }
}
