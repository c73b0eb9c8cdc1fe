/*
 * Declares the UI data model, made of providers that hold data and bindings that are told when it
 * changes, plus shared input, update, scroll and visibility types. A DataBindingLink keeps a list
 * of IDataBinding objects and calls Updated on each one in NotifyChanged. DataProvider adds a
 * dirty flag and a parent link, and SetDirty pushes dirtiness up through the parent chain.
 * ListDataProvider holds child providers and becomes their parent when they are added or inserted.
 * It clears their parent when they are removed, and marks itself dirty after adding, inserting,
 * removing or sorting. Because of this, a child marked dirty makes every list above it report
 * dirty too.
 */
namespace TaldaRio.UI
{
    using TaldaRio.Extensions;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static partial class UITypes
    {
        /// <summary>
        /// INPUT_ORDER_SPECIAL and INPUT_ORDER_TOASTMANAGER hold the same value, as do
        /// UPDATE_ORDER_SCENE and UPDATE_ORDER_SPECIAL, so these constants alone do not order the
        /// two members of each pair against each other.
        /// </summary>
        public const int INPUT_ORDER_DEFAULT = 0;
        public const int INPUT_ORDER_SPECIAL = 2147482647;
        public const int INPUT_ORDER_TOASTMANAGER = 2147482647;
        public const int UPDATE_ORDER_ADMINMENU = 2147482649;
        public const int UPDATE_ORDER_DEFAULT = 0;
        public const int UPDATE_ORDER_GAMECLIENT = 2147482648;
        public const int UPDATE_ORDER_SCENE = 2147482647;
        public const int UPDATE_ORDER_SPECIAL = 2147482647;

        public class DataBindingLink
        {
            private List<IDataBinding> bindings = new List<IDataBinding>();

            public void ClearBindings()
            {
                this.bindings.Clear();
            }

            /// <summary>
            /// Walks the bindings in registration order with foreach, so an Updated call must not
            /// register or unregister bindings on this link, because changing a List during foreach
            /// throws InvalidOperationException.
            /// </summary>
            public void NotifyChanged()
            {
                foreach (IDataBinding binding in this.bindings)
                {
                    // Null entries are skipped, so one null binding does not stop the others from
                    // being notified.
                    if (binding != null)
                    {
                        binding.Updated();
                    }
                }
            }

            public void Register(UITypes.IDataBinding binding)
            {
                this.bindings.AddUnique<UITypes.IDataBinding>(binding);
            }

            public void Unregister(UITypes.IDataBinding binding)
            {
                this.bindings.Remove(binding);
            }
        }

        public abstract class DataProvider : DataBindingLink, IDataProvider
        {
            /// <summary>
            /// Holds only this provider's own flag; ListDataProvider.IsDirty also reports dirty
            /// items, so read IsDirty rather than treating this field as the whole state.
            /// </summary>
            private bool isDirty;

            protected DataProvider()
            {
            }

            /// <summary>
            /// Returns the provider itself, so a subclass whose bindings read its own fields needs
            /// no override.
            /// </summary>
            public virtual object GetData()
            {
                return this;
            }

            public virtual UITypes.IDataProvider GetParent()
            {
                return this.Parent;
            }

            public virtual bool IsDirty()
            {
                return this.isDirty;
            }

            /// <summary>
            /// Written only through SetParent; ListDataProvider sets it when an item is added or
            /// inserted and sets it to null when the item is removed.
            /// </summary>
            public IDataProvider Parent { get; private set; }

            /// <summary>
            /// Writes this flag, then calls SetDirty on the parent, which repeats the step for its
            /// own parent, so the call climbs to the root.
            /// </summary>
            public virtual void SetDirty(bool dirty = true)
            {
                this.isDirty = dirty;
                if (this.Parent != null)
                {
                    // A parent that already reports dirty is kept dirty, so clearing a child never
                    // clears an ancestor that is still dirty. Example: child SetDirty(true) passes
                    // true upward. Because a list's IsDirty also checks its items and this flag is
                    // written first, a list dirty only through this child reads clean after child
                    // SetDirty(false) and receives false.
                    this.Parent.SetDirty(this.Parent.IsDirty() ? true : dirty);
                }
            }

            public virtual void SetParent(UITypes.IDataProvider parent)
            {
                this.Parent = parent;
            }
        }

        /// <summary>
        /// Items are themselves providers, so lists can nest and dirty flags climb from an item to
        /// its list and on to any outer list.
        /// </summary>
        public abstract class ListDataProvider<T> : DataProvider, IListDataProvider where T: IDataProvider
        {
            private List<T> data;

            public ListDataProvider(int capacity = 0)
            {
                this.data = new List<T>(capacity);
            }

            /// <summary>
            /// Stores the given list itself, not a copy, so outside changes to it bypass parenting
            /// and dirty tracking; items already in it get no SetParent call.
            /// </summary>
            public ListDataProvider(List<T> dataList)
            {
                this.data = dataList;
            }

            public void Add(T item)
            {
                this.data.Add(item);
                item.SetParent(this);
                this.SetDirty(true);
            }

            /// <summary>
            /// items is enumerated twice, once by List.AddRange and once to set parents, and the
            /// list is marked dirty once after the whole range.
            /// </summary>
            public void AddRange(IEnumerable<T> items)
            {
                this.data.AddRange(items);
                foreach (T local in items)
                {
                    local.SetParent(this);
                }
                this.SetDirty(true);
            }

            /// <summary>
            /// Detaches every item and marks the list dirty; returns false without marking dirty
            /// when the list is already empty.
            /// </summary>
            public bool Clear()
            {
                return this.RemoveAll(null);
            }

            public int Count()
            {
                // Returns 0 instead of throwing when the constructor was given a null list.
                return (this.data == null) ? 0 : this.data.Count;
            }

            public virtual UITypes.IDataProvider Get(int index)
            {
                return this[index];
            }

            /// <summary>
            /// The range is ignored and the whole list is returned. Unless the list is literally a
            /// List of IDataProvider, a converted copy is returned.
            /// </summary>
            public virtual List<UITypes.IDataProvider> GetData(Pair<int, int> range)
            {
                return (this.data as List<UITypes.IDataProvider>) ?? ((this.data == null) ? null : this.data.ConvertAll<UITypes.IDataProvider>(item => item));
            }

            public virtual List<T> GetListData(Pair<int, int> range = null)
            {
                return this.data;
            }

            public bool Insert(int index, T item)
            {
                // Returns false and changes nothing when InRange rejects the index.
                if (this.data.InRange<T>(index))
                {
                    this.data.Insert(index, item);
                    item.SetParent(this);
                    this.SetDirty(true);
                    return true;
                }
                return false;
            }

            public bool InsertRange(int index, IEnumerable<T> items)
            {
                if (this.data.InRange<T>(index))
                {
                    this.data.InsertRange(index, items);
                    foreach (T local in items)
                    {
                        local.SetParent(this);
                    }
                    this.SetDirty(true);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// True when this list's own flag is set or any direct item reports dirty. Nested lists
            /// answer the same way, so the check reaches every level. Example: with items [clean,
            /// dirty], the loop returns true at the second item.
            /// </summary>
            public override bool IsDirty()
            {
                if (base.IsDirty())
                {
                    return true;
                }
                foreach (T local in this.data)
                {
                    if (local.IsDirty())
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool Remove(T item)
            {
                // Dirty is set only when the item was actually in the list; the item is detached
                // after the list is marked.
                if (this.data.Remove(item))
                {
                    this.SetDirty(true);
                    item.SetParent(null);
                    return true;
                }
                return false;
            }

            public bool RemoveAll(Predicate<T> match = null)
            {
                if (this.data.Count <= 0)
                {
                    return false;
                }
                // With no predicate, every item is detached before Clear, because after Clear the
                // items can no longer be reached to detach them.
                if (match == null)
                {
                    using (List<T>.Enumerator enumerator = this.data.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            enumerator.Current.SetParent(null);
                        }
                    }
                    this.data.Clear();
                    this.SetDirty(true);
                    return true;
                }
                // The predicate is wrapped so that each matched item is detached in the same pass
                // that removes it; unmatched items keep this list as their parent, and true is
                // returned only if at least one item was removed.
                if (!(this.data.RemoveAll(delegate(T item) {
                    if (match(item))
                    {
                        item.SetParent(null);
                        return true;
                    }
                    return false;
                }) > 0))
                {
                    return false;
                }
                this.SetDirty(true);
                return true;
            }

            public bool RemoveAt(int index)
            {
                if (this.data.InRange<T>(index))
                {
                    // The item is read before RemoveAt so it can still be detached after it leaves
                    // the list.
                    T local = this.data[index];
                    this.data.RemoveAt(index);
                    local.SetParent(null);
                    this.SetDirty(true);
                    return true;
                }
                return false;
            }

            public void Sort(IComparer<T> comp)
            {
                // The list is marked dirty even when the order does not change, since List.Sort
                // does not report whether any element moved.
                this.data.Sort(comp);
                this.SetDirty(true);
            }

            public void Sort(int index, int count, IComparer<T> comp)
            {
                this.data.Sort(index, count, comp);
                this.SetDirty(true);
            }

            public T this[int i]
            {
                get
                {
                    return this.data[i];
                }
                // Replaces the element without calling SetParent or SetDirty, so the new item
                // keeps whatever parent it had and the old one still points to this list.
                set
                {
                    this.data[i] = value;
                }
            }
        }

        public enum Axis2D
        {
            X,
            Y
        }

        public interface IDataBinding
        {
            void Updated();

            UITypes.IDataBinding SetData(UITypes.IDataProvider provider);
        }

        public interface IDataProvider
        {
            void ClearBindings();
            object GetData();
            UITypes.IDataProvider GetParent();
            bool IsDirty();
            void Register(UITypes.IDataBinding binding);
            void SetDirty(bool dirty);
            void SetParent(UITypes.IDataProvider parent);
            void Unregister(UITypes.IDataBinding binding);
        }

        public interface IInputHandler
        {
            int GetInputOrder();
            List<UITypes.IInputHandler> GetInputWidgetList();
            bool HandleChildrenInput(UITypes.InputData inputData);
            bool HandleInput(UITypes.InputData inputData);
        }

        public interface IListDataProvider
        {
            int Count();
            UITypes.IDataProvider Get(int index);
            List<UITypes.IDataProvider> GetData(Pair<int, int> range = null);
            void Register(UITypes.IDataBinding binding);
            void Unregister(UITypes.IDataBinding binding);
            void ClearBindings();
        }

        public interface IListElementView
        {
            void OnVisibilityUpdated(UITypes.VisibilityRangeType visibility);
        }

        public interface IToggleable
        {
            void Toggle(bool on);
        }

        public interface IUpdateHandler
        {
            int GetUpdateOrder();
            void HandleUpdate();
            void HandleLateUpdate();
            bool CanUpdate();
        }

        /// <summary>
        /// Snapshot of one touch event passed down the widget tree; Widget hit-tests with TouchPos
        /// and picks a phase from IsHeld, IsDown, IsUp and IsLongPress.
        /// </summary>
        public class InputData
        {
            public bool IsDown;
            public bool IsHeld;
            public bool IsLongPress;
            public bool IsUp;
            public Vector2 ScreenPos;
            public Touch touch;
            public Vector2 TouchPos;
            public Vector3 WorldPos;

            /// <summary>
            /// Formats positions with G4 and leaves out ScreenPos, touch and IsLongPress, giving
            /// text such as &lt;wp:(1.5, 2, 0);tp:(10, 20);held:True;down:True;up:False&gt;.
            /// </summary>
            public override string ToString()
            {
                object[] args = new object[5];
                args[0] = this.WorldPos.ToString("G4");
                args[1] = this.TouchPos.ToString("G4");
                args[2] = this.IsHeld;
                args[3] = this.IsDown;
                args[4] = this.IsUp;
                return string.Format("<wp:{0};tp:{1};held:{2};down:{3};up:{4}>", args);
            }
        }

        public enum ScrollDirection
        {
            Vertical,
            Horizontal,
            Free
        }

        public enum ScrollLimitType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        /// <summary>
        /// Null is -1, so Visible, Near and Invisible take the values 0, 1 and 2.
        /// </summary>
        public enum VisibilityRangeType
        {
            Null = -1,
            Visible,
            Near,
            Invisible
        }
    }
}
