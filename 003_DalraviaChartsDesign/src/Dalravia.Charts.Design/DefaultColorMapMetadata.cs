/*
 * Puts the ColorMapName property of DefaultColorMap in the styling category of the designer's
 * property grid at design time.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    internal class DefaultColorMapMetadata : AttributeTableBuilder
    {
        public DefaultColorMapMetadata()
        {
            // AddCallback defers this work until the designer asks for the metadata of
            // DefaultColorMap, so nothing is built when the table is constructed.
            AddCallback(typeof (DefaultColorMap), b =>
                                                      {
                                                          b.AddCustomAttributes(
                                                              Extensions.GetMemberName<DefaultColorMap>(x => x.ColorMapName),
                                                              new CategoryAttribute(Properties.Resources.DalraviaStyling));
                                                      });
        }
    }
}
