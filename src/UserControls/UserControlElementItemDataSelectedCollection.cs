/*
 * Tracks the selected item data of a UserControlElement. While the parent is updating, Add and
 * Remove edit two hashtables directly: hashSelection maps an item to an insertion index, and
 * hashIndex maps that index back to the item. Enumeration walks the hashIndex values. Outside an
 * update, Add and Remove hand the change to the item's SetSelection instead. RemoveAllExcept and
 * Clear gather the items to drop in a shared unselectList before calling SetSelection on them.
 * FirstItem and LastItem hold anchor items, and their setters accept only selectable, visible
 * items.
 */
using System.Collections;
using System.Collections.Generic;
using CutilDotNet.Util;
using System.Windows.Forms;

using utilUIDotNet.UserControls;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementItemDataSelectedCollection : IEnumerable
    {
        private Hashtable hashSelection;
        private Hashtable hashIndex;
        /// <summary>
        /// Next index to hand out. It shrinks only when the highest index is removed and returns to
        /// 0 when the selection empties, so indices can have gaps.
        /// </summary>
        private int lastIndex;
        private UserControlElementItemData firstItem;
        private UserControlElementItemData lastItem;
        private List<UserControlElementItemData> unselectList;

        private UserControlElement parent;

        public UserControlElementItemDataSelectedCollection(UserControlElement parent)
        {
            this.parent = parent;
            hashSelection = new Hashtable();
            hashIndex = new Hashtable();
            lastIndex = 0;
            this.firstItem = null;
            unselectList = new List<UserControlElementItemData>();
        }

        public IEnumerator GetEnumerator()
        {
            // Hashtable enumeration order is not defined, so items need not come back in the order
            // they were added.
            return hashIndex.Values.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return hashSelection.Count;
            }
        }
        public void Add(UserControlElementItemData itemData)
        {
            Add(itemData, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.None);
        }
        public void Add(UserControlElementItemData itemData, UserControlElementItem.SelectedChangedEventArgs.States states, UserControlElementItem.ModifierKeyState modifier)
        {
            if (parent.Updating)
            {
                // An item that is already selected is ignored, so each item holds a single index.
                if (hashSelection[itemData] == null)
                {
                    hashSelection.Add(itemData, lastIndex);
                    hashIndex.Add(lastIndex, itemData);
                    lastIndex++;
                }
            }
            else
            {
                itemData.SetSelection(true, true, states, modifier);
            }
        }
        public void Remove(UserControlElementItemData itemData)
        {
            if (parent.Updating)
            {
                // A removed item also stops being the first or last anchor.
                if (hashSelection.Count > 0 && hashSelection[itemData] != null)
                {
                    int index = (int)hashSelection[itemData];
                    hashSelection.Remove(itemData);
                    hashIndex.Remove(index);
                    ResetFirstLastItem(itemData);

                    // Example: A, B and C get indices 0, 1 and 2, and lastIndex is 3. Removing C
                    // lowers lastIndex to 2. Removing A first would leave it at 3 and a gap at 0.
                    if (lastIndex == index + 1)
                    {
                        lastIndex--;
                    }
                }
                if (hashSelection.Count == 0)
                {
                    lastIndex = 0;
                }
            }
            else
            {
                // Outside an update, SetSelection gets a list holding the item when it is
                // selected, or an empty list otherwise.
                unselectList.Clear();
                if (hashSelection[itemData] != null)
                {
                    unselectList.Add((UserControlElementItemData)hashIndex[hashSelection[itemData]]);
                }
                itemData.SetSelection(true, false, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.None, unselectList);
            }
        }
        public void RemoveAllExcept(UserControlElementItemData itemData, UserControlElementItem.SelectedChangedEventArgs.States state, UserControlElementItem.ModifierKeyState modifier)
        {
            unselectList.Clear();
            // The items to drop are copied out first, because SetSelection may change the
            // hashtables being enumerated.
            foreach (UserControlElementItemData itemDataCurrent in this)
            {
                if (itemDataCurrent != itemData)
                {
                    unselectList.Add(itemDataCurrent);
                }
            }
            // Every item but the last is called with false. The last one is called with true and
            // receives the whole list, so the batch ends in one call that sees every dropped item.
            foreach (UserControlElementItemData itemDataCurrent in unselectList)
            {
                if (itemDataCurrent != unselectList[unselectList.Count - 1])
                {
                    itemDataCurrent.SetSelection(false, false, state, modifier);
                }
                else
                {
                    itemDataCurrent.SetSelection(true, false, state, modifier, unselectList);
                }
            }
            // unselectList is cleared because it is reused by Remove and the next RemoveAllExcept.
            unselectList.Clear();

            if (itemData != null)
            {
                itemData.SetSelection(true, true, state, modifier);
            }
            else
            {
                // With nothing kept, as in Clear, both anchors are reset too.
                firstItem = lastItem = null;
            }
        }
        public void Clear()
        {
            RemoveAllExcept(null, UserControlElementItem.SelectedChangedEventArgs.States.None, UserControlElementItem.ModifierKeyState.None);
        }
        public UserControlElementItemData LastItem
        {
            get
            {
                return lastItem;
            }
            set
            {
                // A null, hidden or unselectable value leaves the anchor unchanged.
                if (value != null && value.Selectable && value.Visible)
                {
                    this.lastItem = value;
                }
            }
        }
        public UserControlElementItemData FirstItem
        {
            get
            {
                return firstItem;
            }
            set
            {
                if (value != null && value.Selectable && value.Visible)
                {
                    this.firstItem = value;
                }
            }
        }
        private void ResetFirstLastItem(UserControlElementItemData itemData)
        {
            if (itemData == lastItem)
            {
                lastItem = null;
            }
            if (itemData == firstItem)
            {
                this.firstItem = null;
            }
        }

    }
}
