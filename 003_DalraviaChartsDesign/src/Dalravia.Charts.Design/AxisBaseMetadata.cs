/*
 * Attaches designer property-grid categories to the properties of the generic axis base type, so a
 * design surface groups them under the localized Data and Styling headings taken from the
 * resources. The constructor first runs the inherited constructor, then queues one callback on the
 * attribute table builder. The builder runs that callback later, not during construction, handing
 * it an attribute builder for AxisBase<TComparable>, and each call inside tags one property by
 * name. Derived metadata classes reach this constructor through their own base() chains, so one
 * derived instance carries these registrations as well as its own.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// TComparable is fixed by subclasses: double for numeric axes, DateTime for date-time axes,
    /// and IComparable itself for category axes.
    /// </summary>
    internal class AxisBaseMetadata<TComparable> : AxisCommonBaseMetadata<TComparable>
        where TComparable : System.IComparable
    {
        public AxisBaseMetadata() : base()
        {
            // The callback is keyed on the closed generic type, so AxisBase<double> and
            // AxisBase<DateTime> are separate Type objects, each with its own registration.
            base.AddCallback(typeof(AxisBase<TComparable>), b =>
                {
                    // Each property is named through a lambda instead of a string literal, so
                    // renaming a property on AxisBase breaks compilation here instead of silently
                    // dropping its category.
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.AutoScaleToVisibleData), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.Zoom), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.LabelAngle), new CategoryAttribute(Resources.DalraviaData));
					b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.LabelCollisionDetectionMode), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.LabelPosition), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.AdditionalLabels), new CategoryAttribute(Resources.DalraviaData));
                    // Only these three style properties go under the Styling category. The
                    // matching Show* switches below stay under Data, so a style and its on/off
                    // switch appear in different groups.
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.MajorGridlineStyle), new CategoryAttribute(Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.MinorGridlineStyle), new CategoryAttribute(Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.GridStripeStyle), new CategoryAttribute(Resources.DalraviaStyling));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowMajorTicks), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowMinorTicks), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowAdditionalLabels), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowMajorGridlines), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowMinorGridlines), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ShowGridStripes), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.IsAutoMarginEnabled), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.IsLabelOverflowAllowed), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.LabelTickAlignment), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.RenderingEnabled), new CategoryAttribute(Resources.DalraviaData));
					b.AddCustomAttributes(Extensions.GetMemberName<AxisBase<TComparable>>(x => x.ReverseAxis), new CategoryAttribute(Resources.DalraviaData));
                });
        }
    }
}
