namespace Dalravia.Charts.Design.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   Strongly typed access to the category names in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Dalravia.Charts.Design.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Category "Common Properties".
        /// </summary>
        internal static string CommonProperties
        {
            get { return ResourceManager.GetString("CommonProperties", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Axes".
        /// </summary>
        internal static string DalraviaAxes
        {
            get { return ResourceManager.GetString("DalraviaAxes", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Data".
        /// </summary>
        internal static string DalraviaData
        {
            get { return ResourceManager.GetString("DalraviaData", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Labels".
        /// </summary>
        internal static string DalraviaLabels
        {
            get { return ResourceManager.GetString("DalraviaLabels", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Legend".
        /// </summary>
        internal static string DalraviaLegend
        {
            get { return ResourceManager.GetString("DalraviaLegend", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Styling".
        /// </summary>
        internal static string DalraviaStyling
        {
            get { return ResourceManager.GetString("DalraviaStyling", resourceCulture); }
        }

        /// <summary>
        ///   Category "Dalravia Tooltip".
        /// </summary>
        internal static string DalraviaTooltip
        {
            get { return ResourceManager.GetString("DalraviaTooltip", resourceCulture); }
        }
    }
}
