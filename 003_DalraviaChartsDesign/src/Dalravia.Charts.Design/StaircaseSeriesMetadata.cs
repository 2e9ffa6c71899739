/*
 * Puts the StepPosition property of StaircaseSeries under the data heading of the designer's
 * property grid. This is the only attribute the builder's callback adds.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class StaircaseSeriesMetadata : AttributeTableBuilder
    {
        public StaircaseSeriesMetadata()
        {
            AddCallback(typeof(StaircaseSeries), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<StaircaseSeries>(x => x.StepPosition), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
