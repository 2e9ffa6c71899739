/*
 * Places five RulerRectangle properties, each with a name ending in Style, into the single
 * category named by the DalraviaStyling resource. One callback, registered in the constructor,
 * does the work when the designer requests RulerRectangle's attributes. Unlike the other builders
 * here, this one puts no member under DalraviaData.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using System.Linq.Expressions;
using Dalravia.Charts.Design.Properties;
using System.Windows;

namespace Dalravia.Charts.Design
{
    internal class RulerRectangleMetadata : AttributeTableBuilder
    {
        public RulerRectangleMetadata()
        {
            // The parameter b is the per-type builder supplied when the callback runs. Each member
            // name passed to it is written as x => x.Member, so the compiler checks it against
            // RulerRectangle.
            AddCallback(
                typeof(RulerRectangle),
                b =>
                {
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerRectangle>(x => x.BorderStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerRectangle>(x => x.RangeLabelStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerRectangle>(x => x.SizeLabelStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerRectangle>(x => x.LabelBorderStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<RulerRectangle>(x => x.LineStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));
                });
        }
    }
}
