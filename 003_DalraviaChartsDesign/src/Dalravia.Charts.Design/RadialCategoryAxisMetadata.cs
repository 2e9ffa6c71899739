/*
 * Adds designer categories for RadialCategoryAxis on top of the radial-axis metadata, with the
 * type parameter closed as IComparable. The inherited constructor registers the base axis callback
 * first. This constructor then registers a second callback that puts SortOrder and Categories
 * under the data category.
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
    class RadialCategoryAxisMetadata : RadialAxisBaseMetadata<IComparable>
    {
        public RadialCategoryAxisMetadata()
        {
            // The callback is keyed to RadialCategoryAxis itself rather than to
            // RadialAxisBase<IComparable>, so it only adds these two category-specific properties.
            base.AddCallback(
                typeof(RadialCategoryAxis),
                b =>
                {
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialCategoryAxis>(x => x.SortOrder),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<RadialCategoryAxis>(x => x.Categories),
                        new CategoryAttribute(Dalravia.Charts.Design.Properties.Resources.DalraviaData));   
                });
        }
    }
}
