/*
 * Groups the SuggestedPointWidth and Series properties of TemplatedPoint under the data heading of
 * the designer's property grid. It does this through a callback the AttributeTableBuilder base
 * runs when that type's metadata is requested.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class TemplatedPointMetadata : AttributeTableBuilder
    {
        public TemplatedPointMetadata()
        {
            AddCallback(typeof(TemplatedPoint), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedPoint>(x => x.SuggestedPointWidth), new CategoryAttribute(Resources.DalraviaData));
                // No BrowsableAttribute is added here, so Series stays visible in the grid beside
                // SuggestedPointWidth.
                b.AddCustomAttributes(Extensions.GetMemberName<TemplatedPoint>(x => x.Series), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
