// Stand-in for YUI.WPF's IYAutoCompleteBoxKeys (a WPF UI library no registry here serves).
using System.Collections.Generic;

namespace YUI.WPF.YControls
{
    /// <summary>
    /// The words an auto-complete box matches an item by.
    /// </summary>
    public interface IYAutoCompleteBoxKeys
    {
        IEnumerable<string> Keywords { get; set; }
    }
}
