/*
 * Singleton inventory that holds items in a list, tracks their total Size against Capacity, and
 * filters them through restriction objects. Its saved form is a list of pairs: the item's data,
 * either its own string format or JSON, and its type's full name. When loading cannot resolve a
 * type, build an instance or read its data, one of three events fires; the handlers subscribed in
 * Awake keep the raw data as a SlowLoadItem, and a coroutine started there retries those every
 * heartbeat until they load.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Managers
{
    [AutoImport(typeof(KoSerializationManager))]
    public class KoInventoryManager : KoSingletonManager<KoInventoryManager>, ISavableSystem
    {
        /// <summary>
        /// Sum of Size over all items; AddItem, RemoveItem, ClearContents and loading keep it in
        /// step with the list.
        /// </summary>
        protected int usedSlots;
        protected const string ITEMS = "items";

        public delegate bool ItemComparator(IItem lhs, IItem rhs);

        public delegate void ItemUnknownType(string source, string unknownType);

        /// <param name="source"></param>
        /// <param name="detectedType">This is the type that we Created from</param>
        public delegate void ItemFailedToInstantiate(string source, Type detectedType);

        /// <param name="source"></param>
        /// <param name="item">This is the item that was created from the type</param>
        public delegate void ItemFailedToLoad(string source, IItem item);

        /// <summary>
        /// Seconds between retries of SlowLoadItems; setting it below zero ends the retry loop
        /// after its current wait.
        /// </summary>
        public float slowLoadItemHeartbeatSeconds = 5.0f;

        public event ItemUnknownType onItemWithUnknownType;
        public event ItemFailedToLoad onItemFailedToLoad;
        public event ItemFailedToInstantiate onItemFailedToInstantiate;

        protected List<IItem> items = new List<IItem>();

        public KoInventoryManager()
            : base()
        {
        }

        /// <summary>
        /// Unlimited by default; AddItem checks against this, so a subclass can override it to cap
        /// the total size.
        /// </summary>
        public virtual int Capacity { get { return int.MaxValue; } }

        /// <summary>
        /// The failure events get their handlers only here, so a Load that runs before Awake only
        /// logs failed items and drops them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            onItemWithUnknownType += OnItemUnknownType;
            onItemFailedToLoad += OnItemFailedToLoad;
            onItemFailedToInstantiate += OnItemFailedToInstantiate;

            StartCoroutine(CheckSlowLoadItems());
        }

        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject(ITEMS, ItemsAsList);
        }

        public virtual void Load(KoLoadingContext context)
        {
            ItemsAsList = context.LoadObject(ITEMS, new List<KeyValuePair<string, string>>());
        }

        /// <summary>
        /// Each pair holds the serialized data as Key and the type's FullName as Value; items
        /// implementing ICustomSerializationItem supply their own string, all others are written as
        /// JSON.
        /// </summary>
        protected List<KeyValuePair<string, string>> ItemsAsList
        {
            get
            {
                List<KeyValuePair<string, string>> retValue = new List<KeyValuePair<string, string>>();
                for (int index = 0; index < items.Count; index++)
                {
                    IItem item = items[index];
                    ICustomSerializationItem customItem = item as ICustomSerializationItem;
                    if (customItem != null)
                    {
                        retValue.Add(new KeyValuePair<string, string>(customItem.SaveToString(), customItem.GetType().FullName));
                    }
                    else
                    {
                        retValue.Add(new KeyValuePair<string, string>(JsonConvert.SerializeObject(item), item.GetType().FullName));
                    }
                }
                return retValue;
            }
            set
            {
                // Loading replaces the whole inventory, so previous contents and the slot count
                // are cleared first.
                items.Clear();
                usedSlots = 0;

                for (int index = 0; index < value.Count; index++)
                {
                    string source = string.Empty;
                    string typeString = string.Empty;

                    source = value[index].Key;
                    typeString = value[index].Value;

                    // Without an assembly name Type.GetType finds only types in the calling
                    // assembly or the core library; for any other name it returns null and the
                    // unknown-type path runs.
                    Type detectedType = Type.GetType(typeString);
                    if (detectedType != null)
                    {
                        // Custom items are built with their parameterless constructor and then
                        // fill themselves from the string; other types are rebuilt by Json.NET.
                        if (typeof(ICustomSerializationItem).IsAssignableFrom(detectedType))
                        {
                            ICustomSerializationItem item = null;
                            try { item = (ICustomSerializationItem)Activator.CreateInstance(detectedType); }
                            catch (Exception e) { Debug.LogException(e); item = null; }
                            if (item == null)
                            {
                                if (onItemFailedToInstantiate != null)
                                    onItemFailedToInstantiate(source, detectedType);

                                Debug.LogErrorFormat("[InventoryManager] Load: Could not instantiate the item with the type <i>\"{0}\"</i>", typeString);
                            }
                            else
                            {
                                // success stays false if LoadFromString returns false or anything
                                // throws, so either case raises onItemFailedToLoad with the built
                                // instance.
                                bool success = false;
                                try
                                {
                                    if (item.LoadFromString(source))
                                    {
                                        AddItem(item);
                                        success = true;
                                    }
                                }
                                catch (Exception e) { Debug.LogException(e); }
                                if (!success)
                                {
                                    if (onItemFailedToLoad != null)
                                        onItemFailedToLoad(source, item);

                                    Debug.LogErrorFormat("[InventoryManager] Load: Item of type <i>\"{0}\"</i> failed to load from string", typeString);
                                }
                            }
                        }
                        else
                        {
                            IItem item = null;
                            // The as cast yields null when the JSON does not produce an IItem,
                            // which is handled like a failed construction.
                            try { item = JsonConvert.DeserializeObject(source, detectedType) as IItem; }
                            catch (Exception e) { Debug.LogException(e); item = null; }
                            if (item == null)
                            {
                                if (onItemFailedToInstantiate != null)
                                    onItemFailedToInstantiate(source, detectedType);

                                Debug.LogErrorFormat("[InventoryManager] Load: Could not instantiate the item with the type <i>\"{0}\"</i>", typeString);
                            }
                            else
                            {
                                AddItem(item);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("[InventoryManager] Load: Could not find the type <i>\"{0}\"</i> to load the item from", typeString);
                        if (onItemWithUnknownType != null)
                            onItemWithUnknownType(source, typeString);
                    }
                }
            }
        }

        /// <summary>
        /// With no restrictions every item counts; otherwise an item counts only if it passes all
        /// of them.
        /// </summary>
        public virtual int GetItemCount(params IRestriction<IItem>[] restrictions)
        {
            int itemCount = 0;

            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                IItem item = items[itemIndex];
                if (CanUseItem(item, restrictions))
                {
                    itemCount++;
                }
            }

            return itemCount;
        }

        public virtual List<IItem> GetItems(params IRestriction<IItem>[] restrictions)
        {
            List<IItem> retValue = new List<IItem>();

            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                IItem item = items[itemIndex];
                if (CanUseItem(item, restrictions))
                {
                    retValue.Add(item);
                }
            }

            return retValue;
        }

        /// <summary>
        /// The restrictions run first, then the type test; items that pass both are returned as
        /// ItemType.
        /// </summary>
        public virtual List<ItemType> GetItemsOfType<ItemType>(params IRestriction<IItem>[] restrictions)
            where ItemType : class, IItem
        {
            List<ItemType> foundItems = new List<ItemType>();
            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                IItem item = items[itemIndex];
                if (CanUseItem(item, restrictions) && item is ItemType)
                {
                    foundItems.Add(item as ItemType);
                }
            }

            return foundItems;
        }

        /// <summary>
        /// The query item is the comparator's first argument and each stored item the second; the
        /// search stops at the first match. The default comparator calls Equals on the query item,
        /// so it must not be null.
        /// </summary>
        public virtual bool DoesItemExist(IItem item, ItemComparator comparator = null)
        {
            bool itemExists = false;

            if (comparator == null)
                comparator = ItemsEqual;

            for (int itemIndex = 0; itemIndex < items.Count && !itemExists; itemIndex++)
            {
                if (comparator(item, items[itemIndex]))
                {
                    itemExists = true;
                }
            }

            return itemExists;
        }

        /// <summary>
        /// Adds only when the total fits. Example: with Capacity 10 and 8 slots used, an item of
        /// Size 2 is added, one of Size 3 is refused and false is returned.
        /// </summary>
        public virtual bool AddItem(IItem item)
        {
            bool retValue = false;
            if (usedSlots + item.Size <= Capacity)
            {
                retValue = true;
                items.Add(item);
                usedSlots += item.Size;
            }
            return retValue;
        }

        /// <summary>
        /// Removes only the first matching item and frees the slots of the stored item, not of the
        /// one passed in.
        /// </summary>
        public virtual bool RemoveItem(IItem item, ItemComparator comparator = null)
        {
            bool retValue = false;

            if (comparator == null)
                comparator = ItemsEqual;

            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                if (comparator(item, items[itemIndex]))
                {
                    usedSlots -= items[itemIndex].Size;
                    items.RemoveAt(itemIndex);
                    retValue = true;
                    break;
                }
            }

            return retValue;
        }

        public virtual void ClearContents()
        {
            items.Clear();
            usedSlots = 0;
        }

        /// <summary>
        /// Plain Equals, so reference identity unless the item type overrides it.
        /// </summary>
        public virtual bool ItemsEqual(IItem lhs, IItem rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Matches items that are ItemType or derive from or implement it.
        /// </summary>
        public class RestrictType<ItemType> : IRestriction<IItem> where ItemType : IItem
        {
            public RestrictType() { }

            public virtual bool CanUseItem(IItem item)
            {
                return item is ItemType;
            }
        }

        public class RestrictName : IRestriction<IItem>
        {
            protected string name;
            protected bool caseSensative;

            public RestrictName(string Name, bool CaseSensative = true)
            {
                name = Name;
                caseSensative = CaseSensative;
            }

            /// <summary>
            /// Case-insensitive matching lowercases both names, so neither may be null in that
            /// mode.
            /// </summary>
            public bool CanUseItem(IItem item)
            {
                if (caseSensative)
                    return item.Name == name;
                else
                    return item.Name.ToLower() == name.ToLower();
            }
        }

        public class RestrictSize : IRestriction<IItem>
        {
            protected int size;

            public RestrictSize(int Size)
            {
                size = Size;
            }

            public bool CanUseItem(IItem item)
            {
                // Inclusive bound: an item whose Size equals the limit passes.
                return item.Size <= size;
            }
        }

        /// <summary>
        /// Ands the restrictions, stopping at the first that refuses; an empty array passes every
        /// item.
        /// </summary>
        protected bool CanUseItem<ItemType>(ItemType item, IRestriction<ItemType>[] restrictions)
        {
            bool retValue = true;

            for (int index = 0; index < restrictions.Length && retValue; index++)
            {
                retValue = restrictions[index].CanUseItem(item);
            }

            return retValue;
        }

        protected IEnumerator CheckSlowLoadItems()
        {
            while (slowLoadItemHeartbeatSeconds >= 0f)
            {
                // A fresh list is taken each heartbeat, so removing items inside the loop does not
                // disturb it.
                var slowItems = GetItemsOfType<SlowLoadItem>();
                if (slowItems.Count > 0)
                {
                    KoLogger.Log(
                        "Serialization",
                        string.Format("CheckSlowLoadItems: There are {0} slow items at the beginning of the heartbeat", slowItems.Count)
                    );
                    for (int itemIndex = 0; itemIndex < slowItems.Count; itemIndex++)
                    {
                        // An exception is caught per placeholder, leaving it in place for the next
                        // heartbeat while the rest are still tried.
                        try
                        {
                            SlowLoadItem item = slowItems[itemIndex];

                            //We have an item that needs to be read inside here
                            if (item != null && item.DesiredType != null)
                            {
                                // Retries with the same two routes as loading. The new item is
                                // added before the placeholder is removed, so both must fit within
                                // Capacity at once; if the add fails the placeholder stays for the
                                // next heartbeat.
                                if (typeof(ICustomSerializationItem).IsAssignableFrom(item.DesiredType))
                                {
                                    ICustomSerializationItem instance = (ICustomSerializationItem)Activator.CreateInstance(item.DesiredType);
                                    if (instance != null && instance.LoadFromString(item.Source) && AddItem(instance))
                                    {
                                        RemoveItem(item);

                                        KoLogger.Debug(
                                            "Serialization",
                                            string.Format("Successfully loaded SlowLoadItem of type \"{0}\"", item.DesiredType.Name)
                                            );
                                    }
                                }
                                else
                                {
                                    IItem instance = JsonConvert.DeserializeObject(item.Source, item.DesiredType) as IItem;
                                    if (instance != null && AddItem(instance))
                                    {
                                        RemoveItem(item);

                                        KoLogger.Debug(
                                            "Serialization",
                                            string.Format("Successfully loaded SlowLoadItem of type \"{0}\"", item.DesiredType.Name)
                                            );
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Failed..for now
                        }
                    }
                }

                yield return new WaitForSeconds(slowLoadItemHeartbeatSeconds);
            }
        }

        /// <summary>
        /// Each handler keeps the unreadable data in the inventory as a SlowLoadItem, where it
        /// counts against Capacity until CheckSlowLoadItems replaces it.
        /// </summary>
        protected virtual void OnItemUnknownType(string source, string unknownType)
        {
            AddItem(new SlowLoadItem(source, unknownType));
        }

        protected virtual void OnItemFailedToInstantiate(string source, Type detectedType)
        {
            AddItem(new SlowLoadItem(source, detectedType));
        }

        protected virtual void OnItemFailedToLoad(string source, IItem item)
        {
            // The type comes from the instance that was built but failed to read its data.
            AddItem(new SlowLoadItem(source, item.GetType()));
        }
    }
}
