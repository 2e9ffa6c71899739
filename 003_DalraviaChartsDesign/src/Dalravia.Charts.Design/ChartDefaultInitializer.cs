using System.Linq.Expressions;
using System.Windows;

using Microsoft.Windows.Design.Model;

namespace Dalravia.Charts.Design
{
    class ChartDefaultInitializer : DefaultInitializer
    {
        public override void InitializeDefaults(ModelItem item)
        {
            // Sets the title of the chart to Chart Title
            item.Properties[Extensions.GetMemberName<Chart>(c => c.Title)].SetValue("Chart Title");

            // Sets the Dimensions of the chart
            item.Properties[Extensions.GetMemberName<Chart>(c => c.Width)].SetValue("400");
            item.Properties[Extensions.GetMemberName<Chart>(c => c.Height)].SetValue("300");

            // Create a chart series for it
            ModelItem chartSeries = ModelFactory.CreateItem(item.Context, typeof(ColumnSeries));

            // Sets up the series
            ModelItem series = ModelFactory.CreateItem(item.Context, typeof(BindableDataSeries));
            chartSeries.Properties[Extensions.GetMemberName<ColumnSeries>(x => x.DataSeries)].SetValue(series);

            string seriesPropertyName = Extensions.GetMemberName<Chart>(x => x.Series);
        }
    }
}
