/*
 * Places the StyleTemplates property of SimplePalette in the Data category of the designer
 * property grid. The attribute is built in a callback that runs only when the designer requests
 * metadata for SimplePalette.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="SimplePalette"/>.
    /// </summary>
    internal class SimplePaletteMetadata : AttributeTableBuilder
    {
        public SimplePaletteMetadata()
        {
            AddCallback(typeof(SimplePalette), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<SimplePalette>(x => x.StyleTemplates),
                    new CategoryAttribute(Properties.Resources.DalraviaData));
            });
        }
    }
}
