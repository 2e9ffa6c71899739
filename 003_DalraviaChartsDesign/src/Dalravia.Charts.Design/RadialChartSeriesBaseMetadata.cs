/*
 * Registers designer metadata for RadialChartSeriesBase. The constructor queues a single callback,
 * and the designer runs it when it builds the table. That callback hides SelectedItems from the
 * property grid and files the other listed properties under the Data, Styling or Labels
 * categories, whose names come from Properties.Resources. RadialLineSeriesMetadata derives from
 * this builder, so its constructor runs this registration first and then adds its own.
 */
namespace Dalravia.Charts.Design
{
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Microsoft.Windows.Design.Metadata;
    using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;
    using CategoryAttribute = System.ComponentModel.CategoryAttribute;

    /// <summary>
    /// Provides design time metadata for <see cref="RadialChartSeriesBase"/>
    /// </summary>
    internal class RadialChartSeriesBaseMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadialChartSeriesBaseMetadata"/> class.
        /// </summary>
        public RadialChartSeriesBaseMetadata()
        {
            // The lambda runs later, when the designer asks for RadialChartSeriesBase's
            // attributes, not while the constructor executes.
            AddCallback(typeof(RadialChartSeriesBase), b =>
                {
                    // Hide propties
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.SelectedItems), new BrowsableAttribute(false));

                    // Dalravia Categories Style
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.XAxis), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.YAxis), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.IsSelected), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.IsHighlighted), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.HighlightingEnabled), new CategoryAttribute(Properties.Resources.DalraviaData));
                    // HighlightedStyle and SelectedStyle go under Styling, while the flags and
                    // selection values around them go under Data. The category follows the kind of
                    // value, not the feature it belongs to.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.HighlightedStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.SelectionMode), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.SelectedItem), new CategoryAttribute(Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.SelectedStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                    // LabelStyle, LabelFormatString and ShowDataLabels share the Labels category,
                    // so the grid shows them together as one group.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.LabelStyle), new CategoryAttribute(Properties.Resources.DalraviaLabels));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.LabelFormatString), new CategoryAttribute(Properties.Resources.DalraviaLabels));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialChartSeriesBase>(x => x.ShowDataLabels), new CategoryAttribute(Properties.Resources.DalraviaLabels));
                });
        }
    }
}
