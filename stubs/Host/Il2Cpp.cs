// Stand-in for Il2CppInterop's runtime types and Il2CppSystem collections: not the interop
// library. Plain managed arrays and lists with the members the mod calls.
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _next = 0x1000;
        /// <summary>The native object's address; here a unique number per object.</summary>
        public nint Pointer { get; } = (nint)System.Threading.Interlocked.Increment(ref _next);
        public T TryCast<T>() where T : class => this as T;
        public int GetInstanceID() => (int)Pointer;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : struct
    {
        readonly T[] _a;
        public Il2CppStructArray(long n) { _a = new T[n]; }
        public Il2CppStructArray(T[] a) { _a = a; }
        public T this[int i] { get => _a[i]; set => _a[i] = value; }
        public int Length => _a.Length;
        public static implicit operator T[](Il2CppStructArray<T> a) => a?._a;
        public static implicit operator Il2CppStructArray<T>(T[] a) => a == null ? null : new Il2CppStructArray<T>(a);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
    public class HashSet<T> : System.Collections.Generic.HashSet<T> { }
}
