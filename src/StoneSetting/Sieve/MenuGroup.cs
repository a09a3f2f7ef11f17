using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// A single entry of a context menu.
    /// </summary>
    public class MenuObject
    {
        /// <summary>
        /// The display name of this object.
        /// </summary>
        public string Name;

        /// <summary>
        /// The display mode of this object.
        /// </summary>
        public int Mode;
    }

    /// <summary>
    /// Contains arguments for the GroupChanged event of a MenuGroup.
    /// </summary>
    public class GroupChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new list of items in the MenuGroup.
        /// </summary>
        public IList<MenuObject> Group;
    }

    /// <summary>
    /// Contains arguments for the ItemSelected and ItemSelecting events of a MenuGroup.
    /// </summary>
    public class GroupSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// The index of the selected instance in the MenuGroup.
        /// </summary>
        public int Index;
    }

    /// <summary>
    /// Display a context menu as a group of objects to the user.
    /// </summary>
    public abstract class MenuGroup : IList<MenuObject>
    {
        /// <summary>
        /// Determines if a line break is added at the end of this list.
        /// </summary>
        public bool LineBreak { get; set; } = true;

        /// <summary>
        /// Creates a new MenuGroup.
        /// </summary>
        public MenuGroup() { _Items = new List<MenuObject>(); Clear(); }

        /// <summary>
        /// Creates a new MenuGroup from names with identical display modes.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuGroup(List<string> names, bool lineBreak = true)
        {
            // Nothing can be subscribed to GroupChanged yet, so this assignment runs no handler.
            _Items = new List<MenuObject>();
            // Must be set before any Add, because Add uses it to keep the break entry last.
            LineBreak = lineBreak;

            // The break is an entry with an empty name and mode 0, kept as the last item. Example:
            // names A and B give [""], then [A, ""], then [A, B, ""].
            if (LineBreak)
                Add(new MenuObject { Name = string.Empty, Mode = 0 });

            foreach (string name in names)
                Add(new MenuObject { Name = name, Mode = 0 });
        }

        /// <summary>
        /// Creates a new MenuGroup from names where each is associated
        /// with a specific display mode.
        /// </summary>
        /// <param name="names">A list of strings.</param>
        /// <param name="modes">A corresponding list of display modes.</param>
        /// <param name="lineBreak">Determine if a line break is added at the end of this list.</param>
        public MenuGroup(List<string> names, List<int> modes, bool lineBreak = true)
        {
            _Items = new List<MenuObject>();
            LineBreak = lineBreak;

            if (LineBreak)
                Add(new MenuObject { Name = string.Empty, Mode = 0 });

            for (int i = 0; i < names.Count; i++)
            {
                // Missing modes default to 0; extra modes are ignored.
                if (i < modes.Count())
                    Add(new MenuObject { Name = names[i], Mode = modes[i] });
                else
                    Add(new MenuObject { Name = names[i], Mode = 0 });
            }
        }

        /// <summary>
        /// A helper method that returns this list of context menu items as a list of
        /// item names.
        /// </summary>
        /// <returns>A list of names.</returns>
        public List<string> GetItemNames()
        {
            // Same order and length as GetItemModes, the break entry included.
            return this.Select(m => m.Name).ToList();
        }

        /// <summary>
        /// A helper method that returns this list of context menu items as a list of
        /// item modes.
        /// </summary>
        /// <returns>A list of modes.</returns>
        public List<int> GetItemModes()
        {
            return this.Select(m => m.Mode).ToList();
        }

        /// <summary>
        /// An event that fires whenever the list of items of this group is replaced.
        /// </summary>
        public event EventHandler<GroupChangedEventArgs> GroupChanged;


        #region IList<MenuObject> stuff
        private List<MenuObject> items;
        private List<MenuObject> _Items
        {
            get { return items; }
            // Raised only when the list is replaced, not on Add, Insert, Remove or indexer writes.
            // The args carry the new list itself, so handlers edit the live items.
            set { items = value; GroupChanged?.Invoke(this, new GroupChangedEventArgs { Group = value }); }
        }
        private IList<MenuObject> _IItems { get { return _Items; } }

        /// <summary>
        /// Gets the item at a specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The item at the specified index.</returns>
        public MenuObject this[int index] { get { return _IItems[index]; } set { _IItems[index] = value; } }

        /// <summary>
        /// Gets the number of items in the group.
        /// </summary>
        public int Count { get { return _IItems.Count; } }

        /// <summary>
        /// Gets or sets the read only status of the group.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Adds an item to the end of the group, or before a line break if one exists.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(MenuObject item)
        {
            // A read-only group ignores Add without error.
            if (!IsReadOnly)
            {
                // Relies on the last entry being the break whenever LineBreak is true, and places
                // new items just before it. With an empty list the item is appended.
                if (LineBreak && _IItems.Count > 0)
                {
                    // Count - 1 would also be 0 here; both branches place the item ahead of the
                    // break.
                    if (_IItems.Count == 1)
                    {
                        _IItems.Insert(0, item);
                    }
                    else
                        _IItems.Insert(_IItems.Count - 1, item);
                }
                else
                    _IItems.Add(item);
            }
        }

        /// <summary>
        /// Clears all of the items in the menu.  If there was previously a line break
        /// this will re-add it.
        /// </summary>
        public void Clear()
        {
            if (!IsReadOnly)
            {
                _IItems.Clear();

                // Restores the break, so a cleared group with LineBreak has Count 1.
                if (LineBreak)
                    _IItems.Add(new MenuObject { Name = string.Empty, Mode = 0 });
            }
        }

        /// <summary>
        /// Identifies if a specified itme is in the group.
        /// </summary>
        /// <param name="item">The item to look for.</param>
        /// <returns>True if the item is found, otherwise false.</returns>
        public bool Contains(MenuObject item) { return _IItems.Contains(item); }

        /// <summary>
        /// Copies the contents of the group to a target array.
        /// </summary>
        /// <param name="array">The target array.</param>
        /// <param name="arrayIndex">The starting index to copy the items to.</param>
        public void CopyTo(MenuObject[] array, int arrayIndex) { _IItems.CopyTo(array, arrayIndex); }

        /// <summary>
        /// Gets the enumerator for the group.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<MenuObject> GetEnumerator() { return _IItems.GetEnumerator(); }

        /// <summary>
        /// Gets the index of an item.
        /// </summary>
        /// <param name="item">The item to look for.</param>
        /// <returns>The index if it exists, otherwise -1.</returns>
        public int IndexOf(MenuObject item) { return _IItems.IndexOf(item); }

        /// <summary>
        /// Inserts an item at a specified index, or before the line break if inserting
        /// at the end of the group while a line break exists.
        /// </summary>
        /// <param name="index">The index to insert at.</param>
        /// <param name="item">The item to be inserted.</param>
        public void Insert(int index, MenuObject item)
        {
            if (!IsReadOnly)
            {
                if (LineBreak)
                {
                    // Only the end position is moved. Example: [A, B, ""] with Insert(3, C)
                    // becomes Insert(2, C), giving [A, B, C, ""]. Other indices reach the list
                    // unchanged.
                    if (index == Count)
                        index--;
                }

                _IItems.Insert(index, item);
            }
        }

        /// <summary>
        /// Removes an item from the group.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True if the item is removed, otherwise false.</returns>
        public bool Remove(MenuObject item) { return !IsReadOnly && _IItems.Remove(item); }

        /// <summary>
        /// Removes an item from the group at a specified index.
        /// </summary>
        /// <param name="index">The index to remove the item at.</param>
        public void RemoveAt(int index)
        {
            if (!IsReadOnly)
            {
                if (LineBreak)
                {
                    // The last index is refused so the break entry cannot be removed this way;
                    // other indices are removed normally.
                    if (index != Count - 1)
                        _IItems.RemoveAt(index);
                }
                else
                    _IItems.RemoveAt(index);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _IItems.GetEnumerator(); }
        #endregion
    }
}
