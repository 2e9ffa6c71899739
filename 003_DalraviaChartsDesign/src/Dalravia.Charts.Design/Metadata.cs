/*
 * Supplies the WPF designer with design-time attributes for the chart controls. The assembly-level
 * ProvideMetadata attribute names the Metadata class, which implements IProvideAttributeTable, as
 * the source of this metadata. When the designer reads AttributeTable, the getter creates each
 * per-control metadata builder, asks it for its own table, and merges all of those tables into one
 * AttributeTableBuilder. The merged result is handed back. Nothing is stored between reads.
 */
using Microsoft.Windows.Design.Metadata;

[assembly: ProvideMetadata(typeof(Dalravia.Charts.Design.Metadata))]

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Provides the design-time metadata of the Dalravia chart controls: the attribute tables of all builders.
    /// Builders that only serve as base classes are reached through the builders derived from them.
    /// </summary>
    internal class Metadata : IProvideAttributeTable
    {
        /// <summary>
        /// The designer gets its metadata only through this property. Every read does the whole
        /// merge again from scratch, because the result is not cached in a field.
        /// </summary>
        public AttributeTable AttributeTable
        {
            get
            {
                // This builder only collects entries. Each AddTable call adds one builder's
                // attributes to it, and nothing becomes a finished table until CreateTable runs at
                // the end.
                AttributeTableBuilder builder = new AttributeTableBuilder();
                // Each builder object is created here, used for a single CreateTable call, and
                // then dropped, so builders hold no state across reads. A new metadata builder
                // must get its own AddTable line in this list. Without one, its attributes never
                // reach the designer, even though the builder class compiles.
                builder.AddTable(new AdditionalLabelMetadata().CreateTable());
                builder.AddTable(new BandSeriesMetadata().CreateTable());
                builder.AddTable(new BarOrColumnSeriesBaseMetadata().CreateTable());
                // The calls are kept in ordinal name order, which is why LineSeriesMetadata comes
                // before LinearAxisMetadata. A new line can be placed by that rule.
                builder.AddTable(new BehaviourBaseMetadata().CreateTable());
                builder.AddTable(new BehaviourManagerMetadata().CreateTable());
                builder.AddTable(new BehaviourWithAxesBaseMetadata().CreateTable());
                builder.AddTable(new BoxPlotSeriesMetadata().CreateTable());
                builder.AddTable(new CandlestickSeriesMetadata().CreateTable());
                builder.AddTable(new CategoryAxisMetadata().CreateTable());
                builder.AddTable(new ChartBaseMetadata().CreateTable());
                builder.AddTable(new ChartMetadata().CreateTable());
                builder.AddTable(new ChartMultipleSeriesBaseMetadata().CreateTable());
                builder.AddTable(new ChartSeriesBaseMetadata().CreateTable());
                builder.AddTable(new ChartSeriesCommonBaseMetadata().CreateTable());
                builder.AddTable(new ChartSingleSeriesBaseMetadata().CreateTable());
                builder.AddTable(new ColorAxisMetadata().CreateTable());
                builder.AddTable(new CrosshairBehaviourMetadata().CreateTable());
                builder.AddTable(new CrosshairMetadata().CreateTable());
                builder.AddTable(new DailyHoursModeProviderMetadata().CreateTable());
                builder.AddTable(new DefaultColorMapMetadata().CreateTable());
                builder.AddTable(new DiscontinuousDateTimeAxisMetadata().CreateTable());
                builder.AddTable(new DiscreteHeatPlotSeriesMetadata().CreateTable());
                builder.AddTable(new ErrorBarSeriesMetadata().CreateTable());
                builder.AddTable(new HeatPlotSeriesMetadata().CreateTable());
                builder.AddTable(new HlocSeriesMetadata().CreateTable());
                builder.AddTable(new LineSeriesMetadata().CreateTable());
                builder.AddTable(new LinearAxisMetadata().CreateTable());
                builder.AddTable(new LogarithmicAxisMetadata().CreateTable());
                builder.AddTable(new LogicalIntervalAxisMetadata().CreateTable());
                builder.AddTable(new PanBehaviourMetadata().CreateTable());
                builder.AddTable(new PieChartMetadata().CreateTable());
                builder.AddTable(new PiePieceMetadata().CreateTable());
                builder.AddTable(new RadialCategoryAxisMetadata().CreateTable());
                builder.AddTable(new RadialChartMetadata().CreateTable());
                builder.AddTable(new RadialLineSeriesMetadata().CreateTable());
                // Raster series builders are registered the same way as the other series builders.
                // Each one contributes a separate table rather than being reached through another
                // entry here.
                builder.AddTable(new RasterBarOrColumnSeriesBaseMetadata().CreateTable());
                builder.AddTable(new RasterCandlestickSeriesMetadata().CreateTable());
                builder.AddTable(new RasterContourSeriesMetadata().CreateTable());
                builder.AddTable(new RasterHlocSeriesMetadata().CreateTable());
                builder.AddTable(new RasterLineSeriesMetadata().CreateTable());
                builder.AddTable(new RasterStaircaseSeriesMetadata().CreateTable());
                builder.AddTable(new RulerBehaviourMetadata().CreateTable());
                builder.AddTable(new RulerRectangleMetadata().CreateTable());
                builder.AddTable(new SimplePaletteMetadata().CreateTable());
                builder.AddTable(new SplineSeriesMetadata().CreateTable());
                builder.AddTable(new StackedSeriesMetadata().CreateTable());
                builder.AddTable(new StaircaseSeriesMetadata().CreateTable());
                builder.AddTable(new TemplatedLineSeriesMetadata().CreateTable());
                builder.AddTable(new TemplatedPointMetadata().CreateTable());
                builder.AddTable(new TemplatedSeriesMetadata().CreateTable());
                builder.AddTable(new ThemeMetadata().CreateTable());
                builder.AddTable(new TrackballBehaviourMetadata().CreateTable());
                builder.AddTable(new TrackballMetadata().CreateTable());
                builder.AddTable(new WeeklyHoursModeProviderMetadata().CreateTable());
                builder.AddTable(new ZoomBehaviourMetadata().CreateTable());
                builder.AddTable(new ZoomMetadata().CreateTable());
                builder.AddTable(new ZoomRectangleMetadata().CreateTable());
                // CreateTable turns everything collected so far into the single AttributeTable
                // that is returned to the designer. Any AddTable call placed after this line would
                // not be part of the result.
                return builder.CreateTable();
            }
        }
    }
}
