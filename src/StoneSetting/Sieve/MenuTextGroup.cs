using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Display a context menu group as text, not buttons.
    /// </summary>
    public class MenuTextGroup : MenuGroup
    {
        /// <summary>
        /// Creates a new MenuTextGroup.
        /// </summary>
        public MenuTextGroup() { }

        /// <summary>
        /// Creates a new MenuTextGroup from names with identical display modes.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuTextGroup(List<string> names, bool lineBreak = true) : base(names, lineBreak) { foreach (MenuObject mo in this) mo.Mode = 1; }
    }
}
