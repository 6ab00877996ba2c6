// Stand-in for the vendor's control library (STHControlsR3XDISPATCHER), which is not in the repository:
// a titled group (Header) that folds its content in and out (IsExpanded). A page's group starts unfolded.
using System.Windows.Controls;

namespace STHControls.component
{
    public class FoldableGroup : Expander
    {
        public FoldableGroup()
        {
            IsExpanded = true;
        }
    }
}
