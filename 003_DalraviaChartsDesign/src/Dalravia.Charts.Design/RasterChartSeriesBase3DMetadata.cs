using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="RasterChartSeriesBase3D{T,TStyle}"/>.
    /// </summary>
    /// <typeparam name="T">The data type of the <see cref="CartesianChartSeriesData"/>.</typeparam>
    /// <typeparam name="TStyle"> The type of the series style.</typeparam>
    internal class RasterChartSeriesBase3DMetadata<T, TStyle> : RasterChartSeriesBaseMetadata<T, TStyle>
    {
        /// <summary>
        /// The base constructors have already added the common raster series callback by this
        /// point, so one instance carries both.
        /// </summary>
        public RasterChartSeriesBase3DMetadata()
        {
            AddCallback(typeof(RasterChartSeriesBase3D<T, TStyle>), RasterChartSeriesBase3DMetadataWrapper);
        }

        private static void RasterChartSeriesBase3DMetadataWrapper(AttributeCallbackBuilder b)
        {
            // ExpandableObjectConverter lets ZAxis be expanded in the property grid so its own
            // properties can be edited in place.
            b.AddCustomAttributes(Extensions.GetMemberName<RasterChartSeriesBase3D<T, TStyle>>(x => x.ZAxis),
                                  new TypeConverterAttribute(typeof (ExpandableObjectConverter)));
        }
    }
}
