/*
 * Groups the listed BandSeries properties into categories in the design-time property grid, so
 * that its data, styling and label settings appear together. The constructor registers one
 * callback with the attribute table builder. The designer runs that callback only when it needs
 * metadata for BandSeries, and the callback then attaches a CategoryAttribute to each property by
 * name. Category captions are read from the project resources, so the group titles come from the
 * resource file and are not fixed in code.
 */
using System.Windows;
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Holds no state of its own. All its work is the callback queued in the constructor, and the
    /// AttributeTableBuilder base class builds the attribute table from it.
    /// </summary>
    class BandSeriesMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Registration has to happen here, before the base class builds its table. The lambda body
        /// does not run now; it waits until the designer asks for the attributes of BandSeries.
        /// </summary>
        public BandSeriesMetadata()
        {

            // add categories
            AddCallback(typeof(BandSeries),
                        b =>
                        {
                            // add category for all properties
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.ShowLines),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.ShowArea),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                            // The upper and lower lines are tagged in matching sets. Each line's
                            // style, stroke brush and stroke thickness go to Styling, while its
                            // label style goes to Labels.
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.UpperLineStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.UpperLabelStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.UpperLineStroke),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.UpperLineStrokeThickness),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LowerLineStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LowerLabelStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LowerLineStroke),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LowerLineStrokeThickness),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            // The style and fill of both the normal area and the inverted area go
                            // to Styling. A BandSeries property with no entry in this callback
                            // gets no category from this table.
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.AreaStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.AreaFill),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.InvertedAreaStyle),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.InvertedAreaFill),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                            // Label distance, format string, the ShowDataLabels switch and label
                            // position all share the Labels group.
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LabelDistance),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LabelFormatString),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.ShowDataLabels),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.LabelPosition),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaLabels));
                            // SelectionHelperLineThickness is placed in Data, not in Styling with
                            // the other thickness properties.
                            b.AddCustomAttributes(Extensions.GetMemberName<BandSeries>(x => x.SelectionHelperLineThickness),
                                                  new CategoryAttribute(global::Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                        });

        }
    }
}
