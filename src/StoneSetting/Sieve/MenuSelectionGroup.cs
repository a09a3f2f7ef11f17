using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Displays a group without the use of buttons.  This can lead to multiple new
    /// line characters; be sure to limit the use of line breaks with this type of
    /// group.
    /// </summary>
    public class MenuSelectionGroup : MenuGroup
    {
        /// <summary>
        /// Creates a new MenuSelectionGroup.
        /// </summary>
        public MenuSelectionGroup() : base() { }

        /// <summary>
        /// Creates a new MenuSelectionGroup from a list of names and adds line breaks
        /// if requested.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuSelectionGroup(List<string> names, bool lineBreak = true) : base(names, lineBreak) { }

        /// <summary>
        /// Creates a new MenuSelectionGroup from a list of names and modes.  The line break
        /// is still explicitly defined.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="modes">A corresponding list of display modes.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuSelectionGroup(List<string> names, List<int> modes, bool lineBreak = true)
        {
            // This constructor chains to the parameterless base, which has already cleared the
            // group with LineBreak true.
            LineBreak = lineBreak;

            // Rebuilds with the requested LineBreak, dropping the break the base added when
            // lineBreak is false.
            Clear();

            // Items are added ahead of the break, so names index i is also the item's index in the
            // group, and Select(i) hits the item just added.
            for (int i = 0; i < names.Count; i++)
            {
                if (i < modes.Count)
                {
                    // Modes 2 and 3 are added unselected and then toggled by Select, so they end
                    // as 2 and 3. Unknown modes become 0.
                    if (modes[i] == 1)
                        Add(new MenuObject { Name = names[i], Mode = 1 });
                    else if (modes[i] == 2)
                    {
                        Add(new MenuObject { Name = names[i], Mode = 0 });
                        // Derived classes have not attached their handlers yet, so these calls
                        // only change the mode.
                        Select(i);
                    }
                    else if (modes[i] == 3)
                    {
                        Add(new MenuObject { Name = names[i], Mode = 1 });
                        Select(i);
                    }
                    else
                        Add(new MenuObject { Name = names[i], Mode = 0 });
                }
                else
                    Add(new MenuObject { Name = names[i], Mode = 0 });
            }
        }

        /// <summary>
        /// An event that fires after an item in the group is selected.
        /// </summary>
        public event EventHandler<GroupSelectedEventArgs> ItemSelected;

        /// <summary>
        /// An event that fires before an item in the group is selected.
        /// </summary>
        public event EventHandler<GroupSelectedEventArgs> ItemSelecting;

        /// <summary>
        /// Selects an item at a specific index.
        /// </summary>
        /// <param name="index">The item to select.</param>
        public void Select(int index)
        {
            // When a break entry is present, its index is inside this range.
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException("index");

            if (!IsReadOnly)
            {
                // Raised before the mode changes, so handlers see the prior state.
                ItemSelecting?.Invoke(this, new GroupSelectedEventArgs { Index = index });

                // Toggles 0 with 2 and 1 with 3, so selecting twice undoes it. Unknown modes
                // become 2.
                switch (this[index].Mode)
                {
                    case 0:
                        this[index].Mode = 2;
                        break;
                    case 1:
                        this[index].Mode = 3;
                        break;
                    case 2:
                        this[index].Mode = 0;
                        break;
                    case 3:
                        this[index].Mode = 1;
                        break;
                    default:
                        this[index].Mode = 2;
                        break;
                }

                ItemSelected?.Invoke(this, new GroupSelectedEventArgs { Index = index });
            }
        }
    }
}
