using System;
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="LogicalAxisBase{TComparable,TLogical}"/>.
    /// </summary>
    /// <typeparam name="TComparable">An <see cref="IComparable"/> type used by the <see cref="IScale"/>.</typeparam>
    /// <typeparam name="TLogical">Logical type of the <see cref="IAxis"/> values, for example: <see cref="DateTime"/>.</typeparam>
    internal class LogicalAxisBaseMetadata<TComparable, TLogical> : AttributeTableBuilder where TComparable : IComparable
    {
        /// <summary>
        /// Registers the callback for one closed generic type only, so each TComparable/TLogical
        /// pair needs its own builder instance or subclass before these attributes reach that axis
        /// type.
        /// </summary>
        public LogicalAxisBaseMetadata()
        {
            AddCallback(typeof(LogicalAxisBase<TComparable, TLogical>), b =>
            {
                // All three axis properties share the Data category so the property grid groups
                // them together. Naming the member through a lambda means renaming the property
                // breaks the build here.
                b.AddCustomAttributes(Extensions.GetMemberName<LogicalAxisBase<TComparable, TLogical>>(x => x.AutoScaleToVisibleData),
                    new CategoryAttribute(Properties.Resources.DalraviaData));
                
                b.AddCustomAttributes(Extensions.GetMemberName<LogicalAxisBase<TComparable, TLogical>>(x => x.Zoom),
                    new CategoryAttribute(Properties.Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<LogicalAxisBase<TComparable, TLogical>>(x => x.Range),
                    new CategoryAttribute(Properties.Resources.DalraviaData));
            });
        }
    }
}
