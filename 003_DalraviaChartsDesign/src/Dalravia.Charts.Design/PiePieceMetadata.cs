/*
 * Registers design-time property categories for PiePiece through a callback on the designer's
 * attribute table. Unlike the PieChart metadata, it adds no default initializer and hides no
 * property. It only assigns each listed property to Data, Styling or Legend, using the category
 * names from Resources. State flags such as IsSelected and IsHighlighted go in Data. The stroke,
 * fill, style and bevel properties go in Styling.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.PropertyEditing;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    class PiePieceMetadata : AttributeTableBuilder
    {
        public PiePieceMetadata()
        {
            // The lambda runs only when the designer requests PiePiece metadata, and every
            // AddCustomAttributes call inside it targets a PiePiece member.
            AddCallback(typeof(PiePiece), b =>
            {
                // Percent and RotationAngle go in Data rather than Styling, so the values that
                // place the piece sit beside its state flags.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.Percent),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.RotationAngle),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.Stroke),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.StrokeThickness),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.Fill),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.NormalStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.SelectedStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));
                // IsSelected is placed under Data, while its visual counterpart SelectedStyle
                // stays under Styling. IsHighlighted and HighlightedStyle are split the same way.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.IsSelected),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.HighlightedStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.IsHighlighted),
                    new CategoryAttribute(Resources.DalraviaData));
                // HighlightingEnabled, IsExploding, AnimationEnabled, AnimationDuration,
                // ShowLabels and LabelStyle match PieChart properties and get the same categories
                // here, so both types group them alike.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.HighlightingEnabled),
                    new CategoryAttribute(Resources.DalraviaData));
                // Both legend item properties share the Legend category, the one PieChart uses for
                // LegendPosition.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.LegendItemStyle),
                    new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.LegendItemTemplate),
                    new CategoryAttribute(Resources.DalraviaLegend));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.IsExploding),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.AnimationEnabled),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.AnimationDuration),
                    new CategoryAttribute(Resources.DalraviaData));
                // ExplodePercent has no PieChart counterpart in this metadata and is kept in Data
                // next to IsExploding.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.ExplodePercent),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.ShowLabels),
                    new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.LabelStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));
                // BevelDepth ends the list under Styling. Any PiePiece property not named here
                // gets no category from this table.
                b.AddCustomAttributes(Extensions.GetMemberName<PiePiece>(x => x.BevelDepth),
                    new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
