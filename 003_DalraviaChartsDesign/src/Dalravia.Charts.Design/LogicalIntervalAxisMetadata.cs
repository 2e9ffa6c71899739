/*
 * Groups the interval settings of LogicalIntervalAxis under the Data category in the designer
 * property grid. Because the base builder is closed over double, its constructor runs first and
 * registers the callback for LogicalAxisBase<double,double>. This constructor then adds a second
 * callback for LogicalIntervalAxis itself, so both sets of attributes end up in the same table.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Defines the <see cref="AttributeTable"/> builder for the <see cref="LogicalIntervalAxis"/>.
    /// </summary>
    internal class LogicalIntervalAxisMetadata : LogicalAxisBaseMetadata<double, double>
    {
        public LogicalIntervalAxisMetadata()
        {
            AddCallback(typeof (LogicalIntervalAxis),
                        b =>
                            {
                                // MajorInterval, MinorInterval and LabelFormatString each get the
                                // same Data category, so they are listed together with the
                                // inherited range and zoom settings.
                                b.AddCustomAttributes(
                                    Extensions.GetMemberName<LogicalIntervalAxis>(x => x.MajorInterval),
                                    new CategoryAttribute(Properties.Resources.DalraviaData));

                                b.AddCustomAttributes(
                                    Extensions.GetMemberName<LogicalIntervalAxis>(x => x.MinorInterval),
                                    new CategoryAttribute(Properties.Resources.DalraviaData));

                                b.AddCustomAttributes(
                                    Extensions.GetMemberName<LogicalIntervalAxis>(x => x.LabelFormatString),
                                    new CategoryAttribute(Properties.Resources.DalraviaData));
                            });
        }
    }
}
