/*
 * Puts the ThemeUri property of Theme in the data category, not the styling one, of the designer's
 * property grid, through a callback on Theme.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class ThemeMetadata : AttributeTableBuilder
    {
        public ThemeMetadata()
        {
            AddCallback(typeof(Theme), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<Theme>(x => x.ThemeUri),
                                      new CategoryAttribute(Properties.Resources.DalraviaData));
            });
        }
    }
}
