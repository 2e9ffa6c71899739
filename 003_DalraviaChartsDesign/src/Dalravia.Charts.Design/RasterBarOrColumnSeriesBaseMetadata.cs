namespace Dalravia.Charts.Design
{
    using System.ComponentModel;
    using System.Linq.Expressions;

    using Microsoft.Windows.Design.Metadata;

    using Dalravia.Charts.Design.Properties;

    /// <summary>
    /// Attribute table to handle anything common to all RasterBarOrColumnSeries implementations.
    /// </summary>
    internal class RasterBarOrColumnSeriesBaseMetadata : AttributeTableBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterBarOrColumnSeriesBaseMetadata"/> class. Constructs a new attribute table for RasterBarOrColumnSeriesBase, which initializes new members.
        /// </summary>
        public RasterBarOrColumnSeriesBaseMetadata()
        {
            // The callback is keyed to RasterBarOrColumnSeriesBase, so every member named here
            // must exist on that type. The lambdas make that a compile-time check.
            this.AddCallback(typeof(RasterBarOrColumnSeriesBase), b =>
            {
                // Each entry adds only a category. The properties stay browsable and get no extra
                // editor or new-item settings.
                b.AddCustomAttributes(Extensions.GetMemberName<RasterBarOrColumnSeriesBase>(x => x.BarWidthFraction), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterBarOrColumnSeriesBase>(x => x.DefaultStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterBarOrColumnSeriesBase>(x => x.HighlightedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterBarOrColumnSeriesBase>(x => x.SelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<RasterBarOrColumnSeriesBase>(x => x.HighlightedAndSelectedStyle), new CategoryAttribute(Resources.DalraviaStyling));
            });
        }
    }
}
