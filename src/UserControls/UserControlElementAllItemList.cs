using System.Collections;
using System.Collections.Generic;
using utilUIDotNet.UserControls;

namespace utilUIDotNet.Elements
{
    /// <summary>
    /// Every item data of an element in the order added, with a hashtable keyed by DataHandle to
    /// find an item again.
    /// </summary>
    public class UserControlElementAllItemList : IEnumerable
    {
        private List<UserControlElementItemData> list;
        private Hashtable hashtable;

        public UserControlElementAllItemList()
        {
            this.list = new List<UserControlElementItemData>();
            this.hashtable = new Hashtable();
        }

        public int Count
        {
            get { return this.list.Count; }
        }

        public UserControlElementItemData this[int index]
        {
            get { return this.list[index]; }
        }

        /// <summary>
        /// An item already in the list is not added twice.
        /// </summary>
        public void Add(UserControlElementItemData itemData)
        {
            if (!this.list.Contains(itemData))
            {
                this.list.Add(itemData);
                this.hashtable[itemData.DataHandle] = itemData;
            }
        }

        public void Remove(UserControlElementItemData itemData)
        {
            if (this.list.Remove(itemData) && this.hashtable[itemData.DataHandle] == itemData)
            {
                this.hashtable.Remove(itemData.DataHandle);
            }
        }

        /// <summary>
        /// A missing handle gives null.
        /// </summary>
        public UserControlElementItemData FindByHandle(uint dataHandle)
        {
            return this.hashtable[dataHandle] as UserControlElementItemData;
        }

        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
    }
}
