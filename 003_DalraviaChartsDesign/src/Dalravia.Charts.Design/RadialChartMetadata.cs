/*
 * Registers WPF designer metadata for RadialChart, which groups, expands and restricts its
 * properties in the property grid. The constructor queues one callback with AddCallback, and the
 * designer runs it when it builds the attribute table for RadialChart. Each AddCustomAttributes
 * call inside names a member, either through Extensions.GetMemberName or, for Series, by a literal
 * string, and attaches attributes to it. Calls on the same member add up, so XAxis and YAxis each
 * end up with a converter, two new-item types and a category.
 */
namespace Dalravia.Charts.Design
{
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design.Features;
    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.PropertyEditing;
    using TypeConverterAttribute = System.ComponentModel.TypeConverterAttribute;
    using CategoryAttribute = System.ComponentModel.CategoryAttribute;
    using System;

    /// <summary>
    /// Provides design time metadata for <see cref="RadialChart"/> control
    /// </summary>
    internal class RadialChartMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadialChartMetadata"/> class.
        /// </summary>
        public RadialChartMetadata()
        {
            // The lambda does not run here. AddCallback stores it, and the designer invokes it
            // with builder b when RadialChart's attributes are requested.
            AddCallback(typeof(RadialChart), b => 
            {
                // Expandable Axis
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.XAxis), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
                // ExpandableObjectConverter lets the property grid unfold the axis object into its
                // own sub-properties instead of showing it as a single value.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.YAxis), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
                
                // Axis restricted to RadialAxis
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.XAxis), new NewItemTypesAttribute(typeof(RadialCategoryAxis)), new NewItemTypesAttribute(typeof(RadialLinearAxis)));
                // Each type gets its own NewItemTypesAttribute, so the designer offers both
                // RadialCategoryAxis and RadialLinearAxis when a new axis value is created.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.YAxis), new NewItemTypesAttribute(typeof(RadialCategoryAxis)), new NewItemTypesAttribute(typeof(RadialLinearAxis)));
                
                // Dalravia Categories Axis
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.XAxis), new CategoryAttribute(Properties.Resources.DalraviaAxes));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.YAxis), new CategoryAttribute(Properties.Resources.DalraviaAxes));

                // Dalravia Categories Data
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.DrawingMode), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.CentreAreaDiameter), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.XLabelsDistance), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.YLabelsDistance), new CategoryAttribute(Properties.Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.YLabelsPosition), new CategoryAttribute(Properties.Resources.DalraviaData));

                // Dalravia Categories Legend
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.LegendPosition), new CategoryAttribute(Properties.Resources.DalraviaLegend));

                // Dalravia Categories Styling
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.PlotAreaPadding), new CategoryAttribute(Properties.Resources.DalraviaStyling));
                
                // Series Configuration
                b.AddCustomAttributes("Series", new CategoryAttribute(Properties.Resources.DalraviaData));
                // This line names Series through a lambda, which the compiler checks. The lines
                // around it use the literal "Series", which is matched by name only and must be
                // kept in step with the property name by hand.
                b.AddCustomAttributes(Extensions.GetMemberName<RadialChart>(x => x.Series), new NewItemTypesAttribute(typeof(RadialLineSeries)));
                b.AddCustomAttributes("Series", new AlternateContentPropertyAttribute());

                // Attribute table
                b.AddCustomAttributes(new FeatureAttribute(typeof(RadialChartDefaultInitializer)));
            });
        }
    }
}
