/*
 * Puts the IsEnabled and Tag properties of BehaviourBase under the localised data category of the
 * design-time property grid. It does this through a callback that the attribute table runs for
 * that type.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using System;

namespace Dalravia.Charts.Design
{
    internal class BehaviourBaseMetadata : AttributeTableBuilder
    {
        public BehaviourBaseMetadata()
        {
            
            base.AddCallback(typeof(BehaviourBase), delegate(AttributeCallbackBuilder b)
            {
                // The cast gives the lambda a delegate type, since a bare lambda has none and
                // GetMemberName cannot be called on it otherwise. Naming the property this way
                // also means the compiler checks that IsEnabled exists.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourBase, object>>)(x => x.IsEnabled)).GetMemberName<BehaviourBase>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourBase, object>>)(x => x.Tag)).GetMemberName<BehaviourBase>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
            });
        }
    }
}
