/*
 * Puts the XAxis and YAxis properties of BehaviourWithAxesBase under the localised data category
 * of the design-time property grid. This happens through a callback that the attribute table runs
 * for that type.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using System;

namespace Dalravia.Charts.Design
{
    internal class BehaviourWithAxesBaseMetadata : AttributeTableBuilder
    {
        public BehaviourWithAxesBaseMetadata()
        {
            
            // AddCallback hands this delegate to the builder instead of running it here. The
            // attributes are applied when the designer asks for metadata on BehaviourWithAxesBase.
            base.AddCallback(typeof(BehaviourWithAxesBase), delegate(AttributeCallbackBuilder b)
            {
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourWithAxesBase, object>>)(x => x.XAxis)).GetMemberName<BehaviourWithAxesBase>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourWithAxesBase, object>>)(x => x.YAxis)).GetMemberName<BehaviourWithAxesBase>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
            });
        }
    }
}
