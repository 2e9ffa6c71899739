/*
 * Holds the toolbox category paths, each built by appending a "/" segment to the root name.
 */
namespace Dalravia.Charts.Design
{
    static class ToolboxCategoryPaths
    {
        public const string Dalravia = "Dalravia Charts";
        public const string DalraviaSeries = Dalravia + "/Series";
        public const string DalraviaBehaviours = Dalravia + "/Behaviours";
        public const string DalraviaAxes = Dalravia + "/Axes";
    }
}
