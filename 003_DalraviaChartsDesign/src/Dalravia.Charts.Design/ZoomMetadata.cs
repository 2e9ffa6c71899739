/*
 * Groups the Scale and Offset properties of Zoom in the data category of the designer's property
 * grid, through one callback run when Zoom's metadata is requested.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class ZoomMetadata : AttributeTableBuilder
    {
        public ZoomMetadata()
        {
            AddCallback(typeof(Zoom), b => {
                // Each property gets its own AddCustomAttributes call and its own
                // CategoryAttribute.
                b.AddCustomAttributes(Extensions.GetMemberName<Zoom>(x => x.Scale),
                                      new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<Zoom>(x => x.Offset),
                                      new CategoryAttribute(Properties.Resources.DalraviaData));
            });
        }
    }
}
