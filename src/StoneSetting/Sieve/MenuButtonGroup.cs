using System;
using System.Collections.Generic;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Display a group of items as buttons in a context menu.
    /// </summary>
    public class MenuButtonGroup : MenuGroup
    {
        /// <summary>
        /// Creates a new MenuButtonGroup and hooks into its GroupChanged event.
        /// </summary>
        public MenuButtonGroup() : base() { GroupChanged += MenuButtonGroup_DisableSelection; }

        /// <summary>
        /// Creates a new MenuButtonGroup and hooks into its GroupChanged event.  Creates
        /// all items as enabled.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuButtonGroup(List<string> names, bool lineBreak = true) : base(names, lineBreak)
        { GroupChanged += MenuButtonGroup_DisableSelection; }

        /// <summary>
        /// Creates a new MenuButtonGroup and hooks into its GroupChanged event.  Allows
        /// the specification of the enabled/disabled state of each button.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="modes">A corresponding list of display modes (0 - enabled, 1 - disabled).</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuButtonGroup(List<string> names, List<int> modes, bool lineBreak = true) : base(names, modes, lineBreak)
        {
            GroupChanged += MenuButtonGroup_DisableSelection;
            // The base constructor filled the items before this handler was attached, so it is run
            // directly to fold any selected modes passed in. Example: modes 2 and 3 become 0 and
            // 1.
            MenuButtonGroup_DisableSelection(this, new GroupChangedEventArgs { Group = this });
        }

        /// <summary>
        /// Disables the button at a specified index, ie: it toggles between enabled
        /// and disabled states for the button.
        /// </summary>
        /// <param name="index">The index of the button to disable.</param>
        public void DisableButton(int index)
        {
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException("index");

            // Toggles between 0 and 1; any other mode becomes 0. A read-only group is left
            // unchanged without error.
            if (!IsReadOnly)
                this[index].Mode = this[index].Mode == 0 ? 1 : 0;
        }

        /// <summary>
        /// Buttons keep no selection state: selected modes 2 and 3 become their unselected 0 and 1,
        /// and other modes are untouched.
        /// </summary>
        private void MenuButtonGroup_DisableSelection(object sender, GroupChangedEventArgs e)
        {
            foreach (MenuObject m in e.Group)
            {
                if (m.Mode == 2)
                    m.Mode = 0;
                else if (m.Mode == 3)
                    m.Mode = 1;
            }
        }
    }
}
