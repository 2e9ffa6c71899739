/*
 * Sets the design-time attributes for BehaviourManager. Behaviours and AllowMultipleEnabled both
 * go under the localised data category. Behaviours also receives the item types a collection
 * editor may add, an expandable type converter and the alternate content marker. Behaviours is
 * named in four separate AddCustomAttributes calls, and each call's attributes attach to that same
 * property.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design.PropertyEditing;
using System;

namespace Dalravia.Charts.Design
{
    internal class BehaviourManagerMetadata : AttributeTableBuilder
    {
        public BehaviourManagerMetadata()
        {
            base.AddCallback(typeof(BehaviourManager), delegate(AttributeCallbackBuilder b)
            {
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourManager, object>>)(x => x.Behaviours)).GetMemberName<BehaviourManager>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                // Each NewItemTypesAttribute lists one type the designer may offer when adding an
                // item to Behaviours. A behaviour type appears in that list only if it has its own
                // entry here.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourManager, object>>)(x => x.Behaviours)).GetMemberName<BehaviourManager>(), new Attribute[]
			{
				new NewItemTypesAttribute(typeof(BehaviourManager)),
				new NewItemTypesAttribute(typeof(CrosshairBehaviour)),
				new NewItemTypesAttribute(typeof(PanBehaviour)),
				new NewItemTypesAttribute(typeof(TrackballBehaviour)),
				new NewItemTypesAttribute(typeof(ZoomBehaviour))
			});
                // ExpandableObjectConverter lets the property grid expand Behaviours in place to
                // show the members of its value.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourManager, object>>)(x => x.Behaviours)).GetMemberName<BehaviourManager>(), new Attribute[]
			{
				new TypeConverterAttribute(typeof(ExpandableObjectConverter))
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourManager, object>>)(x => x.AllowMultipleEnabled)).GetMemberName<BehaviourManager>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                // Marks Behaviours with AlternateContentPropertyAttribute from the
                // property-editing namespace imported above. This adds a fourth set of attributes
                // to the same property, alongside the category, item types and converter.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<BehaviourManager, object>>)(x => x.Behaviours)).GetMemberName<BehaviourManager>(), new Attribute[]
			{
				new AlternateContentPropertyAttribute()
			});
            });
        }
    }
}
