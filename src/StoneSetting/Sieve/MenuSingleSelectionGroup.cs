using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// A selection group, but with only a single selectable item.
    /// </summary>
    public class MenuSingleSelectionGroup : MenuSelectionGroup
    {
        /// <summary>
        /// A boolean that determines if selection is required.
        /// </summary>
        public bool SelectionRequired;

        /// <summary>
        /// Creates a new MenuSingleSelectionGroup and hooks into its events.
        /// </summary>
        public MenuSingleSelectionGroup() : base()
        {
            // ItemSelecting clears the previous selection before the toggle; ItemSelected then
            // trims extras and enforces SelectionRequired.
            ItemSelecting += MenuSingleSelectionGroup_ItemSelecting;
            ItemSelected += MenuSingleSelectionGroup_ItemSelected;
        }

        /// <summary>
        /// Creates a new MenuSingleSelectionGroup from a list of names and hooks into its events.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="selectionRequired">Determines if selection is required.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuSingleSelectionGroup(List<string> names, bool selectionRequired, bool lineBreak = true) : base(names, lineBreak)
        {
            ItemSelecting += MenuSingleSelectionGroup_ItemSelecting;
            ItemSelected += MenuSingleSelectionGroup_ItemSelected;
            SelectionRequired = selectionRequired;

            // Index 0 is the first name, or the break entry if names is empty; with no names and
            // no break, Select throws.
            if (SelectionRequired)
                Select(0);
        }

        /// <summary>
        /// Creates a new MenuSingleSelectionGroup from a list of names and modes and hooks into its events.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="selectionRequired">Determines if selection is required.</param>
        /// <param name="modes">A corresponding list of modes.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuSingleSelectionGroup(List<string> names, bool selectionRequired, List<int> modes, bool lineBreak = true) : base(names, modes, lineBreak)
        {
            ItemSelecting += MenuSingleSelectionGroup_ItemSelecting;
            ItemSelected += MenuSingleSelectionGroup_ItemSelected;
            SelectionRequired = selectionRequired;
            // Selections made by the base constructor ran with no handlers attached, so several
            // items may be marked; this pass leaves one. The handler does not read its args, so
            // null is accepted.
            MenuSingleSelectionGroup_ItemSelected(this, null);
        }

        /// <summary>
        /// Determines if any object in the group is selected.
        /// </summary>
        /// <returns>True if an object is selected, otherwise false.</returns>
        public bool IsSelected()
        {
            foreach (MenuObject item in this)
            {
                // Null entries are skipped.
                if (item != null)
                {
                    if (item.Mode == 2 || item.Mode == 3)
                        return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Gets the selected index of the group, only if the object is selected.
        /// </summary>
        /// <returns>The selected index, otherwise -1.</returns>
        public int GetSelectedIndex()
        {
            return IndexOf(this.FirstOrDefault(o => o.Mode == 2 || o.Mode == 3));
        }

        private void MenuSingleSelectionGroup_ItemSelected(object sender, GroupSelectedEventArgs e)
        {
            // Each pass unselects the first selected item, so the last one marked survives.
            // Example: modes 2, 0, 2 become 0, 0, 2.
            while (this.Where(m => m.Mode == 2 || m.Mode == 3).Count() > 1)
            {
                MenuObject temp = this.FirstOrDefault(m => m.Mode == 2 || m.Mode == 3);

                // 2 becomes 0 and 3 becomes 1, keeping the enabled or disabled state.
                if (temp != null)
                    this[IndexOf(temp)].Mode = this[IndexOf(temp)].Mode == 2 ? 0 : 1;
            }

            if (SelectionRequired)
            {
                // Unless the group is read-only, Select(0) re-enters this handler once, and
                // afterwards exactly one item is selected.
                if (this.Where(m => m.Mode == 2 || m.Mode == 3).Count() == 0)
                    Select(0);
            }
        }

        private void MenuSingleSelectionGroup_ItemSelecting(object sender, GroupSelectedEventArgs e)
        {
            // Because this runs before the toggle, selecting the already selected item clears it
            // and Select then marks it again, so it stays selected.
            MenuObject temp = this.FirstOrDefault(m => m.Mode == 2 || m.Mode == 3);

            if (temp != null)
                this[IndexOf(temp)].Mode = this[IndexOf(temp)].Mode == 2 ? 0 : 1;
        }
    }
}
