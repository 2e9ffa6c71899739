using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.PropertyEditing;
using Dalravia.Charts.Design.Properties;
using System.ComponentModel;
using System.Windows;

namespace Dalravia.Charts.Design
{
    internal class ChartMetadata : AttributeTableBuilder
    {
        static AttributeCallback myCallback;

        public ChartMetadata()
            : base()
        {
            AddCallback(typeof(Chart), s => EditorAttributes(s));
        }

        private static void EditorAttributes(AttributeCallbackBuilder b)
        {
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AllAxes),
                new BrowsableAttribute(false));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Annotations),
                new BrowsableAttribute(false));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.XAxis),
                new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.YAxis),
                new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryXAxis),
                new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryYAxis),
                new TypeConverterAttribute(typeof(ExpandableObjectConverter)));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.XAxis),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.YAxis),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryXAxis),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryYAxis),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalPrimaryXAxes),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalPrimaryYAxes),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)),
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalSecondaryXAxes),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)), 
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalSecondaryYAxes),
                new NewItemTypesAttribute(typeof(CategoryAxis)),
                new NewItemTypesAttribute(typeof(LinearAxis)), 
                new NewItemTypesAttribute(typeof(LogarithmicAxis)),
                new NewItemTypesAttribute(typeof(DateTimeAxis)),
                new NewItemTypesAttribute(typeof(DiscontinuousDateTimeAxis)));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.XAxis),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.YAxis),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryXAxis),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.SecondaryYAxis),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalPrimaryXAxes),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalPrimaryYAxes),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalSecondaryXAxes),
                new CategoryAttribute(Resources.DalraviaAxes));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.AdditionalSecondaryYAxes),
                new CategoryAttribute(Resources.DalraviaAxes));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.StreamingMode),
                new CategoryAttribute(Resources.CommonProperties));
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.LegendPosition),
                new CategoryAttribute(Resources.DalraviaLegend));

            b.AddCustomAttributes(
                "Series",
                new CategoryAttribute(Resources.DalraviaData));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Series),
                new NewItemTypesAttribute(typeof(BandSeries)),
                new NewItemTypesAttribute(typeof(BarSeries)),
                new NewItemTypesAttribute(typeof(ColumnSeries)),
#if !WINDOWS_PHONE
                new NewItemTypesAttribute(typeof(LineSeries)),
#endif
                new NewItemTypesAttribute(typeof(DiscontinuousLineSeries)),
                new NewItemTypesAttribute(typeof(SplineSeries)),
#if !WINDOWS_PHONE
                new NewItemTypesAttribute(typeof(StaircaseSeries)),
                new NewItemTypesAttribute(typeof(StackedBarSeries)),
                new NewItemTypesAttribute(typeof(StackedColumnSeries)),
                new NewItemTypesAttribute(typeof(StackedLineSeries)),
#endif
                new NewItemTypesAttribute(typeof(CandlestickSeries)), 
                new NewItemTypesAttribute(typeof(HlcSeries)), 
                new NewItemTypesAttribute(typeof(HlocSeries)),
#if !WINDOWS_PHONE
                new NewItemTypesAttribute(typeof(TemplatedLineSeries)),
#endif
#if !WINDOWS_PHONE
                new NewItemTypesAttribute(typeof(TemplatedSeries)), 
#endif
                new NewItemTypesAttribute(typeof(ErrorBarSeries))
                , new NewItemTypesAttribute(typeof(BoxPlotSeries))
                );

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Behaviour),
                new CategoryAttribute(Resources.DalraviaData));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Behaviour),
                new NewItemTypesAttribute(typeof(BehaviourManager)),
                new NewItemTypesAttribute(typeof(AnnotationBehaviour)),
                new NewItemTypesAttribute(typeof(CrosshairBehaviour)),
                new NewItemTypesAttribute(typeof(PanBehaviour)),
                new NewItemTypesAttribute(typeof(RulerBehaviour)),
                new NewItemTypesAttribute(typeof(TrackballBehaviour)),
                new NewItemTypesAttribute(typeof(ZoomBehaviour)));

            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Behaviour),
                new TypeConverterAttribute(typeof(ExpandableObjectConverter)));

            b.AddCustomAttributes(
                "Series",
                new AlternateContentPropertyAttribute());
            b.AddCustomAttributes(
                Extensions.GetMemberName<Chart>(x => x.Behaviour),
                new AlternateContentPropertyAttribute());

            // For chart default initializer
            b.AddCustomAttributes(
                new FeatureAttribute(typeof(ChartDefaultInitializer)));

        }
    }
}
