/*
 * Places all six Crosshair properties under the localised data category of the design-time
 * property grid. These are the X and Y positions, the XValue and YValue values, and their
 * formatted forms. A single callback registered for Crosshair makes one AddCustomAttributes call
 * per property. Each call names its property through a typed lambda, so a renamed property fails
 * to compile here instead of silently losing its category.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using System;

namespace Dalravia.Charts.Design
{
    internal class CrosshairMetadata : AttributeTableBuilder
    {
        public CrosshairMetadata()
        {
            
            base.AddCallback(typeof(Crosshair), delegate(AttributeCallbackBuilder b)
            {
                // Every property here shares one category, so nothing on Crosshair goes under
                // styling, unlike the label settings of CrosshairBehaviour.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.X)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.Y)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.XValue)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.YValue)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                // The formatted values sit in data next to the raw XValue and YValue, so the grid
                // shows both forms of each value in one group.
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.FormattedXValue)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<Crosshair, object>>)(x => x.FormattedYValue)).GetMemberName<Crosshair>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
            });
        }
    }
}
