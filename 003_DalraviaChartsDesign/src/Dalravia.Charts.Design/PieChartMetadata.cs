/*
 * Registers design-time metadata for PieChart in the designer's attribute table. One callback on
 * the PieChart type does three things. It attaches PieChartDefaultInitializer as a feature, so
 * newly placed charts receive its defaults. It hides SelectedItems from the property browser. It
 * sorts the other listed properties into Data, Styling, Tooltip and Legend categories, whose
 * display names come from the Resources strings. Each property name is taken from a lambda rather
 * than written as text.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class PieChartMetadata : AttributeTableBuilder
    {
        public PieChartMetadata()
            : base()
        {
            // AddCallback postpones this attribute work until the designer asks for PieChart's
            // metadata, instead of doing it in the constructor.
            AddCallback(typeof(PieChart), b =>
            {
                b.AddCustomAttributes(new FeatureAttribute(typeof(PieChartDefaultInitializer)));
                // BrowsableAttribute(false) keeps SelectedItems out of the property grid, so it is
                // given no category.
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.SelectedItems), new BrowsableAttribute(false));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.DataSeries),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.HighlightingEnabled),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.IsExploding),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.AnimationEnabled),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.AnimationDuration),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.ShowLabels),
                    new CategoryAttribute(Resources.DalraviaData));
                // LabelStyle goes under Styling, unlike the Data properties around it, and
                // PiePieceTemplate joins it there.
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.LabelStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.SelectionMode),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.SelectedItem),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.PiePieceTemplate),
                    new CategoryAttribute(Resources.DalraviaStyling));
                // All four ToolTip properties share one category, so the property browser lists
                // them together.
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.ToolTipEnabled),
                    new CategoryAttribute(Resources.DalraviaTooltip));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.ToolTipTemplate),
                    new CategoryAttribute(Resources.DalraviaTooltip));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.ToolTipPosition),
                    new CategoryAttribute(Resources.DalraviaTooltip));
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.ToolTipStyle),
                    new CategoryAttribute(Resources.DalraviaTooltip));
                // LegendPosition is the only PieChart property placed in the Legend category.
                b.AddCustomAttributes(Extensions.GetMemberName<PieChart>(x => x.LegendPosition),
                    new CategoryAttribute(Resources.DalraviaLegend));
            });
        }
    }
}
