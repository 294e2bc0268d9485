/*
 * Keeps the ordered rows of a table, or the child rows of one table item, together with a
 * hashtable from each real item's DataHandle to the item. A collection belongs either to a table
 * (root) or to a parent item; Table finds the owning table by walking up through parent items.
 * Inserting or moving past the end pads the list with one shared invisible placeholder item.
 * CheckLists, run after every change, trims trailing placeholders and compares the list with the
 * hashtable. Every add, move and remove reports a notification object to the table, and removals
 * hide the whole removed subtree and list all its items in a single notification.
 */
using System.Collections;
using System.Collections.Generic;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
	public class UserControlElementTableItemCollection : IEnumerable
	{
        /// <summary>
        /// Set only on a root collection; a child collection resolves and caches it the first time
        /// Table is read.
        /// </summary>
        private UserControlElementTable table;
        private UserControlElementTableItemData parentItem;
		private UserControlElementList<UserControlElementTableItemData> list;
		/// <summary>
		/// Invisible placeholder that pads gaps; it never gets a hashtable entry and the indexer
		/// reports its slots as null.
		/// </summary>
		private UserControlElementTableItemData emptyItem;
        /// <summary>
        /// Maps each real item's DataHandle to the item for FindByHandle; every add and remove
        /// updates it together with the list.
        /// </summary>
        private Hashtable hashtable;

        public UserControlElementTable Table
        {
            get
            {
                // Walks up through ParentItem.ParentCollection to the collection that has no
                // parent item and takes that root's table; the walk expects every parent item on
                // the way to sit in a collection.
                if (table == null)
                {
                    UserControlElementTableItemCollection itemCollection = this;
                    while (itemCollection.ParentItem != null)
                        itemCollection = itemCollection.ParentItem.ParentCollection;
                    table = itemCollection.Table;
                }

                return table;
            }
        }

        public UserControlElementTableItemData ParentItem
        {
            get { return parentItem; }
        }

        public UserControlElementTableItemData EmptyItem
        {
            get { return emptyItem; }
        }

        public UserControlElementTableItemCollection(UserControlElementTable table)
		{
            this.table = table;
            this.parentItem = null;
			Init();
		}

        public UserControlElementTableItemCollection(UserControlElementTableItemData parentItem)
        {
            this.table = null;
            this.parentItem = parentItem;
            Init();
        }

        private void CheckLists()
        {
            RemoveEmpty();
            
            // After trimming, the number of non-placeholder entries should equal the hashtable
            // count; a mismatch is only logged.
            if (checkCount() != hashtable.Count)
            {
                AppLogging.LogWarning("TableItemCollection: invalid count");
            }
        }

        private int checkCount()
        {
            int cnt = 0;

            foreach (UserControlElementTableItemData itemData in list)
            {
                if (itemData != this.EmptyItem)
                    cnt++;
            }

            return cnt;
        }

        private void RemoveEmpty()
        {
            // Only trailing placeholders are dropped; gaps between real items stay in the list.
            while (list.Count > 0 && list[list.Count - 1] == emptyItem)
                list.RemoveAt(list.Count - 1);
        }

        private void Init()
        {
            list = new UserControlElementList<UserControlElementTableItemData>();
            hashtable = new Hashtable();
            emptyItem = new UserControlElementTableItemData();
            emptyItem.Visible = false;
        }

		public IEnumerator GetEnumerator() 
		{
			return (IEnumerator)list.GetEnumerator(); 
		}

		/// <summary>
		/// Returns null both for an index out of range and for a placeholder slot, so a caller
		/// cannot tell a gap from a bad index.
		/// </summary>
		public UserControlElementTableItemData this[int index]
		{
			get 
            {
                if (index < 0 || index >= list.Count || list[index] == emptyItem)
                    return null; 
                return list[index]; 
            }
		}

		public UserControlElementTableItemData FindByHandle(uint dataHandle)
		{
            // Hashtable yields null for a missing key, so an unknown handle returns null; an entry
            // of another type is traced as an error and also returns null.
            object o = hashtable[dataHandle];

            if (o != null)
            {
                if (o is UserControlElementTableItemData)
                    return (UserControlElementTableItemData)o;
                else
                    InternalTrace.Error("invalid type");
            }
            return null;
		}

        public int IndexOf(UserControlElementTableItemData itemData)
        {
            return list.IndexOf(itemData);
        }

		/// <summary>
		/// Counts placeholder slots as well as real items, as do the enumerator and ToArray.
		/// </summary>
		public int Count 
		{
			get { return list.Count; }
		}

        private void GetChildsCollection(UserControlElementTableItemCollection itemCollection, ref List<UserControlElementItemData> removingItems)
        {
            if (removingItems != null && itemCollection != null && itemCollection.Count > 0)
            {
                // Adds every entry of this level, placeholders included, before descending into
                // each entry's own children, so the result lists each level before the levels
                // below it.
                removingItems.AddRange(itemCollection.list.ToArray()); 
                foreach (UserControlElementTableItemData childItemData in itemCollection)
                    GetChildsCollection(childItemData.Items, ref removingItems);
            }
        }

        public void Move(int fromIndex, int toIndex)
        {
            UserControlElementTableItemData itemData = list[fromIndex];
            // The move notification goes out while the item is still at its old index.
            NotifyUpdate(new UserControlElementTable.NotifyUpdateMoveNode(itemData));
            list.RemoveAt(fromIndex);
            
            // Example: with 3 items, Move(0, 5) leaves 2 after removal, pads with three
            // placeholders to 5, then inserts at 5, giving 6 slots.
            while (toIndex > list.Count)
                list.Add(emptyItem);

            list.Insert(toIndex, itemData);
            
            CheckLists();
        }

        public void Add(UserControlElementTableItemData itemData)
        {
            // A null item is stored as the shared placeholder, which takes a slot but gets no
            // hashtable entry.
            if (itemData == null)
                itemData = emptyItem;

            itemData.ParentCollection = this;

            if (itemData == emptyItem)
            {
                this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
                list.Add(itemData);
            }
            else
            {
                this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
                // Descendants already attached to the item are announced before the item itself
                // joins the list; Hashtable.Add throws if the DataHandle is already present.
                NotifyAddChilds(itemData.Items);
                list.Add(itemData);
                hashtable.Add(itemData.DataHandle, itemData);
            }
            CheckLists();
        }

        public void Insert(int index, UserControlElementTableItemData itemData)
        {
            if (itemData == null)
                itemData = emptyItem;

            itemData.ParentCollection = this;

            // Example: with 2 items, Insert(4, x) adds placeholders at 2 and 3, then places x at
            // 4.
            while (index > list.Count)
                list.Add(emptyItem);

            if (itemData == emptyItem)
            {
                this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
                list.Insert(index, itemData);
            }
            else
            {
                this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
                NotifyAddChilds(itemData.Items);
                list.Insert(index, itemData);
                hashtable.Add(itemData.DataHandle, itemData);
            }
            
            CheckLists();
        }

        public void Remove(UserControlElementTableItemData itemData)
        {
            // Null and unknown items are logged and ignored rather than raising an error.
            if (itemData == null)
            {
                AppLogging.LogWarning("TableItemCollection: invalid item");
                return;
            }

            int index = this.IndexOf(itemData);
            if (index != -1)
                RemoveAt(index);
            else
                AppLogging.LogWarning("TableItemCollection: not in Collection");
        }

        public void RemoveAt(int index)
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();
            UserControlElementTableItemData itemData = null;

            // Only negative indexes and null slots are rejected here; a placeholder slot passes
            // this check.
            if (index < 0 || list[index] == null)
            {
                AppLogging.LogWarning("TableItemCollection: invalid count");
                return;
            }

            itemData = list[index];
            // The whole subtree is hidden and gathered into removingItems, so one notification
            // covers the item and all its descendants; it is sent before the item leaves the list.
            HideTablePart(itemData);
            removingItems.Add(itemData);
            GetChildsCollection(itemData.Items, ref removingItems);

            NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(itemData, removingItems)); 
            itemData.ParentCollection = null;
            hashtable.Remove(itemData.DataHandle);
            list.RemoveAt(index);
            CheckLists();
        }

        public void RemoveRange(int index, int count)
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();
            UserControlElementTableItemData itemData = null;

            // Example: with 5 slots, RemoveRange(3, 2) is accepted because 3 + 2 = 5 fits, while
            // RemoveRange(4, 2) is logged and skipped.
            if (index < 0 || list.Count < count + index)
            {
                AppLogging.LogWarning("TableItemCollection: invalid range");
                return;
            }

            for (int i = 0; i < count; i++)
            {
                // When the loop ends, itemData holds the last removed entry, and that is the item
                // the single notification names.
                itemData = list[index + i];
                HideTablePart(itemData);
                removingItems.Add(itemData);
                GetChildsCollection(itemData.Items, ref removingItems);
                itemData.ParentCollection = null;
                hashtable.Remove(itemData.DataHandle);
            }
            list.RemoveRange(index, count);
            // Unlike RemoveAt, this notification is sent after the entries are already gone from
            // the list.
            NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(itemData, removingItems));
            CheckLists();
        }

        public void Clear()
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();

            foreach (UserControlElementTableItemData itemData in this)
            {
                // The direct items go too, as in RemoveRange.
                HideTablePart(itemData);
                removingItems.Add(itemData);
                GetChildsCollection(itemData.Items, ref removingItems);
                itemData.ParentCollection = null;
            }

            // A null item marks the removal as not tied to a single entry.
            this.NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(null, removingItems)); 
            list.Clear();
            hashtable.Clear();
            CheckLists();
        }

        internal void NotifyUpdate(UserControlElement.NotifyUpdateBase notifyUpdateBase)
        {
            // Goes through the Table chain, so a child collection reports to the same table as its
            // root.
            Table.NotifyUpdate(notifyUpdateBase);
        }

        private void NotifyAddChilds(UserControlElementTableItemCollection itemCollection)
        {
            if (itemCollection != null && itemCollection.Count > 0)
            {
                // Post-order: each child's descendants are announced before the child itself.
                foreach(UserControlElementTableItemData childItem in itemCollection)
                {
                    if (childItem.Items != null && childItem.Items.Count > 0)       
                        NotifyAddChilds(childItem.Items);
                    this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(childItem));
                }
            }
        }

        private void HideTablePart(UserControlElementTableItemData itemData)
        {
            // Marks the item and every descendant invisible, recursing through each Items
            // collection.
            itemData.Visible = false;
            foreach (UserControlElementTableItemData childData in itemData.Items)
                HideTablePart(childData);
        }

        public UserControlElementTableItemData[] ToArray()
        {
            return list.ToArray();
        }
    }
}
