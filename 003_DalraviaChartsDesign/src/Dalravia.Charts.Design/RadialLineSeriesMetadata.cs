/*
 * Registers designer metadata for RadialLineSeries on top of the series base metadata. The class
 * derives from RadialChartSeriesBaseMetadata, so the base constructor first queues the
 * RadialChartSeriesBase callback, and this constructor then queues a second one on the same
 * builder. One table built from this instance therefore carries both. The RadialLineSeries
 * callback only assigns property-grid categories: the display toggles and the brush, size,
 * thickness and shape values go to Data, and the three Style properties go to Styling.
 */
namespace Dalravia.Charts.Design
{
    using Microsoft.Windows.Design.Metadata;
    using CategoryAttribute = System.ComponentModel.CategoryAttribute;

    /// <summary>
    /// Provides design time metadata for <see cref="RadialLineSeries"/>
    /// </summary>
    internal class RadialLineSeriesMetadata : RadialChartSeriesBaseMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadialLineSeriesMetadata"/> class.
        /// </summary>
        public RadialLineSeriesMetadata()
        {
            // The lambda runs only when the designer requests attributes for RadialLineSeries. The
            // inherited RadialChartSeriesBase callback stays registered alongside it.
            AddCallback(typeof(RadialLineSeries), b =>
            {
                // Series
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.ShowPoints), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.ShowLine), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.IsPathClosed), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.ShowArea), new CategoryAttribute(Properties.Resources.DalraviaData));

                //// Styling Dalravia Categories
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.LineStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                // LineStyle, PointStyle and AreaStyle together form the Styling group. The
                // individual brushes, sizes and thicknesses that follow go to Data instead.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.AreaStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                // PointFill, PointSize, PointStroke and PointStrokeThickness sit in Data with the
                // other per-series values, not in Styling next to PointStyle.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointFill), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointSize), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointStroke), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.LineStroke), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.LineStrokeThickness), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.AreaFill), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.PointShape), new CategoryAttribute(Properties.Resources.DalraviaData));
                // SelectionHelperLineThickness is filed under Data, matching the other thickness
                // values in this callback.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialLineSeries>(x => x.SelectionHelperLineThickness), new CategoryAttribute(Properties.Resources.DalraviaData));
            });
        }
    }
}
