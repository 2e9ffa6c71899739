/*
 * Groups the chart base type's properties for a visual designer. The constructor registers one
 * callback for ChartBase. When the designer builds that type's attribute table, the callback files
 * the type under a toolbox category and gives each listed member a property-grid category.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;

namespace Dalravia.Charts.Design
{
    internal class ChartBaseMetadata : AttributeTableBuilder
    {
        public ChartBaseMetadata()
            : base()
        {
            // The lambda is stored rather than run here, so the resource lookups inside it happen
            // only when the designer requests ChartBase's attributes.
            AddCallback(typeof(ChartBase), b =>
            {
                b.AddCustomAttributes(new Microsoft.Windows.Design.ToolboxCategoryAttribute("Dalravia Charts"));
                // Each member is named through a lambda, so renaming or removing a property breaks
                // the build here instead of leaving a stale string name. The six Legend members
                // share one category.
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendTitle), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendStyle), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendMaxHeightRatio), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendOrdering), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendTemplate), new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.LegendVisibility), new CategoryAttribute(Resources.DalraviaLegend));
                // Title goes with the data properties, while TitleStyle below is grouped under
                // styling.
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.Title), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.PlotAreaStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.PlotAreaBorderStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.Palette), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<ChartBase>(x => x.TitleStyle), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
