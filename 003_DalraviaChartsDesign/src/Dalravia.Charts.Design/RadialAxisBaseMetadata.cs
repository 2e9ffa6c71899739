/*
 * Registers designer metadata for RadialAxisBase<TComparable> by passing a callback for that type
 * to the inherited AddCallback. The callback attaches a CategoryAttribute to 18 axis properties:
 * 14 go under the localized data category and 4 style properties go under the styling category, so
 * the designer's property grid groups them. Each property name comes from a lambda passed to
 * Extensions.GetMemberName rather than from a string literal, so the compiler checks that the
 * referenced property exists. Derived metadata classes close the type parameter and add their own
 * callbacks after this constructor has run.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Windows.Design.Context;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Dalravia.Charts.Design.Properties;
using System.ComponentModel;


namespace Dalravia.Charts.Design
{
    /// <summary>
    /// The type parameter is carried through to the base metadata class and to
    /// RadialAxisBase&lt;TComparable&gt;, so one metadata class serves every closed radial axis
    /// type.
    /// </summary>
    class RadialAxisBaseMetadata<TComparable> : AxisCommonBaseMetadata<TComparable>
        where TComparable : IComparable
    {
        /// <summary>
        /// C# runs the AxisCommonBaseMetadata constructor before this body, so callbacks registered
        /// there come before this one.
        /// </summary>
        public RadialAxisBaseMetadata()
        {
            // The lambda is only handed over here; the attributes are attached when builder b
            // invokes it, not while this constructor runs.
            base.AddCallback(
                typeof(RadialAxisBase<TComparable>),
                b =>
                {
                    // Each call creates a new CategoryAttribute instance from the resource string;
                    // the geometry and label-placement properties from here to LabelPosition all
                    // go under the data category.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.RenderPositionCalculator), 
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.DrawingMode), 
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.Diameter),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.CentreAreaDiameter),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.CentrePoint),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelDistance),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelPosition),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    // The four style properties, from here through MinorGridlineStyle, go under
                    // the styling resource instead of the data resource.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelLineStyle),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelBorderStyle),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.MajorGridlineStyle),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.MinorGridlineStyle),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaStyling));
                    // The visibility flags return to the data category, so they are listed with
                    // the geometry properties rather than with the styles that they toggle.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.ShowTitle),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.ShowMajorTicks),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.ShowMinorTicks),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.ShowMajorGridlines),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.ShowMinorGridlines),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    // Both label alignment properties also go under the data category, alongside
                    // LabelPosition and LabelDistance.
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelHorizontalAlignment),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialAxisBase<TComparable>>(x => x.LabelVerticalAlignment),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));                   

                });
        }
    }
}
