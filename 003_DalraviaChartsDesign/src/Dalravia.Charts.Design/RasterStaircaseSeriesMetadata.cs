/*
 * Registers design-time metadata for RasterStaircaseSeries so that its step position shows in the
 * property grid.
 */
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;
using System.ComponentModel;
namespace Dalravia.Charts.Design
{
    class RasterStaircaseSeriesMetadata : AttributeTableBuilder
    {
        public RasterStaircaseSeriesMetadata()
            : base()
        {
            AddCallback(typeof(RasterStaircaseSeries), delegate(AttributeCallbackBuilder b)
            {
                // StepPosition is the only property given a category here; it goes under the data
                // category.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterStaircaseSeries>(x => x.StepPosition),
                    new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
