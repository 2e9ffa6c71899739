/*
 * Sorts the point templates of TemplatedSeries into designer property categories through one
 * callback registered in the constructor. Each lambda references its property directly, so
 * renaming a property breaks the build here rather than leaving an attribute on a stale name.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="TemplatedSeries"/>.
    /// </summary>
    internal class TemplatedSeriesMetadata : AttributeTableBuilder
    {
        public TemplatedSeriesMetadata()
        {
            AddCallback(typeof(TemplatedSeries), b =>
            {
                // The templates for normal, selected and highlighted points all go under Data.
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedSeries>(x => x.PointTemplate),
                    new CategoryAttribute(Properties.Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedSeries>(x => x.SelectedPointTemplate),
                    new CategoryAttribute(Properties.Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedSeries>(x => x.HighlightedPointTemplate),
                    new CategoryAttribute(Properties.Resources.DalraviaData));

                // The legend point template and its render transform go under Legend, which keeps
                // them apart from the templates used for points in the plot area.
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedSeries>(x => x.LegendPointTemplate),
                    new CategoryAttribute(Properties.Resources.DalraviaLegend));

                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedSeries>(x => x.LegendPointRenderTransform),
                    new CategoryAttribute(Properties.Resources.DalraviaLegend));
            });
        }
    }
}
