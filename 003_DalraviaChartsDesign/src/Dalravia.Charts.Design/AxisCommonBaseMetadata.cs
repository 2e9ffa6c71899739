/*
 * Registers Visual Studio/Blend designer metadata for the generic axis base type. The constructor
 * only queues one callback. When the attribute table is built, that callback puts the type in a
 * toolbox category and sorts its properties into the Data or Styling groups of the property grid.
 * Both group names are read from localized resource strings.
 */
using System;
using System.ComponentModel;

using System.Linq.Expressions;
using System.Windows;
using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    [CLSCompliant(false)]
    class AxisCommonBaseMetadata<TComparable> : AttributeTableBuilder where TComparable : IComparable
    {
        public AxisCommonBaseMetadata()
        {
            // The target is the closed generic type for this instance's TComparable. Each type
            // argument used in the designer therefore needs its own builder, and attributes added
            // here do not reach AxisCommonBase with any other type argument.
            AddCallback(typeof(AxisCommonBase<TComparable>), b =>
            {
                b.AddCustomAttributes(new ToolboxCategoryAttribute("Dalravia Charts/Axes"));

                #region Data Attributes

                // The property is chosen through a lambda, so the compiler checks that it exists.
                // The returned name then picks which member receives the attribute, and every call
                // below follows the same pattern.
                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.Range),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.Title),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.LabelFormatString),
                    new CategoryAttribute(Resources.DalraviaData));
                #endregion

                #region Styling Attributes

                // All five style properties get the Styling category, so the property grid shows
                // them in their own group apart from the Data members.
                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.LabelStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.TitleStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.MajorTickStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.MinorTickStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.AxisLineStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                #endregion

                #region Miscellaneous Attributes

                // These four properties sit in the miscellaneous region but are given the same
                // Data category as Range and Title, so they appear in that group in the property
                // grid.
                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.ShowAxis),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.ShowLabels),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.MajorTickInterval),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisCommonBase<TComparable>>(x => x.MinorTickInterval),
                    new CategoryAttribute(Resources.DalraviaData));

                #endregion
            });
        }

    }
}
