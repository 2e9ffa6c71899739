/*
 * Supplies designer metadata for axis labels. One builder sorts AxisLabel properties into Data and
 * Styling groups and hides four of them from the property grid. A derived builder adds categories
 * for AdditionalLabel's own properties. The base constructor runs first, so an
 * AdditionalLabelMetadata instance holds both callbacks: the AxisLabel one, then the
 * AdditionalLabel one. Each callback runs only when the attribute table is built, not when the
 * builder is created.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Metadata class for <see cref="AxisLabel"/>.
    /// </summary>
    [CLSCompliant(false)]
    class AxisLabelMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisLabelMetadata"/> class.
        /// </summary>
        public AxisLabelMetadata()
        {
            // This callback touches members of AxisLabel only. It is registered whenever this
            // constructor runs, including as the base step of AdditionalLabelMetadata.
            AddCallback(typeof(AxisLabel), b =>
            {
                #region Data Attributes

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.Text),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.FormattedValue),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.FormatString),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.ActualText),
                    new CategoryAttribute(Resources.DalraviaData));

                #endregion

                #region Styling Attributes

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.TextStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.BorderStyle),
                    new CategoryAttribute(Resources.DalraviaStyling));

                #endregion

                #region Additional Attributes

                // FitToAxisSize and the two calculated sizes also go to the Data group, so they
                // stay visible in the property grid, unlike the four members after them.
                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.FitToAxisSize), 
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.CalculatedWidth), 
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.CalculatedHeight), 
                    new CategoryAttribute(Resources.DalraviaData));

                // BrowsableAttribute(false) keeps this property out of the designer's property
                // grid. The property itself still exists and can be set from XAML or code.
                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.ShiftIfInside), 
                    new BrowsableAttribute(false));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.CheckForCollision), 
                    new BrowsableAttribute(false));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.Position), 
                    new BrowsableAttribute(false));

                b.AddCustomAttributes(Extensions.GetMemberName<AxisLabel>(x => x.IsElementHidden),
                    new BrowsableAttribute(false));

                #endregion
            });
        }
    }

    /// <summary>
    /// Metadata class for <see cref="AdditionalLabel"/>.
    /// </summary>
    [CLSCompliant(false)]
    class AdditionalLabelMetadata : AxisLabelMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdditionalLabelMetadata"/> class.
        /// </summary>
        public AdditionalLabelMetadata()
        {
            // A second callback on the same builder targets AdditionalLabel. As a result, one
            // AdditionalLabelMetadata table carries attributes for both AxisLabel and
            // AdditionalLabel.
            AddCallback(typeof(AdditionalLabel), b =>
            {
                b.AddCustomAttributes(Extensions.GetMemberName<AdditionalLabel>(x => x.AxisValue),
                    new CategoryAttribute(Resources.DalraviaData));

                b.AddCustomAttributes(Extensions.GetMemberName<AdditionalLabel>(x => x.Orientation),
                    new CategoryAttribute(Resources.DalraviaData));

                // HideCollidingAxisLabels joins AxisValue and Orientation in the Data group. This
                // callback assigns no Styling category to any AdditionalLabel member.
                b.AddCustomAttributes(Extensions.GetMemberName<AdditionalLabel>(x => x.HideCollidingAxisLabels),
                    new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }

}
