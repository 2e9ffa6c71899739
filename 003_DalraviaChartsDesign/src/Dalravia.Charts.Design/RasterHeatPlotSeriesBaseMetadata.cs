/*
 * Sets up designer metadata for the ZAxis of RasterHeatPlotSeriesBase<TStyle>, placing it in the
 * Axes category and offering ColorAxis as the type to create. The inherited 3D builder is closed
 * over CartesianPoint and HeatPlotSeriesStyle. Its callbacks therefore target that closed type,
 * including the expandable converter on ZAxis, whatever TStyle is.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using Dalravia.Charts.Compatibility;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="RasterHeatPlotSeriesBase{TStyle}"/>.
    /// </summary>
    /// <typeparam name="TStyle">The type of the series style.</typeparam>
    internal class RasterHeatPlotSeriesBaseMetadata<TStyle> : RasterChartSeriesBase3DMetadata<CartesianPoint, HeatPlotSeriesStyle>
    {
        public RasterHeatPlotSeriesBaseMetadata()
        {
            AddCallback(typeof(RasterHeatPlotSeriesBase<TStyle>), RasterHeatPlotSeriesBaseMetadataWrapper);
        }

        private static void RasterHeatPlotSeriesBaseMetadataWrapper(AttributeCallbackBuilder b)
        {
            b.AddCustomAttributes(Extensions.GetMemberName<RasterHeatPlotSeriesBase<TStyle>>(x => x.ZAxis),
                                  new CategoryAttribute(Properties.Resources.DalraviaAxes), new NewItemTypesAttribute(typeof(ColorAxis)));
        }
    }
}
