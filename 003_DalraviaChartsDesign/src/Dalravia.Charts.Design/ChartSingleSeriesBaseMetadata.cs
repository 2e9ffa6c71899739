/*
 * Supplies design-time metadata for ChartSingleSeriesBase. The constructor registers a callback
 * that the designer runs for that type, and the callback attaches attributes to its properties by
 * name. SelectedItems is hidden from the property window. The other listed properties are grouped
 * under one of two localized categories, Data or Styling, whose display text comes from the
 * project resources.
 */
using System.Windows;
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Only records callbacks; none of these attributes takes effect until the designer builds the
    /// attribute table.
    /// </summary>
    internal class ChartSingleSeriesBaseMetadata : AttributeTableBuilder
    {
        public ChartSingleSeriesBaseMetadata()
        {
            AddCallback(typeof(ChartSingleSeriesBase),
              b =>
              {
                  // BrowsableAttribute(false) removes SelectedItems from the property window
                  // without changing the property itself.
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.SelectedItems),
                    new BrowsableAttribute(false));
                  
                  //Data
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.HighlightingEnabled), new CategoryAttribute(Properties.Resources.DalraviaData));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.IsHighlighted), new CategoryAttribute(Properties.Resources.DalraviaData));
                  // The two style properties go to Styling even though they sit among Data
                  // entries, so the designer shows them apart from the highlighting and selection
                  // settings.
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.HighlightedStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.IsSelected), new CategoryAttribute(Properties.Resources.DalraviaData));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.SelectionMode), new CategoryAttribute(Properties.Resources.DalraviaData));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.SelectedItem), new CategoryAttribute(Properties.Resources.DalraviaData));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.SelectedStyle), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                  b.AddCustomAttributes(Extensions.GetMemberName<ChartSingleSeriesBase>(x => x.HandleSelectionClick), new CategoryAttribute(Properties.Resources.DalraviaData));

              });

        }
    }
}
