/*
 * Registers two callbacks, one for StackedBarSeries and one for StackedColumnSeries, and they add
 * the same metadata. BarWidthFraction is grouped under the styling heading, and Type is hidden
 * from the designer's property grid.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class StackedSeriesMetadata : AttributeTableBuilder
    {
        public StackedSeriesMetadata()
        {
            AddCallback(typeof(StackedBarSeries), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<StackedBarSeries>(x => x.BarWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                // BrowsableAttribute(false) keeps Type out of the property grid, so it cannot be
                // edited there. It only affects browsing, so the property itself is unchanged.
                b.AddCustomAttributes(Extensions.GetMemberName<StackedBarSeries>(x => x.Type), new BrowsableAttribute(false));
            });

            // StackedColumnSeries gets its own callback with the same two attributes. A change to
            // one block must be repeated in the other to keep the two grids alike.
            AddCallback(typeof(StackedColumnSeries), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<StackedColumnSeries>(x => x.BarWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<StackedColumnSeries>(x => x.Type), new BrowsableAttribute(false));
            });
        }
    }
}
