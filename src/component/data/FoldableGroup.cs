using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TalsaLia.util;

namespace TalsaLia.component.data
{
    /// <summary>
    /// A group of data components whose content folds away on a click on its header. It hides
    /// itself while none of its data components has a visibility condition that holds.
    /// </summary>
    public class FoldableGroup : Expander
    {
        public FoldableGroup()
        {
            this.IsExpanded = true;
        }

        /// <summary>
        /// Shows or collapses the component, then shows the group when the condition of any of
        /// its data components holds and collapses it when none does.
        /// </summary>
        /// <param name="component">A data component inside the group.</param>
        /// <param name="visible">If to show or hide it.</param>
        public void setVisible(UIElement component, bool visible)
        {
            component.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            bool anyVisible = UITool.findDataComponents(this).Any(c => c.getVisibilityConditionResult());
            this.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
