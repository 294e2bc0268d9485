/*
 * Holds two collections. UserControlElementList<T> is a List<T> that remembers the index of its
 * last lookup and searches outward from there in both directions. Clear resets that hint.
 * UserControlElementItemDataSubItemCollection wraps a list of item data and keeps each item's
 * Parent in step. Add sets the owner as Parent, and Remove, RemoveAt and Clear set it to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace utilUIDotNet.UserControls
{
    internal class UserControlElementList<T> :
        List<T>
    {
        #region Constructor / Destructor

        public UserControlElementList()
            : base()
        {
            this.Init();
        }

        public UserControlElementList(IEnumerable<T> collection)
            : base(collection)
        {
            this.Init();
        }

        public UserControlElementList(int capacity)
            : base(capacity)
        {
            this.Init();
        }

        private void Init()
        {
            // -1 means there is no hint, so the next lookup falls back to List.IndexOf.
            this.lastIndex = -1;
        }

        #endregion

        #region Interface

        public new void Clear()
        {
            base.Clear();
            this.lastIndex = -1;
        }

        #endregion

        #region Implementation

        private Int32 lastIndex;

        /// <summary>
        /// Searches forward from the hint and backward from the slot before it, one step each per
        /// pass, wrapping at the ends. Example: count 10 and hint 4 check 4, 3, 5, 2, 6, 1, 7, 0,
        /// 8, 9, and then the backward index reaches endBackward 8 and the loop ends. The modulo
        /// keeps a stale hint in range after the list shrinks.
        /// </summary>
        private Int32 GetIndexOptimized(T item)
        {
            if (lastIndex != -1 && this.Count > 0)
            {
                Int32 count = this.Count;

                Int32 startForward = this.lastIndex % count;
                Int32 startBackward = (this.lastIndex - 1 + count) % count;
                Int32 endForward = (startForward + count / 2 + 1) % count;
                Int32 endBackward = (startForward + count / 2 - 1) % count;
                 
                 
                
                // lastIndex also serves as the loop's found flag. A miss leaves it at -1, so the
                // next lookup uses List.IndexOf.
                this.lastIndex = -1;
                do
                {
                    if (EqualityComparer<T>.Default.Equals(this[startForward],item))
                    {
                        this.lastIndex = startForward;
                    }
                    else if (startBackward != startForward && EqualityComparer<T>.Default.Equals(this[startBackward], item))
                    {
                        this.lastIndex = startBackward;
                    }
                    else
                    {
                        startForward = startForward == count - 1 ? 0 : startForward + 1;
                        startBackward = startBackward == 0 ? count - 1 : startBackward - 1;
                    }
                   

                   
                } while (this.lastIndex == -1 && startForward!=endForward && startBackward!=endBackward);
            }
            else
            {
                this.lastIndex = base.IndexOf(item);
            }
            return this.lastIndex;
        }

        #endregion

        #region Interface

        /// <summary>
        /// These members hide List methods with new, so calls made through a List&lt;T&gt;
        /// reference reach List's own methods and neither use nor update the hint.
        /// </summary>
        public new Int32 IndexOf(T item)
        {
            return GetIndexOptimized(item);
        }

        public new Boolean Remove(T item)
        {
            Boolean removed = false;
            Int32 index = this.GetIndexOptimized(item);
            if (index != -1)
            {
                removed = true;
                // The hint keeps pointing at the removed slot, which now holds the following
                // element.
                this.RemoveAt(index);
            }
            return removed;
        }

        public new Boolean Contains(T item)
        {
            return this.GetIndexOptimized(item) != -1;
        }

        #endregion
    }

    public class UserControlElementItemDataSubItemCollection :
        IEnumerable
    {
        #region Constructor

        public UserControlElementItemDataSubItemCollection(UserControlElementItemData parent)
        {           
            // The owner is given to each added item as its Parent.
            this.parent = parent;
            this.list = new List<UserControlElementItemData>();
        }

        #endregion

        #region List

        private List<UserControlElementItemData> list;
        private UserControlElementItemData parent;

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion
       
        #region Interface

        public void Add(UserControlElementItemData itemData)
        {
            // There is no duplicate check, so adding the same item twice lists it twice.
            itemData.Parent = this.parent;
            this.list.Add(itemData);
        }

        public void Remove(UserControlElementItemData itemData)
        {
            // Parent is cleared even when the item is not in this list.
            itemData.Parent = null;
            this.list.Remove(itemData);
        }

        public void RemoveAt(Int32 itemDataIndex)
        {
            // An index out of range throws from the list indexer before any Parent is changed.
            this.list[itemDataIndex].Parent = null;
            this.list.RemoveAt(itemDataIndex);
        }

        public void Clear()
        {
            // Every Parent is cleared first, and then the list is emptied.
            foreach (Object item in this)
            {
                ((UserControlElementItemData)item).Parent = null;
            }
            this.list.Clear();
        }

        public Int32 Count { get { return this.list.Count; } }

        public UserControlElementItemData this[Int32 index] { get { return this.list[index]; } }

        #endregion
    }
}
