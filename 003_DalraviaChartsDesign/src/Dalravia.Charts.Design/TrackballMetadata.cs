/*
 * Groups five Trackball properties for the designer: TrackballStyle under the DalraviaStyling
 * category, and CurrentPoint, Series, RenderPoint and AutoRotate under DalraviaData. The
 * constructor registers one callback for the Trackball type. When the designer builds that type's
 * attributes, the callback pairs each lambda-chosen member name with a new CategoryAttribute.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using System.Linq.Expressions;
using System.Windows;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    internal class TrackballMetadata : AttributeTableBuilder
    {
        public TrackballMetadata()
        {
            AddCallback(
                typeof(Trackball),
                b =>
                {
                    // TrackballStyle is the only member of this type given the styling resource,
                    // so a categorized grid shows it apart from the other four.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<Trackball>(x => x.TrackballStyle),
                        new CategoryAttribute(
                            Resources.DalraviaStyling));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<Trackball>(x => x.CurrentPoint),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<Trackball>(x => x.Series),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<Trackball>(x => x.RenderPoint),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<Trackball>(x => x.AutoRotate),
                        new CategoryAttribute(
                            Resources.DalraviaData));
                });
        }
    }
}
