/*
 * Gives a newly placed PieChart its designer defaults: a title, a 400 by 300 size and a new
 * BindableDataSeries, each written through the chart's model item.
 */
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Windows.Design.Model;

namespace Dalravia.Charts.Design
{
    class PieChartDefaultInitializer : DefaultInitializer
    {
        public override void InitializeDefaults(ModelItem item)
        {
            string name;
            name = Extensions.GetMemberName<PieChart>(x => x.Title);
            item.Properties[name].SetValue(@"Pie Chart Title");

            name = Extensions.GetMemberName<PieChart>(x => x.Width);
            item.Properties[name].SetValue(@"400");

            name = Extensions.GetMemberName<PieChart>(x => x.Height);
            item.Properties[name].SetValue(@"300");

            // The series item is built from the chart item's Context so that both belong to the
            // same design-time editing context.
            ModelItem dataSeriesItem = ModelFactory.CreateItem(item.Context, typeof(BindableDataSeries));

            name = Extensions.GetMemberName<PieChart>(x => x.DataSeries);
            item.Properties[name].SetValue(dataSeriesItem);
        }
    }
}
