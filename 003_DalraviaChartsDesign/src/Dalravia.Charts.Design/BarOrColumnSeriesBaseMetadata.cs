/*
 * Groups the properties of BarOrColumnSeriesBase in the design-time property grid into styling and
 * label categories, and hides one property from the grid. The constructor only queues a callback.
 * The designer invokes it when it needs BarOrColumnSeriesBase metadata, and the callback then
 * attaches attributes to each member by name. The attributes are registered against the base type
 * itself, not against a derived series type.
 */
using System.Windows;
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Holds no fields. Its output is the attribute table that the AttributeTableBuilder base class
    /// assembles from the queued callback.
    /// </summary>
    class BarOrColumnSeriesBaseMetadata : AttributeTableBuilder
    {        
        /// <summary>
        /// The callback has to be added here so it is in place before the base class builds the
        /// table. Nothing inside the lambda runs at construction time.
        /// </summary>
        public BarOrColumnSeriesBaseMetadata()
        {

            // add categories
            AddCallback(typeof(BarOrColumnSeriesBase),
                        b =>
                        {
                            // Member names come from lambdas over BarOrColumnSeriesBase, so the
                            // compiler checks that each property still exists. Bar width fraction,
                            // point style, point stroke, stroke thickness and point fill all go to
                            // Styling.
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.BarWidthFraction),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.PointStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.PointStroke),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.PointStrokeThickness),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.PointFill),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            // The label settings go to Labels together with the ShowDataLabels
                            // switch. These are label style, format string, distance, minimum and
                            // maximum font size, and containment position.
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelFormatString),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelDistance),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelMinFontSize),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelMaxFontSize),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.LabelContainmentPosition),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.ShowDataLabels),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            // Bevel depth, corner radius, palette and styling mode complete the
                            // Styling group.
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.BevelDepth),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.CornerRadius),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.Palette),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.StylingMode),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            // Type gets no category. BrowsableAttribute(false) keeps it out of the
                            // property grid entirely, so it cannot be edited there.
                            b.AddCustomAttributes(Extensions.GetMemberName<BarOrColumnSeriesBase>(x => x.Type),
                                                  new BrowsableAttribute(false));
                        });

        }

    }
}
