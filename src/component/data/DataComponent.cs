namespace TalsaLia.component.data
{
    /// <summary>
    /// A control bound to a data provider, as UITool.findDataComponents finds it.
    /// </summary>
    public interface DataComponent
    {
        /// <summary>
        /// The result of the visibility condition, which tells the FoldableGroup around it whether
        /// it may be shown.
        /// </summary>
        bool getVisibilityConditionResult();
    }
}
