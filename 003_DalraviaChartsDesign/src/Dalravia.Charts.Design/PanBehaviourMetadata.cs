/*
 * Tags seven PanBehaviour properties with a designer category so that a visual designer's property
 * grid shows them under one heading. The constructor registers a single callback for the
 * PanBehaviour type. Each call inside it pairs a member name, taken from a lambda rather than a
 * string literal, with a CategoryAttribute whose text comes from the DalraviaData resource.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using System.Linq.Expressions;
using Dalravia.Charts.Design.Properties;
using System.Windows;

namespace Dalravia.Charts.Design
{
    internal class PanBehaviourMetadata : AttributeTableBuilder
    {
        public PanBehaviourMetadata()
        {
            // The lambda is registered here, not run. The designer metadata builder calls it with
            // a per-type attribute builder when PanBehaviour's attributes are needed, so the
            // resource lookups also happen at that point.
            AddCallback(
                typeof(PanBehaviour),
                b =>
                {
                    // The member is named through x => x.XPanEnabled, so renaming or removing the
                    // property stops this line from compiling instead of leaving a stale name
                    // behind.
                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.XPanEnabled),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.YPanEnabled),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.PanCursor),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.PanAvailableCursor),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.DisableAxisRendering),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.SetAxisRangeOnPanEnded),
                        new CategoryAttribute(
                            Resources.DalraviaData));

                    b.AddCustomAttributes(
                        Extensions.GetMemberName<PanBehaviour>(x => x.AllowPanBeyondData),
                        new CategoryAttribute(
                            Resources.DalraviaData));
                });
        }
    }
}
