using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Represents a list of context menu items.
    /// </summary>
    public class ContextMenu : IList<MenuGroup>
    {
        /// <summary>
        /// Groups are kept in display order; names, modes and flat indices are all derived from
        /// this order.
        /// </summary>
        private List<MenuGroup> _Items = new List<MenuGroup>();

        /// <summary>
        /// Creates an empty context menu.
        /// </summary>
        public ContextMenu() { }

        /// <summary>
        /// A helper method that returns this list of context menu items as a list of
        /// item names.
        /// </summary>
        /// <returns>A list of names.</returns>
        public List<string> GetItemNames()
        {
            // Concatenated in group order, including each group's empty line-break entry, so a
            // position here is the same flat index that GetObject and IndexOf use.
            List<string> nameList = new List<string>();

            foreach (MenuGroup group in this)
                nameList.AddRange(group.GetItemNames());

            return nameList;
        }

        /// <summary>
        /// A helper method that returns this list of context menu items as a list of
        /// item modes.
        /// </summary>
        /// <returns>A list of modes.</returns>
        public List<int> GetItemModes()
        {
            List<int> modeList = new List<int>();

            // Built from the same groups in the same order as GetItemNames, so both lists have
            // equal length and line up item by item.
            foreach (MenuGroup group in this)
                modeList.AddRange(group.GetItemModes());

            return modeList;
        }

        /// <summary>
        /// Shows and processes a context menu.
        /// </summary>
        /// <param name="screenPoint">The point where the menu will appear.</param>
        /// <returns>The index of the selected item in the list.</returns>
        public int ShowMenu(Point screenPoint)
        {
            // The returned value is a flat index across all groups, line-break entries included;
            // GetObject maps it back to an item.
            return Dialogs.ShowContextMenu(GetItemNames(), screenPoint, GetItemModes());
        }

        /// <summary>
        /// Gets the index of a specific item.
        /// </summary>
        /// <param name="menuObject">The item to locate.</param>
        /// <returns>The index if it is found, otherwise an exception is thrown.</returns>
        public int IndexOf(MenuObject menuObject)
        {
            // Null gives -1, but a non-null item whose name is absent throws below.
            if (menuObject == null)
                return -1;

            int index = 0;
            bool found = false;

            foreach (MenuGroup group in this)
            {
                // Matching is by Name, not by reference, so with duplicate names the first match
                // in the earliest group wins. An item with an empty name matches a line-break
                // entry.
                if (group.FirstOrDefault(m => m.Name == menuObject.Name) != null)
                {
                    // The offset within the group is added to the counts of all earlier groups.
                    // Example: groups of 3 and 4 items with a match at position 1 of the second
                    // give 3 + 1 = 4.
                    index += group.IndexOf(group.FirstOrDefault(m => m.Name == menuObject.Name));
                    found = true;
                    break;
                }

                // The whole group count, break entry included, keeps this in step with
                // GetItemNames.
                index += group.Count;
            }

            if (!found)
                throw new Exception(string.Format
                ("Menu.IndexOf(): item {0} not found", menuObject.Name));

            return index;
        }

        /// <summary>
        /// Gets the index of the first item with a certain name.
        /// </summary>
        /// <param name="name">The item name.</param>
        /// <returns>The index if it is found, otherwise an exception is thrown.</returns>
        public int IndexOf(string name)
        {
            // Null or empty names return -1 instead of throwing, so break entries cannot be
            // located by name.
            if (string.IsNullOrEmpty(name))
                return -1;

            int index = 0;
            bool found = false;

            foreach (MenuGroup group in this)
            {
                if (group.FirstOrDefault(m => m.Name == name) != null)
                {
                    index += group.IndexOf(group.FirstOrDefault(m => m.Name == name));
                    found = true;
                    break;
                }

                index += group.Count;
            }

            if (!found)
                throw new Exception(string.Format
                ("Menu.IndexOf(): item {0} not found", name));

            return index;
        }

        /// <summary>
        /// Gets a MenuObject item at a specified index.
        /// </summary>
        /// <param name="index">The index to look for an item in.</param>
        /// <returns>The item if it is found.</returns>
        public MenuObject GetObject(int index)
        {
            MenuObject temp = null;
            // Walks the groups subtracting their counts. Example: with counts 3 and 4, index 5
            // skips the first group (5 - 3 = 2) and returns item 2 of the second.
            int remainder = index;

            foreach (MenuGroup group in this)
            {
                if (remainder < group.Count)
                {
                    temp = group[remainder];
                    break;
                }
                else
                    remainder -= group.Count;
            }

            // Null when the index is at or past the total item count.
            return temp;
        }


        #region IList<MenuGroup> stuff
        /// <summary>
        /// The mutators below silently do nothing when IsReadOnly is set, and Remove then returns
        /// false; the indexer setter does not check it.
        /// </summary>
        private IList<MenuGroup> _IItems { get { return _Items; } }

        /// <summary>
        /// Gets the item at a specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The item at the specified index.</returns>
        public MenuGroup this[int index] { get { return _IItems[index]; } set { _IItems[index] = value; } }

        /// <summary>
        /// Gets how many items are in the menu.
        /// </summary>
        public int Count { get { return _IItems.Count; } }

        /// <summary>
        /// The read only status of the menu.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Adds an item to the end of the context menu.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(MenuGroup item) { if (!IsReadOnly) _IItems.Add(item); }

        /// <summary>
        /// Removes all of the items from the menu.
        /// </summary>
        public void Clear() { if (!IsReadOnly) _IItems.Clear(); }

        /// <summary>
        /// Identifies if the menu contains a specified item.
        /// </summary>
        /// <param name="item">The item to look for.</param>
        /// <returns>True if the item is found, otherwise false.</returns>
        public bool Contains(MenuGroup item) { return _IItems.Contains(item); }

        /// <summary>
        /// Copies the items in the context menu to a specified array.
        /// </summary>
        /// <param name="array">The array to copy to.</param>
        /// <param name="arrayIndex">The index to start copying the items at.</param>
        public void CopyTo(MenuGroup[] array, int arrayIndex) { _IItems.CopyTo(array, arrayIndex); }

        /// <summary>
        /// Gets the enumerator for the menu.
        /// </summary>
        /// <returns>The enumerator for the menu.</returns>
        public IEnumerator<MenuGroup> GetEnumerator() { return _IItems.GetEnumerator(); }

        /// <summary>
        /// Gets the index of a specified item.
        /// </summary>
        /// <param name="item">The item to get the index of.</param>
        /// <returns>Returns the index if the item is found, otherwise -1.</returns>
        public int IndexOf(MenuGroup item) { return _IItems.IndexOf(item); }

        /// <summary>
        /// Inserts a specified item at a specified index.
        /// </summary>
        /// <param name="index">The index to insert at.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, MenuGroup item) { if (!IsReadOnly) _IItems.Insert(index, item); }

        /// <summary>
        /// Removes a specified item.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True if the item was successfully removed, otherwise false.</returns>
        public bool Remove(MenuGroup item) { return !IsReadOnly && _IItems.Remove(item); }

        /// <summary>
        /// Removes the item at a specified index.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        public void RemoveAt(int index) { if (!IsReadOnly) _IItems.RemoveAt(index); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _IItems.GetEnumerator(); }
        #endregion
    }
}
