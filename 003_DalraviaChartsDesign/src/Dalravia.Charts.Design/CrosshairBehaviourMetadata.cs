/*
 * Sorts the properties of CrosshairBehaviour into two localised property-grid categories at design
 * time. The crosshair's own style and template go under styling, as does every X and Y axis label
 * setting, including the format strings. Only ShowAxisLabels and HideCollidingAxisLabels go under
 * data. One callback is registered for the type, and each property gets its own
 * AddCustomAttributes call.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using System;

namespace Dalravia.Charts.Design
{
    internal class CrosshairBehaviourMetadata : AttributeTableBuilder
    {
        public CrosshairBehaviourMetadata()
        {
            
            base.AddCallback(typeof(CrosshairBehaviour), delegate(AttributeCallbackBuilder b)
            {
                // CrosshairStyle and CrosshairTemplate share the styling category with the label
                // settings below, so the grid groups all visual settings together.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.CrosshairStyle)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.CrosshairTemplate)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                // ShowAxisLabels and HideCollidingAxisLabels are the only properties in this
                // callback that go under data rather than styling.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.ShowAxisLabels)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.HideCollidingAxisLabels)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                // The six X axis label entries here and the six Y axis label entries after them
                // follow the same order and category. A label property added for one axis needs a
                // matching call for the other, or the two groups stop matching in the grid.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelTemplate)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelBorderStyle)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelTextStyle)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                // The format string goes under styling, not data, so it sits beside the label
                // template and alignment settings.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelFormatString)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                // Horizontal and vertical alignment are registered as separate properties, each
                // with its own styling category entry.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelHorizontalAlignment)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.XAxisLabelVerticalAlignment)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                // This starts the Y axis label block, which has the same six properties and the
                // same styling category as the X block above.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelTemplate)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelBorderStyle)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelTextStyle)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelFormatString)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelHorizontalAlignment)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
                // This is the last entry of the callback. A CrosshairBehaviour property not named
                // here gets no category from this builder.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<CrosshairBehaviour, object>>)(x => x.YAxisLabelVerticalAlignment)).GetMemberName<CrosshairBehaviour>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaStyling)
			});
            });
        }
    }
}
