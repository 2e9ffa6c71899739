/*
 * Groups the zoom behaviour's properties for a visual designer. The constructor registers a single
 * callback for ZoomBehaviour. When the designer builds that type's attribute table, the callback
 * gives each listed member a property-grid category. Only the two rectangle appearance members go
 * under styling; the rest go under data.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

using Dalravia.Charts.Design.Properties;
using Microsoft.Windows.Design.Metadata;
using System.ComponentModel;

namespace Dalravia.Charts.Design
{
    internal class ZoomBehaviourMetadata : AttributeTableBuilder
    {
        public ZoomBehaviourMetadata()
            : base()
        {
            // The callback is deferred until the designer asks for ZoomBehaviour's attributes, so
            // the Resources strings are read at that point, not during construction.
            AddCallback(typeof(ZoomBehaviour), b =>
            {
                // Members are named through lambdas, so a renamed property fails to compile here
                // rather than silently losing its category.
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.ZoomRectangleStyle), new CategoryAttribute(Resources.DalraviaStyling));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.ZoomRectangleTemplate), new CategoryAttribute(Resources.DalraviaStyling));
                // Animation, zoom mode, rendering switches and axis toggles are all placed under
                // the data category.
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.AnimationEnabled), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.AnimationDuration), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.ZoomMode), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.ScaleChangePerInteraction), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.DisableAxisRendering), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.DisableDataLabelRendering), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.XZoomEnabled), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.YZoomEnabled), new CategoryAttribute(Resources.DalraviaData));
                b.AddCustomAttributes(Extensions.GetMemberName<ZoomBehaviour>(x => x.RestrictZoomOutToInitialRange), new CategoryAttribute(Resources.DalraviaData));
            });
        }
    }
}
