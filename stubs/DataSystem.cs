// Stand-in for the DataSystem COM library of the audio driver (the shared data service of
// SonicRadar3 and SonicStudio3). Data systems are opened by name and hold stores and values by
// dotted path; monitors registered on a store are told of value changes, added and deleted items
// below it. The data that the service holds comes from the data files shipped beside the program:
// every *.xml under the program folder whose root element has a child named like the data system.
// An element with child elements is a store, an element with a Value attribute is a value (its
// type taken from the name prefix "sz" or from the text: bool, Guid, uint for "u"/"dw", float,
// else string; Min/Max attributes give the range); sibling elements sharing a name are indexed
// "Name[0]", "Name[1]". CreateItem("Name") appends a copy of the first "Name" store read there; an
// element with Prototype="true" serves only as that copy. State is static: callers make a new COM
// object per call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace DataSystem
{
    public enum EItemEnumDepth
    {
        kChildrenOnly = 0,
        EItemEnumDepth_Root = kChildrenOnly,
        ItemEnumDepth_All = 1
    }

    public interface IStoreMonitorCom
    {
        void OnValueChanged(string szPath);
        void OnItemDeleted(string szPath);
        void OnItemAdded(string szPath);
    }

    public interface IItemEnumTargetCom
    {
        void OnEnumeratedItem(string path, out bool pvbStop);
    }

    public interface IItem
    {
        void GetPath(ref string path);
        void Reset();
    }

    public interface IStore
    {
        void GetStoreItem(string path, out IItem item);
        void GetValueItem(string path, out IItem item);
        void CreateItem(string name, ref IItem item);
        void Delete();
        void RegisterMonitor(ref IStoreMonitorCom monitor);
        void UnregisterMonitor(ref IStoreMonitorCom monitor);
        void EnumItems(ref IItemEnumTargetCom target, EItemEnumDepth depth, ref Guid kind);
    }

    public interface IValueBool : IItem
    {
        void Get(out bool value);
        void Set(bool value);
    }

    public interface IValueFloat : IItem
    {
        void Get(out float value);
        void Set(float value);
        void GetMin(out float value);
        void GetMax(out float value);
    }

    public interface IValueU32 : IItem
    {
        void Get(out uint value);
        void Set(uint value);
        void GetMin(out uint value);
        void GetMax(out uint value);
    }

    public interface IValueGuid : IItem
    {
        void Get(ref Guid value);
        void Set(Guid value);
    }

    public interface IValueString : IItem
    {
        void Get(out string value);
        void Set(string value);
    }

    public interface IDataSystemEnumerator
    {
        void OpenDataSystem(string name, ref IStore store);
    }

    public interface DataSystemEnumerator : IDataSystemEnumerator
    {
    }

    public class DataSystemEnumeratorClass : DataSystemEnumerator
    {
        private static readonly Dictionary<string, Store> _systems = new Dictionary<string, Store>();

        public void OpenDataSystem(string name, ref IStore store)
        {
            lock (Item.Lock)
            {
                Store root;
                if (!_systems.TryGetValue(name, out root))
                {
                    root = new Store(name, null);
                    foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.xml", SearchOption.AllDirectories))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        try
                        {
                            doc.Load(file);
                        }
                        catch (XmlException)
                        {
                            continue;
                        }
                        XmlElement element = doc.DocumentElement[name];
                        if (element != null)
                            root.Load(element);
                    }
                    _systems[name] = root;
                }
                store = root;
            }
        }
    }

    internal abstract class Item : IItem
    {
        internal static readonly object Lock = new object();

        internal readonly string BaseName;
        internal Store Parent;

        protected Item(string baseName, Store parent)
        {
            BaseName = baseName;
            Parent = parent;
        }

        internal string Name
        {
            get
            {
                if (Parent == null || !Parent.IsIndexed(BaseName))
                    return BaseName;
                return BaseName + "[" + Parent.Children.Where(c => c.BaseName == BaseName).ToList().IndexOf(this) + "]";
            }
        }

        internal string Path
        {
            get { return Parent == null ? BaseName : Parent.Path + "." + Name; }
        }

        public void GetPath(ref string path)
        {
            lock (Lock)
                path = Path;
        }

        public abstract void Reset();

        internal abstract Item Clone(Store parent);

        /// <summary>
        /// Calls the monitors of every store above the item, outside the lock.
        /// </summary>
        internal static void Notify(Item item, Action<IStoreMonitorCom, string> call)
        {
            string path;
            List<IStoreMonitorCom> monitors = new List<IStoreMonitorCom>();
            lock (Lock)
            {
                path = item.Path;
                for (Store store = item.Parent; store != null; store = store.Parent)
                    monitors.AddRange(store.Monitors);
            }
            foreach (IStoreMonitorCom monitor in monitors)
                call(monitor, path);
        }
    }

    internal class Store : Item, IStore
    {
        internal readonly List<Item> Children = new List<Item>();
        internal readonly List<IStoreMonitorCom> Monitors = new List<IStoreMonitorCom>();
        private readonly HashSet<string> _indexed = new HashSet<string>();
        private readonly Dictionary<string, Item> _prototypes = new Dictionary<string, Item>();

        internal Store(string baseName, Store parent) : base(baseName, parent)
        {
        }

        internal bool IsIndexed(string baseName)
        {
            return _indexed.Contains(baseName);
        }

        internal void Load(XmlElement element)
        {
            List<XmlElement> elements = element.ChildNodes.OfType<XmlElement>().ToList();
            foreach (XmlElement child in elements)
            {
                if (elements.Count(e => e.Name == child.Name) > 1)
                    _indexed.Add(child.Name);

                Item item;
                if (child.HasAttribute("Value") && !child.ChildNodes.OfType<XmlElement>().Any())
                {
                    item = Value.Create(child.Name, this, child);
                }
                else
                {
                    Store store = new Store(child.Name, this);
                    store.Load(child);
                    item = store;
                }
                if (child.GetAttribute("Prototype") == "true")
                {
                    _indexed.Add(child.Name);
                    _prototypes[child.Name] = item;
                    continue;
                }
                Children.Add(item);
                if (!_prototypes.ContainsKey(child.Name))
                    _prototypes[child.Name] = item.Clone(null);
            }
        }

        private Item Find(string path)
        {
            Item item = this;
            foreach (string segment in path.Split('.'))
            {
                Store store = item as Store;
                if (store == null)
                    return null;
                item = store.Children.FirstOrDefault(c => c.Name == segment);
                if (item == null)
                    return null;
            }
            return item;
        }

        public void GetStoreItem(string path, out IItem item)
        {
            lock (Lock)
                item = Find(path) as Store;
        }

        public void GetValueItem(string path, out IItem item)
        {
            lock (Lock)
                item = Find(path) as Value;
        }

        /// <summary>
        /// Appends a store shaped like the first one of that name in the data file, with its
        /// values; it is indexed like its siblings.
        /// </summary>
        public void CreateItem(string name, ref IItem item)
        {
            Item created;
            lock (Lock)
            {
                Item prototype;
                created = _prototypes.TryGetValue(name, out prototype) ? prototype.Clone(this) : new Store(name, this);
                _indexed.Add(name);
                Children.Add(created);
            }
            item = created;
            Notify(created, (m, p) => m.OnItemAdded(p));
        }

        public void Delete()
        {
            Store parent = Parent;
            if (parent == null)
                return;
            string path;
            List<IStoreMonitorCom> monitors = new List<IStoreMonitorCom>();
            lock (Lock)
            {
                path = Path;
                for (Store store = parent; store != null; store = store.Parent)
                    monitors.AddRange(store.Monitors);
                parent.Children.Remove(this);
                Parent = null;
            }
            foreach (IStoreMonitorCom monitor in monitors)
                monitor.OnItemDeleted(path);
        }

        public void RegisterMonitor(ref IStoreMonitorCom monitor)
        {
            lock (Lock)
                Monitors.Add(monitor);
        }

        public void UnregisterMonitor(ref IStoreMonitorCom monitor)
        {
            lock (Lock)
                Monitors.Remove(monitor);
        }

        /// <summary>
        /// Reports the direct children, values and stores, in their order.
        /// </summary>
        public void EnumItems(ref IItemEnumTargetCom target, EItemEnumDepth depth, ref Guid kind)
        {
            List<string> paths;
            lock (Lock)
                paths = Children.Select(c => c.Path).ToList();
            foreach (string path in paths)
            {
                bool stop;
                target.OnEnumeratedItem(path, out stop);
                if (stop)
                    break;
            }
        }

        public override void Reset()
        {
            List<Item> children;
            lock (Lock)
                children = Children.ToList();
            foreach (Item child in children)
                child.Reset();
        }

        internal override Item Clone(Store parent)
        {
            Store store = new Store(BaseName, parent);
            store._indexed.UnionWith(_indexed);
            foreach (KeyValuePair<string, Item> prototype in _prototypes)
                store._prototypes[prototype.Key] = prototype.Value;
            foreach (Item child in Children)
                store.Children.Add(child.Clone(store));
            return store;
        }
    }

    internal abstract class Value : Item
    {
        protected Value(string baseName, Store parent) : base(baseName, parent)
        {
        }

        internal static Value Create(string name, Store parent, XmlElement element)
        {
            string text = element.GetAttribute("Value");
            bool b;
            Guid g;
            uint u;
            float f;
            if (name.StartsWith("sz"))
                return new StringValue(name, parent, text, null, null);
            if (bool.TryParse(text, out b))
                return new BoolValue(name, parent, b, false, true);
            if (Guid.TryParse(text, out g))
                return new GuidValue(name, parent, g, Guid.Empty, Guid.Empty);
            if ((name.StartsWith("u") || name.StartsWith("dw")) && uint.TryParse(text, out u))
                return new U32Value(name, parent, u, Limit(element, "Min", 0u, uint.Parse), Limit(element, "Max", uint.MaxValue, uint.Parse));
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                return new FloatValue(name, parent, f,
                    Limit(element, "Min", float.MinValue, s => float.Parse(s, CultureInfo.InvariantCulture)),
                    Limit(element, "Max", float.MaxValue, s => float.Parse(s, CultureInfo.InvariantCulture)));
            return new StringValue(name, parent, text, null, null);
        }

        private static T Limit<T>(XmlElement element, string attribute, T absent, Func<string, T> parse)
        {
            return element.HasAttribute(attribute) ? parse(element.GetAttribute(attribute)) : absent;
        }
    }

    /// <summary>
    /// A value with its default (the value it was loaded with) and its range; writes of another
    /// value are told to the monitors.
    /// </summary>
    internal abstract class Value<T> : Value
    {
        private T _value;
        protected readonly T Default;
        protected readonly T Min;
        protected readonly T Max;

        internal Value(string baseName, Store parent, T value, T min, T max) : base(baseName, parent)
        {
            _value = value;
            Default = value;
            Min = min;
            Max = max;
        }

        public void Get(out T value)
        {
            lock (Lock)
                value = _value;
        }

        public void Set(T value)
        {
            bool changed;
            lock (Lock)
            {
                changed = !EqualityComparer<T>.Default.Equals(_value, value);
                _value = value;
            }
            if (changed)
                Notify(this, (m, p) => m.OnValueChanged(p));
        }

        public void GetMin(out T value)
        {
            value = Min;
        }

        public void GetMax(out T value)
        {
            value = Max;
        }

        public override void Reset()
        {
            Set(Default);
        }

    }

    internal class BoolValue : Value<bool>, IValueBool
    {
        internal BoolValue(string baseName, Store parent, bool value, bool min, bool max) : base(baseName, parent, value, min, max)
        {
        }

        internal override Item Clone(Store parent)
        {
            return new BoolValue(BaseName, parent, Default, Min, Max);
        }
    }

    internal class FloatValue : Value<float>, IValueFloat
    {
        internal FloatValue(string baseName, Store parent, float value, float min, float max) : base(baseName, parent, value, min, max)
        {
        }

        internal override Item Clone(Store parent)
        {
            return new FloatValue(BaseName, parent, Default, Min, Max);
        }
    }

    internal class U32Value : Value<uint>, IValueU32
    {
        internal U32Value(string baseName, Store parent, uint value, uint min, uint max) : base(baseName, parent, value, min, max)
        {
        }

        internal override Item Clone(Store parent)
        {
            return new U32Value(BaseName, parent, Default, Min, Max);
        }
    }

    internal class StringValue : Value<string>, IValueString
    {
        internal StringValue(string baseName, Store parent, string value, string min, string max) : base(baseName, parent, value, min, max)
        {
        }

        internal override Item Clone(Store parent)
        {
            return new StringValue(BaseName, parent, Default, Min, Max);
        }
    }

    internal class GuidValue : Value<Guid>, IValueGuid
    {
        internal GuidValue(string baseName, Store parent, Guid value, Guid min, Guid max) : base(baseName, parent, value, min, max)
        {
        }

        void IValueGuid.Get(ref Guid value)
        {
            Guid current;
            Get(out current);
            value = current;
        }

        internal override Item Clone(Store parent)
        {
            return new GuidValue(BaseName, parent, Default, Min, Max);
        }
    }
}
