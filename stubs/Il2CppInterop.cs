// Stand-in for Il2CppInterop: the base of every game and Unity object (Pointer, TryCast, GetIl2CppType),
// the registration of the plug-in's own components (ClassInjector) and Il2CppSystem's List.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next = 0x10000;

        public Il2CppObjectBase() : this(Injection.ClassInjector.NewPointer())
        {
        }

        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        /// <summary>The native object; another for every object.</summary>
        public IntPtr Pointer { get; }

        /// <summary>This object as T, or null when it is of another type.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        public Type GetIl2CppType() => GetType();

        internal static long Next() => Interlocked.Add(ref _next, 0x10);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new();

        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));

        /// <summary>A managed type can only be created on the native side once it is registered.</summary>
        internal static bool IsRegistered(Type type) => Registered.Contains(type);

        internal static IntPtr NewPointer() => (IntPtr)InteropTypes.Il2CppObjectBase.Next();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}
