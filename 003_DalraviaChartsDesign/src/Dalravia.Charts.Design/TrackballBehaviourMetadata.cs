/*
 * Puts three TrackballBehaviour properties under the designer category named by the DalraviaData
 * resource: the tracking mode, the snap mode and the flag that hides trackballs when the pointer
 * leaves. Registration goes through one callback added in the constructor, which runs only when
 * the designer needs this type's attributes.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using System.Linq.Expressions;
using System.Windows;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    internal class TrackballBehaviourMetadata : AttributeTableBuilder
    {
        public TrackballBehaviourMetadata()
        {
            AddCallback(
                typeof(TrackballBehaviour),
                b =>
                {
                    // To categorize another property, add one more call of this form inside the
                    // callback.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<TrackballBehaviour>(x => x.TrackingMode),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<TrackballBehaviour>(x => x.SnapMode),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<TrackballBehaviour>(x => x.HideTrackballsOnPointerLeave),
                        new CategoryAttribute(
                            Resources.DalraviaData));
                });
        }
    }
}
