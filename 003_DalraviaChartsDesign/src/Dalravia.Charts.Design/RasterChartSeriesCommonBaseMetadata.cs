/*
 * Hides the internal plumbing members of RasterChartSeriesCommonBase from the designer, files the
 * type under a toolbox category and sorts its visible properties into the Data, Legend and Styling
 * categories. The constructor only registers a static callback, and the attributes are built when
 * the designer asks for metadata on that type. The heat-plot and 3D builders get this registration
 * through their base-constructor chain, because this constructor runs before theirs.
 */
using System.ComponentModel;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using Dalravia.Charts.Compatibility;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="RasterChartSeriesCommonBase"/>.
    /// </summary>
    internal class RasterChartSeriesCommonBaseMetadata : AttributeTableBuilder
    {
        public RasterChartSeriesCommonBaseMetadata()
        {
            AddCallback(typeof(RasterChartSeriesCommonBase), RasterChartSeriesCommonBaseMetadataWrapper);
        }

        private static void RasterChartSeriesCommonBaseMetadataWrapper(AttributeCallbackBuilder b)
        {
            // BrowsableAttribute(false) keeps HitTestingStrategy, HitTesterManager and
            // BitmapManager out of the property grid. Style gets the same treatment at the end of
            // this method.
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.HitTestingStrategy),
                new BrowsableAttribute(false));
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.HitTesterManager),
                new BrowsableAttribute(false));
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.BitmapManager),
                new BrowsableAttribute(false));

            // This call passes no member name, so the attribute applies to the type itself rather
            // than to one of its properties.
            b.AddCustomAttributes(new ToolboxCategoryAttribute("Dalravia Charts/Series", false));

            // DataSeries is configured by three separate calls, and the attributes build up on the
            // same property. The expandable converter lets its sub-properties be edited inline,
            // the new-item list offers BindableDataSeries, and the category places it under Data.
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.DataSeries),
                                  new TypeConverterAttribute(typeof (ExpandableObjectConverter)));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.DataSeries),
                                  new NewItemTypesAttribute(typeof (BindableDataSeries)));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.DataSeries),
                                  new CategoryAttribute(Properties.Resources.DalraviaData));

            // IsDisplayedOnLegend, LegendItemStyle and LegendItemTemplate share the Legend
            // category, while OffsetProvider stays with DataSeries under Data.
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.IsDisplayedOnLegend),
                                  new CategoryAttribute(Properties.Resources.DalraviaLegend));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.OffsetProvider),
                                  new CategoryAttribute(Properties.Resources.DalraviaData));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.LegendItemStyle),
                                  new CategoryAttribute(Properties.Resources.DalraviaLegend));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.LegendItemTemplate),
                new CategoryAttribute(Properties.Resources.DalraviaLegend));

            // The trackball template and style, together with NormalStyle, make up the Styling
            // category.
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.TrackballTemplate),
                                  new CategoryAttribute(Properties.Resources.DalraviaStyling));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.TrackballStyle),
                                  new CategoryAttribute(Properties.Resources.DalraviaStyling));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.NormalStyle),
                                  new CategoryAttribute(Properties.Resources.DalraviaStyling));

            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesCommonBase>(x => x.Style),
                                  new BrowsableAttribute(false));
        }
    }
}
