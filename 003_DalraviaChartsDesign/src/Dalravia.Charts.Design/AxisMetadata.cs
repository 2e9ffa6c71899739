/*
 * Registers designer categories for concrete axis types and for two discontinuity providers. Each
 * axis metadata class extends the generic base metadata chain, so constructing it runs the
 * inherited constructors first and then adds a callback for its own type. The date-time chain goes
 * three levels deep, ending with the discontinuous axis. The two provider classes derive straight
 * from the attribute table builder and carry no inherited registrations. Every property tagged in
 * this file goes under the Data category.
 */
using System.ComponentModel;
using Microsoft.Windows.Design.Metadata;
using Dalravia.Charts.Design.Properties;
using System;

namespace Dalravia.Charts.Design
{
    /// <summary>
    /// Passing IComparable itself as the type argument makes the inherited callbacks target
    /// AxisBase&lt;IComparable&gt;.
    /// </summary>
    internal class CategoryAxisMetadata : AxisBaseMetadata<IComparable>
    {
        public CategoryAxisMetadata() : base()
        {
            base.AddCallback(typeof(CategoryAxis), b =>
                {
					b.AddCustomAttributes(Extensions.GetMemberName<CategoryAxis>(x => x.SortOrder), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<CategoryAxis>(x => x.Categories), new CategoryAttribute(Resources.DalraviaData));
                });
        }
    }

    internal class DateTimeAxisMetadata : AxisBaseMetadata<DateTime>
    {
        public DateTimeAxisMetadata() : base()
        {
            base.AddCallback(typeof(DateTimeAxis), b =>
                {
                    b.AddCustomAttributes(Extensions.GetMemberName<DateTimeAxis>(x => x.MajorTickIntervalType), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<DateTimeAxis>(x => x.MinorTickIntervalType), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<DateTimeAxis>(x => x.DateFormatter), new CategoryAttribute(Resources.DalraviaData));
                });
        }
    }

	/// <summary>
	/// One instance queues callbacks for AxisBase&lt;DateTime&gt;, DateTimeAxis and
	/// DiscontinuousDateTimeAxis in that order, because each constructor calls its base before its
	/// own AddCallback.
	/// </summary>
	internal class DiscontinuousDateTimeAxisMetadata : DateTimeAxisMetadata
	{
		public DiscontinuousDateTimeAxisMetadata()
            : base()
		{
			AddCallback(typeof(DiscontinuousDateTimeAxis),
				b =>
				{
                    b.AddCustomAttributes(Extensions.GetMemberName<DiscontinuousDateTimeAxis>(x => x.DiscontinuityProvider), new CategoryAttribute(Resources.DalraviaData));
                });
		}
	}

    /// <summary>
    /// Sits outside the axis chain, so a table built from it holds only this provider's four
    /// properties.
    /// </summary>
    internal class DailyHoursModeProviderMetadata : AttributeTableBuilder
    {
        public DailyHoursModeProviderMetadata()
        {
            AddCallback(typeof(DailyHoursModeProvider), b =>
                {
                    b.AddCustomAttributes(Extensions.GetMemberName<DailyHoursModeProvider>(x => x.StartOfDayInHours), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<DailyHoursModeProvider>(x => x.EndOfDayInHours), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<DailyHoursModeProvider>(x => x.ExcludeDaysOfWeek), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<DailyHoursModeProvider>(x => x.IgnoreDates), new CategoryAttribute(Resources.DalraviaData));
                });
        }
    }

    /// <summary>
    /// Also stands alone. The week boundaries are split into separate day and hour properties, each
    /// tagged individually.
    /// </summary>
    internal class WeeklyHoursModeProviderMetadata : AttributeTableBuilder
    {
        public WeeklyHoursModeProviderMetadata()
        {
            AddCallback(typeof(WeeklyHoursModeProvider), b =>
                {
                    b.AddCustomAttributes(Extensions.GetMemberName<WeeklyHoursModeProvider>(x => x.IgnoreDates), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<WeeklyHoursModeProvider>(x => x.StartOfWeekDay), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<WeeklyHoursModeProvider>(x => x.StartOfWeekHour), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<WeeklyHoursModeProvider>(x => x.EndOfWeekDay), new CategoryAttribute(Resources.DalraviaData));
                    b.AddCustomAttributes(Extensions.GetMemberName<WeeklyHoursModeProvider>(x => x.EndOfWeekHour), new CategoryAttribute(Resources.DalraviaData));
                });
        }
    }

    /// <summary>
    /// Declares no constructor, so the implicit one calls AxisBaseMetadata&lt;double&gt;() and
    /// fixes numeric axes to double values.
    /// </summary>
    internal class NumericAxisBaseMetadata : AxisBaseMetadata<double>
    {
    }

    internal class LinearAxisMetadata : NumericAxisBaseMetadata
    {
        public LinearAxisMetadata()
        {
            // This callback tags no properties. Any categories for a linear axis come from the
            // AxisBase<double> callback queued by the base constructors.
            base.AddCallback(typeof(LinearAxis), b =>
            {
            });
        }
    }

  }
