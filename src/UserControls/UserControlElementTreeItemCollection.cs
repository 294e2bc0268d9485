/*
 * Holds the ordered child items of one tree node, or of the tree's root, keeping a list for order
 * alongside a hashtable keyed by each item's DataHandle for lookup. Each change (add, insert,
 * move, remove, clear) is reported to the owning tree through NotifyUpdate, which climbs parent
 * links to the root collection to find that tree. Additions report the item and then its whole
 * subtree. Removals first hide the subtree, then gather the item and all its descendants and
 * report them as one removal list. After each change the list and hashtable counts are compared,
 * and a mismatch is logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
    public class UserControlElementTreeItemCollection : IEnumerable
    {
        /// <summary>
        /// Set only for the root collection. Child collections start null and resolve it on first
        /// use through Tree.
        /// </summary>
        private UserControlElementTree tree = null;
        /// <summary>
        /// Null marks the root collection. Otherwise it is the node whose children this collection
        /// holds.
        /// </summary>
        private UserControlElementTreeItemData parentItem = null;
        /// <summary>
        /// Gives the items' order. Indexing, IndexOf, Move and enumeration all use it.
        /// </summary>
        private UserControlElementList<UserControlElementTreeItemData> list;
        /// <summary>
        /// Keys are DataHandle values mapped to items in this collection only, not to descendants.
        /// It must hold the same items as list, which CheckLists verifies by count.
        /// </summary>
        private Hashtable hashtable;

        public UserControlElementTree Tree
        {
            get
            {
                // Walks up ParentItem.ParentCollection until it reaches the collection with no
                // parent item, then takes and caches that root's tree. For a grandchild collection
                // this takes two steps up.
                if (this.tree == null)
                {
                    UserControlElementTreeItemCollection collection = this;
                    while (collection.ParentItem != null)
                    {
                        collection = collection.ParentItem.ParentCollection;
                    }
                    this.tree = collection.Tree;
                }
                return this.tree;
            }
        }
        public UserControlElementTreeItemData ParentItem
        {
            get { return this.parentItem; }
        }

        public UserControlElementTreeItemCollection(UserControlElementTree tree)
        {
            this.tree = tree;
            this.parentItem = null;
            this.Init();
        }
        public UserControlElementTreeItemCollection(UserControlElementTreeItemData parentItem)
        {
            this.tree = null;
            this.parentItem = parentItem;
            this.Init();
        }

        private void CheckLists()
        {
            // Only logs. Nothing is repaired or thrown.
            if (this.list.Count != this.hashtable.Count)
            {
                AppLogging.LogWarning("TreeItemCollection: invalid count");
            }
        }

        private void Init()
        {
            this.list = new UserControlElementList<UserControlElementTreeItemData>();
            this.hashtable = new Hashtable();
        }

        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public UserControlElementTreeItemData this[int index]
        {
            get { return list[index]; }
        }
        public UserControlElementTreeItemData FindByHandle(uint dataHandle)
        {
            // The uint key is boxed. The Hashtable indexer yields null for an absent key, so a
            // missing handle returns null.
            object obj = this.hashtable[dataHandle];
            if (obj != null)
            {
                if (obj is UserControlElementTreeItemData)
                {
                    return (UserControlElementTreeItemData)obj;
                }
                InternalTrace.Error("invalid type");
            }
            return null;
        }
        public int IndexOf(UserControlElementTreeItemData itemData)
        {
            return this.list.IndexOf(itemData);
        }
        public int Count
        {
            get { return this.list.Count; }
        }

        private void GetChildsCollection(UserControlElementTreeItemCollection itemCollection, ref List<UserControlElementItemData> removingItems)
        {
            // Appends a whole level before descending. For children A and B, where A has A1 and B
            // has B1, the order is A, B, A1, B1.
            if (removingItems != null)
            {
                if ((itemCollection != null) && (itemCollection.Count > 0))
                {
                    removingItems.AddRange(itemCollection.list.ToArray());
                    foreach (UserControlElementTreeItemData itemData in itemCollection)
                    {
                        GetChildsCollection(itemData.Items, ref removingItems);
                    }
                }
            }
        }

        public void Move(int fromIndex, int toIndex)
        {
            UserControlElementTreeItemData itemData = list[fromIndex];

            // Sent before the reorder. toIndex counts positions after the item has been taken out.
            this.NotifyUpdate(new UserControlElementTree.NotifyUpdateMoveNode(itemData));

            // Only the list changes. The hashtable is keyed by handle, so it needs no update.
            this.list.RemoveAt(fromIndex);
            this.list.Insert(toIndex, itemData);

            this.CheckLists();
        }

        public void Add(UserControlElementTreeItemData itemData)
        {
            // The parent link is set before any notification goes out.
            itemData.ParentCollection = this;

            this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
            // After the item itself, descendants are reported bottom-up. For X with child C and
            // grandchild G, the order is X, G, C.
            this.NotifyAddChilds(itemData.Items);

            this.list.Add(itemData);
            // DataHandle must be unique within this collection, because Hashtable.Add throws on a
            // duplicate key.
            this.hashtable.Add(itemData.DataHandle, itemData);

            this.CheckLists();
        }

        public void Insert(int index, UserControlElementTreeItemData itemData)
        {
            itemData.ParentCollection = this;

            this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
            this.NotifyAddChilds(itemData.Items);

            this.list.Insert(index, itemData);
            this.hashtable.Add(itemData.DataHandle, itemData);

            this.CheckLists();
        }

        public void Remove(UserControlElementTreeItemData itemData)
        {
            if (itemData == null)
            {
                AppLogging.LogWarning("TreeItemCollection: invalid item");
                return;
            }
            // Finds the item by list position and delegates to RemoveAt.
            int index = this.IndexOf(itemData);
            if (index != -1)
            {
                this.RemoveAt(index);
            }
            else
            {
                AppLogging.LogWarning("TreeItemCollection: not in Collection");
            }
        }
        public void RemoveAt(int index)
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();
            UserControlElementTreeItemData itemData = null;

            // Rejects negative indexes and null slots.
            if ((index < 0) || (this.list[index] == null))
            {
                AppLogging.LogWarning("TreeItemCollection: invalid count");
                return;
            }

            itemData = this.list[index];

            // Hides the whole subtree before the removal is reported.
            this.HideTreePart(itemData);
            removingItems.Add(itemData);
            this.GetChildsCollection(itemData.Items, ref removingItems);

            // Reported while the item is still linked and stored. The descendants stay attached to
            // the item's own Items.
            this.NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(itemData, removingItems));

            itemData.ParentCollection = null;
            this.hashtable.Remove(itemData.DataHandle);
            this.list.RemoveAt(index);
            this.CheckLists();
        }
        public void RemoveRange(int index, int count)
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();
            UserControlElementTreeItemData itemData = null;

            // The range must end within the list. With Count 5 and index 3, a count of 2 passes (5
            // < 5 is false), while a count of 3 is rejected.
            if ((index < 0) || ((this.list.Count) < count + index))
            {
                AppLogging.LogWarning("TreeItemCollection: invalid range");
                return;
            }

            for (int i = 0; i < count; i++)
            {
                itemData = this.list[index + i];
                this.HideTreePart(itemData);
                removingItems.Add(itemData);
                this.GetChildsCollection(itemData.Items, ref removingItems);
                itemData.ParentCollection = null;
                this.hashtable.Remove(itemData.DataHandle);
            }

            this.list.RemoveRange(index, count);
            // Unlike RemoveAt, this is sent after the list change, and the root argument is the
            // last removed item (null when count is 0).
            this.NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(itemData, removingItems));
            this.CheckLists();
        }
        public void Clear()
        {
            List<UserControlElementItemData> removingItems = new List<UserControlElementItemData>();
            foreach (UserControlElementTreeItemData itemData in this)
            {
                // The direct items go too, as in RemoveRange.
                this.HideTreePart(itemData);
                removingItems.Add(itemData);
                this.GetChildsCollection(itemData.Items, ref removingItems);
                itemData.ParentCollection = null;
            }
            // The null item means no single subtree root. The list holds the direct items and
            // their descendants.
            this.NotifyUpdate(new UserControlElement.NotifyUpdateRemoveList(null, removingItems));

            this.list.Clear();
            this.hashtable.Clear();
            this.CheckLists();
        }

        internal void NotifyUpdate(UserControlElement.NotifyUpdateBase notifyUpdateBase)
        {
            // Forwards to the tree found through the root collection, so each level reports to the
            // same tree.
            this.Tree.NotifyUpdate(notifyUpdateBase);
        }

        private void NotifyAddChilds(UserControlElementTreeItemCollection itemCollection)
        {
            if ((itemCollection != null) && (itemCollection.Count > 0))
            {
                foreach (UserControlElementTreeItemData itemData in itemCollection)
                {
                    // A leaf is reported without recursing. A branch has its descendants reported
                    // before itself.
                    if ((itemData.Items != null) && (itemData.Items.Count > 0))
                    {
                        this.NotifyAddChilds(itemData.Items);
                    }
                    this.NotifyUpdate(new UserControlElement.NotifyUpdateAdd(itemData));
                }
            }
        }
        private void HideTreePart(UserControlElementTreeItemData itemData)
        {
            itemData.Visible = false;
            // Iterates Items without a null check, so every item in the subtree needs a non-null
            // Items.
            foreach (UserControlElementTreeItemData data in itemData.Items)
            {
                this.HideTreePart(data);
            }
        }
        public UserControlElementTreeItemData[] ToArray()
        {
            // Copies the items in list order.
            return this.list.ToArray();
        }
    }
}
