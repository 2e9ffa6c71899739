using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="RasterChartSeriesBase{T,TStyle}"/>.
    /// </summary>
    /// <typeparam name="T">The data type of the <see cref="RasterChartSeriesData{T}"/>.</typeparam>
    /// <typeparam name="TStyle">The type of the series style.</typeparam>
    internal class RasterChartSeriesBaseMetadata<T, TStyle> : RasterChartSeriesCommonBaseMetadata
    {}
}
