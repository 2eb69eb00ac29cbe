// Stand-in for Zenject's DiContainer, binders and [Inject]: a small reflection container with the binding chains the game and framework write.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
        public bool Optional { get; set; }
    }

    public interface IInitializable { void Initialize(); }
    public interface ITickable { void Tick(); }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    // One fluent stage for every chain written (Bind..().To<T>().WithId(id).FromInstance(x).AsSingle().NonLazy()).
    public class ConcreteIdBinder
    {
        readonly DiContainer _container;
        internal readonly List<Type> Contracts;
        internal object Id;
        internal bool IsNonLazy;
        Type _concrete;
        bool _hasInstance;
        object _instance;
        bool _single;

        internal ConcreteIdBinder(DiContainer container, Type concrete, IEnumerable<Type> contracts)
        {
            _container = container;
            _concrete = concrete;
            Contracts = contracts.Distinct().ToList();
        }

        public ConcreteIdBinder WithId(object id) { Id = id; return this; }
        public ConcreteIdBinder To<TConcrete>() { _concrete = typeof(TConcrete); return this; }
        public ConcreteIdBinder FromInstance(object instance) { _hasInstance = true; _instance = instance; return this; }
        public ConcreteIdBinder AsSingle() { _single = true; return this; }
        public ConcreteIdBinder NonLazy() { IsNonLazy = true; return this; }

        internal bool Matches(Type contract, object id) => Contracts.Contains(contract) && Equals(Id, id);

        internal object GetInstance()
        {
            if (_hasInstance)
            {
                _container.InjectOnce(_instance);
                return _instance;
            }
            return _single ? _container.GetSingle(_concrete) : _container.Instantiate(_concrete);
        }
    }

    public class DiContainer
    {
        static readonly ConditionalWeakTable<object, object> Injected = new ConditionalWeakTable<object, object>();

        readonly List<ConcreteIdBinder> _bindings = new List<ConcreteIdBinder>();
        readonly Dictionary<Type, object> _singles = new Dictionary<Type, object>();

        public DiContainer() { }
        public DiContainer(DiContainer parent) { Parent = parent; }

        public DiContainer Parent { get; }

        // ---- binding ----
        ConcreteIdBinder Add(Type concrete, IEnumerable<Type> contracts)
        {
            var b = new ConcreteIdBinder(this, concrete, contracts);
            _bindings.Add(b);
            return b;
        }

        public ConcreteIdBinder Bind<TContract>() => Add(typeof(TContract), new[] { typeof(TContract) });
        public ConcreteIdBinder Bind<TContract1, TContract2>() => Add(typeof(TContract1), new[] { typeof(TContract1), typeof(TContract2) });
        public ConcreteIdBinder Bind(params Type[] contracts) => Add(contracts[0], contracts);
        public ConcreteIdBinder BindInterfacesTo<T>() => Add(typeof(T), typeof(T).GetInterfaces());
        public ConcreteIdBinder BindInterfacesAndSelfTo<T>() => Add(typeof(T), typeof(T).GetInterfaces().Append(typeof(T)));

        /// <summary>
        /// Empty in this stub because each Bind adds its binding at once; Zenject's FlushBindings
        /// finalizes bindings still being built.
        /// </summary>
        public void FlushBindings() { }

        // ---- resolving ----
        public T Resolve<T>() => (T)Resolve(typeof(T));
        public object Resolve(Type type) => ResolveCore(type, null, false, null);
        public T TryResolve<T>() where T : class => (T)ResolveCore(typeof(T), null, true, null);

        ConcreteIdBinder Find(Type type, object id)
        {
            // The first match wins, own container before parents, so a contract bound twice
            // resolves to the earlier binding here; Zenject's Resolve throws when the nearest
            // container with a match holds more than one.
            for (var c = this; c != null; c = c.Parent)
                foreach (var b in c._bindings)
                    if (b.Matches(type, id)) return b;
            return null;
        }

        internal object ResolveCore(Type type, object id, bool optional, string forWhat)
        {
            if (type == typeof(DiContainer) && id == null) return this;
            var binding = Find(type, id);
            if (binding != null) return binding.GetInstance();
            if (optional) return null;
            throw new ZenjectException($"Unable to resolve '{type}'" + (id != null ? $" with ID '{id}'" : "") + (forWhat != null ? $" while injecting {forWhat}" : ""));
        }

        internal void ResolveNonLazy()
        {
            foreach (var b in _bindings.Where(b => b.IsNonLazy).ToList()) b.GetInstance();
        }

        internal object GetSingle(Type concrete)
        {
            if (!_singles.TryGetValue(concrete, out var o))
                o = Instantiate(concrete, x => _singles[concrete] = x);
            return o;
        }

        // ---- creating and injecting ----
        public T Instantiate<T>() => (T)Instantiate(typeof(T));
        public object Instantiate(Type type) => Instantiate(type, null);

        internal object Instantiate(Type type, Action<object> onCreated)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new ZenjectException($"Cannot instantiate abstract type '{type}'");
            if (typeof(Component).IsAssignableFrom(type))
                throw new ZenjectException($"Cannot construct component '{type}' with new; bind it FromInstance");
            var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                       ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                       ?? ctors.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            object obj = ctor == null ? Activator.CreateInstance(type) : ctor.Invoke(ResolveArgs(ctor, type.Name));
            onCreated?.Invoke(obj);
            Inject(obj);
            return obj;
        }

        object[] ResolveArgs(MethodBase method, string owner) => method.GetParameters().Select(p =>
        {
            var a = p.GetCustomAttribute<InjectAttribute>();
            var v = ResolveCore(p.ParameterType, a?.Id, a?.Optional == true || p.HasDefaultValue, owner + "." + method.Name);
            return v ?? (p.HasDefaultValue ? p.DefaultValue : null);
        }).ToArray();

        public void Inject(object obj)
        {
            if (obj == null) return;
            Injected.AddOrUpdate(obj, null);
            var chain = new List<Type>();
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(flags))
                {
                    var a = f.GetCustomAttribute<InjectAttribute>();
                    if (a == null) continue;
                    var v = ResolveCore(f.FieldType, a.Id, a.Optional, t.Name + "." + f.Name);
                    if (v != null || !a.Optional) f.SetValue(obj, v);
                }
                foreach (var p in t.GetProperties(flags))
                {
                    var a = p.GetCustomAttribute<InjectAttribute>();
                    if (a == null || !p.CanWrite) continue;
                    var v = ResolveCore(p.PropertyType, a.Id, a.Optional, t.Name + "." + p.Name);
                    if (v != null || !a.Optional) p.SetValue(obj, v);
                }
            }
            foreach (var t in chain)
                foreach (var m in t.GetMethods(flags))
                    if (m.IsDefined(typeof(InjectAttribute)))
                        m.Invoke(obj, ResolveArgs(m, t.Name));
        }

        internal void InjectOnce(object obj)
        {
            if (obj == null || obj is string || obj.GetType().IsValueType || Injected.TryGetValue(obj, out _)) return;
            Inject(obj);
        }

        internal void InjectGameObject(GameObject go)
        {
            foreach (var mono in go.GetComponentsInChildren<MonoBehaviour>(true)) InjectOnce(mono);
        }

        // Clones the prefab with Awake held back, injects its behaviours, then lets Awake/OnEnable run (they see injected fields).
        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform = null)
        {
            var source = prefab is Component c ? c.gameObject : (GameObject)prefab;
            bool defer = GameObject.DeferAwake;
            GameObject.DeferAwake = true;
            try
            {
                var clone = Object.Instantiate(source, parentTransform);
                InjectGameObject(clone);
                return clone;
            }
            finally { GameObject.DeferAwake = defer; }
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
            => InstantiatePrefab(prefab, parentTransform).GetComponentInChildren<T>(true);

        // Lifecycle lists come from this container's own bindings only, as Zenject's kernels do.
        internal List<T> ResolveLocal<T>() => _bindings.ToList().Where(b => b.Matches(typeof(T), null))
            .Select(b => b.GetInstance()).Where(o => o != null).Distinct(ReferenceEqualityComparer.Instance).Cast<T>().ToList();
    }
}
