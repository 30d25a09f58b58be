// Stand-in for Il2CppInterop and the Il2CppSystem types it generates (the bridge between the game's
// IL2CPP runtime and managed plug-ins). Not the real thing: there is no native runtime here, objects are
// plain managed objects, and a "pointer" is a handle into a table of them, so class pointers, method
// pointers and runtime_invoke still do their work.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Il2CppInterop.Runtime
{
    // The table behind every pointer: objects, classes (System.Type) and methods (MethodBase).
    internal static class Handles
    {
        private static nint _next = 0x1000;
        private static readonly Dictionary<nint, object> Items = new();

        internal static nint Bind(object item)
        {
            var handle = _next += 8;
            Items[handle] = item;
            return handle;
        }

        internal static object Get(nint handle) => Items.TryGetValue(handle, out var item) ? item : null;
    }

    public static class DelegateSupport
    {
        public static TIl2Cpp ConvertDelegate<TIl2Cpp>(Delegate @delegate) where TIl2Cpp : InteropTypes.Il2CppObjectBase
        {
            var wrapper = (TIl2Cpp)Activator.CreateInstance(typeof(TIl2Cpp), true);
            ((Il2CppSystem.Delegate)(object)wrapper).Managed = @delegate;
            return wrapper;
        }
    }

    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(Type type) => new(type);
    }

    public static class Il2CppClassPointerStore<T>
    {
        /// <summary>
        /// Every type gets a handle here on first use, registered or not; in Il2CppInterop a
        /// plug-in's own class has no class pointer until ClassInjector registers it.
        /// </summary>
        public static nint NativeClassPtr = Handles.Bind(typeof(T));
    }

    public class Il2CppException : Exception
    {
        public Il2CppException(string message) : base(message) { }

        public static void RaiseExceptionIfNecessary(nint returnedException)
        {
            if (returnedException != 0)
                throw new Il2CppException(Handles.Get(returnedException)?.ToString() ?? "native exception");
        }
    }

    public static unsafe class IL2CPP
    {
        // A class's method by name and parameter count; ".ctor" is its constructor.
        public static nint il2cpp_class_get_method_from_name(nint klass, string name, int argsCount)
        {
            if (Handles.Get(klass) is not Type type) return 0;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // The parameter count must match exactly, so a count of -1 finds nothing here, whereas
            // the IL2CPP runtime takes -1 to mean any count.
            MethodBase found = name == ".ctor"
                ? Array.Find(type.GetConstructors(all), c => c.GetParameters().Length == argsCount)
                : Array.Find(type.GetMethods(all), m => m.Name == name && m.GetParameters().Length == argsCount);
            return found == null ? 0 : Handles.Bind(found);
        }

        // Runs the method on the object; a constructor runs on the existing object, as the native one does.
        public static nint il2cpp_runtime_invoke(nint method, nint obj, void** param, ref nint exc)
        {
            try
            {
                // The param array is ignored and every method is called without arguments, so only
                // parameterless methods and constructors run here; the IL2CPP runtime passes param
                // on to the method.
                var result = ((MethodBase)Handles.Get(method)).Invoke(Handles.Get(obj), null);
                return result == null ? 0 : Handles.Bind(result);
            }
            catch (TargetInvocationException e)
            {
                exc = Handles.Bind(e.InnerException);
                return 0;
            }
        }
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class HideFromIl2CppAttribute : Attribute { }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));

        // The game's own types are native already; a plug-in's type exists there only once registered.
        internal static bool IsKnown(Type type) =>
            type.Assembly == typeof(ClassInjector).Assembly || Registered.Contains(type);
    }
}

namespace Il2CppInterop.Runtime.Runtime
{
    public struct Il2CppClass { }

    public static unsafe class UnityVersionHandler
    {
        public static VersionSpecific.Class.INativeClassStruct Wrap(Il2CppClass* classPointer) =>
            new VersionSpecific.Class.NativeClassStruct();
    }
}

namespace Il2CppInterop.Runtime.Runtime.VersionSpecific.Class
{
    public interface INativeClassStruct { }

    internal sealed class NativeClassStruct : INativeClassStruct
    {
        public bool HasReferences { get; set; }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private nint _pointer;

        public Il2CppObjectBase() { }

        public Il2CppObjectBase(nint pointer) => _pointer = pointer;

        public nint Pointer => _pointer != 0 ? _pointer : _pointer = Handles.Bind(this);

        public T Cast<T>() where T : Il2CppObjectBase =>
            this as T ?? throw new InvalidCastException($"{GetType().Name} is not a {typeof(T).Name}.");

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        // A field-for-field copy with a pointer of its own.
        internal Il2CppObjectBase Copy()
        {
            var copy = (Il2CppObjectBase)MemberwiseClone();
            copy._pointer = 0;
            return copy;
        }

        // Made through the (IntPtr) constructor where the type has one, as Il2CppInterop does.
        internal static object Create(Type type)
        {
            var native = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
            var plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (plain == null && native != null)
            {
                var made = (Il2CppObjectBase)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                native.Invoke(made, new object[] { Handles.Bind(made) });
                return made;
            }
            return Activator.CreateInstance(type, true);
        }
    }

    // Lists, arrays and events copied into a cloned hierarchy, each element passed through 'map'.
    internal interface ICopyable
    {
        object CopyWith(Func<object, object> map);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public abstract class Il2CppArrayBase<T> : Il2CppObjectBase
    {
        internal T[] Items;

        public int Length => Items.Length;

        /// <summary>
        /// Read-only here; Il2CppInterop's array indexer can also set an element.
        /// </summary>
        public T this[int index] => Items[index];
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>, ICopyable where T : Il2CppObjectBase
    {
        public Il2CppReferenceArray(long size) => Items = new T[size];

        public Il2CppReferenceArray(T[] arr) => Items = (T[])arr.Clone();

        object ICopyable.CopyWith(Func<object, object> map) => new Il2CppReferenceArray<T>(Array.ConvertAll(Items, item => (T)map(item)));
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public Object() { }
        public Object(nint pointer) : base(pointer) { }

        public Type GetIl2CppType() => new(GetType());
    }

    public class Type : Object
    {
        internal readonly System.Type Managed;

        internal Type(System.Type managed) => Managed = managed;

        public string Name => Managed.Name;
    }

    public class Delegate : Object
    {
        internal System.Delegate Managed;

        internal object Call(params object[] args) => Managed?.DynamicInvoke(args);
    }

    public class MulticastDelegate : Delegate { }

    public sealed class Action<T> : MulticastDelegate
    {
        public void Invoke(T obj) => Call(obj);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Object, IEnumerable<T>, Il2CppInterop.Runtime.InteropTypes.ICopyable
    {
        internal readonly System.Collections.Generic.List<T> Items = new();

        public List() { }

        public int Count => Items.Count;

        /// <summary>
        /// Read-only here; the Il2CppSystem list indexer can also set an item.
        /// </summary>
        public T this[int index] => Items[index];

        public void Add(T item) => Items.Add(item);
        public void Clear() => Items.Clear();

        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Items.GetEnumerator();

        object Il2CppInterop.Runtime.InteropTypes.ICopyable.CopyWith(Func<object, object> map)
        {
            var copy = new List<T>();
            foreach (var item in Items) copy.Add((T)map(item));
            return copy;
        }
    }
}
