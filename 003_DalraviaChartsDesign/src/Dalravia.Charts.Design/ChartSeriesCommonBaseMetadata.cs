/*
 * Supplies designer metadata for ChartSeriesCommonBase. It gives the type a toolbox grouping and
 * gives DataSeries an expandable editor. It also sorts data, tooltip, legend, styling and label
 * properties into property-window categories and hides the Style property. Everything is applied
 * inside one callback that the attribute table builder runs when the designer requests attributes
 * for the type.
 */
namespace Dalravia.Charts.Design {
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design;
    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.PropertyEditing;
    using Dalravia.Charts;

    class ChartSeriesCommonBaseMetadata : AttributeTableBuilder {

        public ChartSeriesCommonBaseMetadata() {
            AddCallback(typeof(ChartSeriesCommonBase), b => {
                // This attribute is attached to the type itself rather than a member, which is why
                // no member name is passed. Its path is a literal, unlike the localized category
                // names below, so it does not change with resource text.
                b.AddCustomAttributes(
                    new ToolboxCategoryAttribute("Dalravia Charts/Series", false));

				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.DataSeries), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));

				// BindableDataSeries is the only type the designer offers when a new DataSeries
				// value is created.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.DataSeries), new NewItemTypesAttribute(typeof(BindableDataSeries)));

				// DataSeries receives three attributes across separate calls, and they accumulate
				// on the member.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.DataSeries), new CategoryAttribute(Properties.Resources.DalraviaData));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.ToolTipEnabled), new CategoryAttribute(Properties.Resources.DalraviaTooltip));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.ToolTipPosition), new CategoryAttribute(Properties.Resources.DalraviaTooltip));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.IsDisplayedOnLegend), new CategoryAttribute(Properties.Resources.DalraviaLegend));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.OffsetProvider), new CategoryAttribute(Properties.Resources.DalraviaData));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.LegendItemStyle), new CategoryAttribute(Properties.Resources.DalraviaLegend));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.LegendItemTemplate), new CategoryAttribute(Properties.Resources.DalraviaLegend));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.ToolTipTemplate), new CategoryAttribute(Properties.Resources.DalraviaTooltip));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.ToolTipStyle), new CategoryAttribute(Properties.Resources.DalraviaTooltip));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.TrackballTemplate), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.TrackballStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.NormalStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.LabelMaxWidth), new CategoryAttribute(Properties.Resources.DalraviaLabels));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.ZoomPending), new CategoryAttribute(Properties.Resources.DalraviaData));
				// BrowsableAttribute(false) hides Style from the property window, while
				// NormalStyle, TrackballStyle, ToolTipStyle and LegendItemStyle above stay visible
				// in their categories.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesCommonBase>(x => x.Style), new BrowsableAttribute(false));

            });
        }
    }
}
