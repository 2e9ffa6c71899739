/*
 * Supplies designer defaults for a new RadialChart. The chart's Title, Width and Height are set,
 * and then a RadialLineSeries model item is built whose DataSeries is a new BindableDataSeries
 * model item. Both new items are created from the chart item's editing context.
 */
using System.Linq.Expressions;
using Microsoft.Windows.Design.Model;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Default intitializer for the radial chart.
    /// </summary>
    class RadialChartDefaultInitializer : DefaultInitializer
    {
        /// <inheritdoc/>
        public override void InitializeDefaults(ModelItem item)
        {
            // One variable is reused for each lookup, and every name comes from a lambda so that
            // the compiler checks the property exists.
            string propertyName;

            propertyName = Extensions.GetMemberName<RadialChart>(x => x.Title);
            item.Properties[propertyName].SetValue("Radial Chart Title");

            propertyName = Extensions.GetMemberName<RadialChart>(x => x.Width);
            // Width and Height are assigned as the strings "400" and "300" rather than as numbers.
            item.Properties[propertyName].SetValue("400");

            propertyName = Extensions.GetMemberName<RadialChart>(x => x.Height);
            item.Properties[propertyName].SetValue("300");

            // Creating the items with item.Context ties them to the same editing context as the
            // chart item.
            ModelItem radialLineSeriesModel = ModelFactory.CreateItem(item.Context, typeof(RadialLineSeries));
            ModelItem bindableSeries = ModelFactory.CreateItem(item.Context, typeof(BindableDataSeries));

            propertyName = Extensions.GetMemberName<RadialLineSeries>(x => x.DataSeries);
            radialLineSeriesModel.Properties[propertyName].SetValue(bindableSeries);

            propertyName = Extensions.GetMemberName<RadialChart>(x => x.Series);
        }
    }
}
