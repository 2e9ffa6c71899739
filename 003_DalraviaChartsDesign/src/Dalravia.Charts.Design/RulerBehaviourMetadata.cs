/*
 * Assigns designer categories to sixteen RulerBehaviour properties under two resource-backed
 * headings. The four label format strings, RulerRectangleStyle and the per-axis label switches go
 * under DalraviaStyling. Snapping, the general label switches, zoom scaling, resizing and the two
 * per-axis measure switches go under DalraviaData. One callback, registered for RulerBehaviour in
 * the constructor, does all the work, and each entry ties a lambda-selected member name to a new
 * CategoryAttribute.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using System.Linq.Expressions;
using Dalravia.Charts.Design.Properties;
using System.Windows;

namespace Dalravia.Charts.Design
{
    internal class RulerBehaviourMetadata : AttributeTableBuilder
    {
        public RulerBehaviourMetadata()
        {
            // Resources.DalraviaStyling and Resources.DalraviaData are read inside this lambda.
            // They are therefore fetched when the designer asks for RulerBehaviour's attributes,
            // not when this builder is constructed.
            AddCallback(
                typeof(RulerBehaviour),
                b =>
                {
                    // The category text is the value of the DalraviaStyling resource. Every member
                    // given that resource shares one group, and changing the resource value
                    // renames the group for all of them at once.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.XAxisRangeLabelFormatString),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.XAxisSizeLabelFormatString),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.YAxisRangeLabelFormatString),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.YAxisSizeLabelFormatString),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.SnapToPoints),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    // ShowRangeLabels and ShowSizeLabels are placed under data, whereas
                    // ShowXRangeLabels, ShowXSizeLabel, ShowYRangeLabels and ShowYSizeLabel
                    // further down are placed under styling. Moving any one of them only means
                    // changing its resource reference.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowRangeLabels),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowSizeLabels),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ScaleWithZoom),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.AllowResize),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.RulerRectangleStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.MeasureOnXAxisEnabled),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowXRangeLabels),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowXSizeLabel),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    // This block mirrors the X block above: the Y measure switch goes under data,
                    // and its two label switches go under styling.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.MeasureOnYAxisEnabled),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowYRangeLabels),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerBehaviour>(x => x.ShowYSizeLabel),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));
                });
        }
    }
}
