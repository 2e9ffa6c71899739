/*
 * Adds the localised data category to the LogarithmicBase property of LogarithmicAxis at design
 * time.
 */
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;
using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design.PropertyEditing;
using System;

namespace Dalravia.Charts.Design
{
    internal class LogarithmicAxisMetadata : NumericAxisBaseMetadata
    {
        /// <summary>
        /// The NumericAxisBaseMetadata constructor runs before this body, so any callbacks it adds
        /// to this builder come before the LogarithmicAxis one.
        /// </summary>
        public LogarithmicAxisMetadata()
        {
            
            base.AddCallback(typeof(LogarithmicAxis), delegate(AttributeCallbackBuilder b)
            {
                b.AddCustomAttributes(((System.Linq.Expressions.Expression<System.Func<LogarithmicAxis, object>>)(x => x.LogarithmicBase)).GetMemberName<LogarithmicAxis>(), new Attribute[]
			{
				new CategoryAttribute(Resources.DalraviaData)
			});
            });
        }
    }
}
