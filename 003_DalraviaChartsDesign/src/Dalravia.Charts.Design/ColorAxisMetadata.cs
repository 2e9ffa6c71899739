/*
 * Registers design-time metadata that puts the ColorMap property of ColorAxis in the styling
 * category of the designer's property grid, on top of its generic axis base.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class ColorAxisMetadata : LogicalAxisBaseMetadata<double, System.Windows.Media.Color>
    {
        public ColorAxisMetadata()
        {
            AddCallback(typeof(ColorAxis),
                        b =>
                        b.AddCustomAttributes(Extensions.GetMemberName<ColorAxis>(x => x.ColorMap),
                                              new CategoryAttribute(Properties.Resources.DalraviaStyling)));
        }
    }
}
