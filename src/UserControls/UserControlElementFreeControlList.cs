/*
 * Pools released UserControlElementItem controls so that other items of the same control type can
 * reuse them. A Hashtable keyed by full control type name holds one list per type. Add hides a
 * control, flags it free and appends it. Get hands the oldest pooled control of the matching type
 * to a new item and rebinds its nested item controls to the new sub-items. Remove pulls an item's
 * own control back out of the pool. The count field totals pooled controls across all types, and
 * inconsistencies are written to InternalTrace.Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// Liste der freien Controls
    /// </summary>
    internal class UserControlElementFreeControlList
    {
        /// <summary>
        /// Liste der freien Controls je Controltyp
        /// Eintrag=<see cref="System.String"/> der vollständige Controltypname
        /// Wert=<see cref="System.Collections.Generic.List{T}"/> der freien Controls
        /// </summary>
        private Hashtable controlTypeList;

        /// <summary>
        /// Sum of all per-type list lengths: incremented in Add, decremented in Remove and Get.
        /// </summary>
        private int count;

        /// <summary>
        /// Anzahl der Elemente
        /// </summary>
        internal int Count
        {
            get { return this.count; }
        }

        /// <summary>
        /// Gibt das Control eines Items frei und fügt es der Liste hinzu
        /// </summary>
        /// <param name="itemData">Item</param>
        internal void Add(UserControlElementItemData itemData)
        {
            // The IsFree flag blocks pooling a control twice; a second Add only traces and leaves
            // count unchanged.
            if (!itemData.Control.IsFree)
            {
                // The Hashtable indexer yields null for an unknown key, so each type's list is
                // created on the first release of that type.
                object obj = this.controlTypeList[itemData.FullControlTypeName];
                List<UserControlElementItem> itemList;
                if (obj == null)
                {
                    itemList = new List<UserControlElementItem>();
                    this.controlTypeList.Add(itemData.FullControlTypeName, itemList);
                }
                else
                {
                    itemList = (List<UserControlElementItem>)obj;
                }

                if (itemList.IndexOf(itemData.Control) >= 0)
                {
                    CutilDotNet.Util.InternalTrace.Error("already in list");
                }

                itemList.Add(itemData.Control);
                // The flag and the hidden state are what Get and Remove check later.
                itemData.Control.IsFree = true;
                itemData.Control.Visible = false;

                this.count += 1;
            }
            else
            {
                CutilDotNet.Util.InternalTrace.Error("already free");
            }
        }

        /// <summary>
        /// Entfernt ein Item
        /// </summary>
        /// <param name="itemData">Item</param>
        internal void Remove(UserControlElementItemData itemData)
        {
            // Reclaims the control still referenced by this item; only a control flagged free is
            // looked up.
            if (itemData.Control.IsFree)
            {
                object obj = this.controlTypeList[itemData.FullControlTypeName];
                if (obj != null)
                {
                    List<UserControlElementItem> itemList = (List<UserControlElementItem>)obj;

                    // Linear search of the type's list.
                    int index = itemList.IndexOf(itemData.Control);

                    if (index >= 0)
                    {
                        itemList.RemoveAt(index);
                        // Visible is not changed here; the control is only taken out of the pool
                        // and unflagged.
                        itemData.Control.IsFree = false;
                        this.count -= 1;
                    }
                    else
                    {
                        CutilDotNet.Util.InternalTrace.Error("control not found");
                    }
                }
                else
                {
                    CutilDotNet.Util.InternalTrace.Error("list not found");
                }
            }
            else
            {
                CutilDotNet.Util.InternalTrace.Error("is not free");
            }
        }

        /// <summary>
        /// Recursively rebinds the item controls nested in itemData.Control to itemData.SubItems.
        /// Each sub-item takes the first unclaimed child item control whose current
        /// ItemData.ControlTypeName matches. For example, sub-items [Text, Image] and children
        /// [ImageCtrl, TextCtrl] pair Text with TextCtrl and Image with ImageCtrl.
        /// </summary>
        private void AssignSubControls(UserControlElementItemData itemData)
        {
            int count = 0;
            List<UserControlElementItem> list = new List<UserControlElementItem>();
            foreach (UserControlElementItemData subItem in itemData.SubItems)
            {
                count++;
                int ixCtrl = 0;
                bool found = false;
                while (!found && ixCtrl < itemData.Control.Controls.Count)
                {
                    if (itemData.Control.Controls[ixCtrl] is UserControlElementItem)
                    {
                        UserControlElementItem item = (UserControlElementItem)itemData.Control.Controls[ixCtrl];
                        // The claimed list stops two sub-items of one type from taking the same
                        // child: sub-items [Text, Text] with children [T1, T2] get T1, then T2.
                        if (list.IndexOf(item) == -1 && item.ItemData.ControlTypeName == subItem.ControlTypeName)
                        {
                            subItem.Control = item;
                            item.SetItemData(subItem);
                            list.Add(item);
                            found = true;
                            AssignSubControls(subItem);
                        }
                    }
                    ixCtrl++;
                }
                // After n sub-items exactly n controls should be claimed; a miss is traced and the
                // remaining sub-items are still processed.
                if (count != list.Count)
                {
                    CutilDotNet.Util.InternalTrace.Error("AssignSubControls failed");
                }
            }
            if (itemData.SubItems.Count != list.Count || itemData.SubItems.Count != count)
            {
                CutilDotNet.Util.InternalTrace.Error("AssignSubControls failed");
            }
        }

        /// <summary>
        /// Weist einem Item ein freies Control zu
        /// </summary>
        /// <param name="itemData">Item</param>
        /// <returns>wurde erfolgreich zugewiesen</returns>
        internal bool Get(UserControlElementItemData itemData)
        {
            // Get takes index 0, so controls are reused in the order Add appended them.
            object obj = this.controlTypeList[itemData.FullControlTypeName];
            if (obj != null)
            {
                List<UserControlElementItem> itemList = (List<UserControlElementItem>)obj;
                if (itemList.Count > 0)
                {
                    UserControlElementItem item = itemList[0];
                    if (item.IsFree)
                    {
                        // Only direct child item controls are counted; a mismatch with SubItems is
                        // traced, but the control is handed out anyway.
                        int subCount = 0;
                        foreach (Control control in item.Controls)
                        {
                            if (control is UserControlElementItem)
                            {
                                subCount++;
                            }
                        }
                        if (subCount != itemData.SubItems.Count)
                        {
                            CutilDotNet.Util.InternalTrace.Error("AssignSubControls failed");
                        }
                        item.IsFree = false;

                        itemList.RemoveAt(0);
                        itemData.Control = item;
                        // The previous owner's data loses its Control reference, so it no longer
                        // points at a control that now serves another item; this is skipped when
                        // the same data takes back its own control.
                        if (item.ItemData != itemData)
                        {
                            item.ItemData.Control = null;
                        }
                        item.SetItemData(itemData);
                        
                        // This runs after SetItemData; the children still carry their old
                        // ItemData, whose type names are used for matching.
                        this.AssignSubControls(itemData);
                        this.count -= 1;
                        return true;
                    }
                    else
                    {
                        CutilDotNet.Util.InternalTrace.Error("control is not free");
                    }
                }
            }
            // Returns false when the type has no list, the list is empty, or the first entry is
            // not flagged free.
            return false;
        }

        internal UserControlElementFreeControlList()
        {
            this.controlTypeList = new Hashtable();
            this.count = 0;
        }
    }
}
