/*
 * Places the Tension property of SplineSeries under the data heading of the designer's property
 * grid. It does this through a callback that the AttributeTableBuilder base runs when that type's
 * metadata is needed.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class SplineSeriesMetadata : AttributeTableBuilder
    {
        public SplineSeriesMetadata()
        {
            AddCallback(typeof(SplineSeries), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<SplineSeries>(x => x.Tension), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
