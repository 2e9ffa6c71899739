/*
 * Configures how the designer edits a series' XAxis and YAxis. Each axis is expandable in the
 * property window, offers four axis types to create, and is listed under the axes category. The
 * three calls per axis add attributes to the same member rather than replacing earlier ones.
 */
namespace Dalravia.Charts.Design {
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Windows.Design;
    using Microsoft.Windows.Design.Metadata;
    using Microsoft.Windows.Design.PropertyEditing;
    using Dalravia.Charts;

    class ChartSeriesBaseMetadata : AttributeTableBuilder {

        public ChartSeriesBaseMetadata() {
            AddCallback(typeof(ChartSeriesBase), b => {
				// ExpandableObjectConverter lets the assigned axis object be opened in place so
				// its own properties can be edited.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.XAxis), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.YAxis), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));

				// These four types form the list the designer offers when a new axis value is
				// created, so an axis class left out here cannot be picked from that list.
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.XAxis), new NewItemTypesAttribute(typeof(CategoryAxis)), new NewItemTypesAttribute(typeof(LinearAxis)), new NewItemTypesAttribute(typeof(LogarithmicAxis)), new NewItemTypesAttribute(typeof(DateTimeAxis)));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.YAxis), new NewItemTypesAttribute(typeof(CategoryAxis)), new NewItemTypesAttribute(typeof(LinearAxis)), new NewItemTypesAttribute(typeof(LogarithmicAxis)), new NewItemTypesAttribute(typeof(DateTimeAxis)));

				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.XAxis), new CategoryAttribute(Properties.Resources.DalraviaAxes));
				b.AddCustomAttributes(Extensions.GetMemberName<ChartSeriesBase>(x => x.YAxis), new CategoryAttribute(Properties.Resources.DalraviaAxes));

            });
        }
    }
}
