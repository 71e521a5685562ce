// Stand-in for UnityEngine's AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy and AndroidJNIHelper (no Android device is rebuilt): calls go by reflection to the C# "Java" classes in stubs/AndroidJava.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal object _java;  // the Java-side object; null for a class
        internal Type _class;
        GCHandle _handle;

        internal AndroidJavaObject(object java) { _java = java; _class = java.GetType(); }
        internal AndroidJavaObject(Type cls) { _class = cls; }
        public AndroidJavaObject(string className, params object[] args)
        {
            // The class name is looked up in AndroidJava.JavaClasses rather than loaded through
            // JNI as in Unity, and the constructor is the first public one whose parameter types
            // accept the unwrapped arguments.
            _class = AndroidJava.JavaClasses.Find(className);
            var a = Unwrap(args);
            var ctor = Pick(_class.GetConstructors(), a) ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " for " + a.Length + " arguments");
            _java = Invoke(ctor, null, a);
        }

        /// <summary>A Java object as the game sees it: wrapped, unless it is a plain value.</summary>
        internal static object Wrap(object java, Type want)
        {
            if (java == null) return null;
            if (typeof(AndroidJavaObject).IsAssignableFrom(want)) return new AndroidJavaObject(java);
            if (want.IsArray && java is Array arr)
            {
                var copy = Array.CreateInstance(want.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Wrap(arr.GetValue(i), want.GetElementType()), i);
                return copy;
            }
            if (want == typeof(string) && !(java is string)) return java.ToString();
            if (!want.IsInstanceOfType(java)) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + java.GetType().Name + " is not " + want.Name);
            return java;
        }
        static object[] Unwrap(object[] args) { return (args ?? new object[] { null }).Select(a => a is AndroidJavaObject o ? o._java ?? (object)o._class : a).ToArray(); }

        internal static T Pick<T>(T[] members, object[] args) where T : MethodBase
        {
            return members.FirstOrDefault(m =>
            {
                var ps = m.GetParameters();
                if (ps.Length != args.Length) return false;
                for (int i = 0; i < ps.Length; i++)
                    if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
                return true;
            });
        }
        static object Invoke(MethodBase m, object target, object[] args)
        {
            try { return m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException?.Message ?? e.Message); }
        }

        object CallMethod(string name, object target, BindingFlags flags, object[] args)
        {
            var a = Unwrap(args);
            if (name == "toString" && a.Length == 0 && target != null) return target.ToString();
            var m = Pick(_class.GetMethods(flags | BindingFlags.Public).Where(x => x.Name == name).ToArray(), a)
                ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + name + " with " + a.Length + " arguments in " + _class.Name);
            return Invoke(m, target, a);
        }
        object Field(string name, BindingFlags flags)
        {
            flags |= BindingFlags.Public;
            var f = _class.GetField(name, flags);
            if (f != null) return f.GetValue(_java);
            var p = _class.GetProperty(name, flags) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: no field " + name + " in " + _class.Name);
            return p.GetValue(_java);
        }

        public void Call(string methodName, params object[] args) { CallMethod(methodName, _java, BindingFlags.Instance, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Wrap(CallMethod(methodName, _java, BindingFlags.Instance, args), typeof(T)); }
        public void CallStatic(string methodName, params object[] args) { CallMethod(methodName, null, BindingFlags.Static, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Wrap(CallMethod(methodName, null, BindingFlags.Static, args), typeof(T)); }
        public T Get<T>(string fieldName) { return (T)Wrap(Field(fieldName, BindingFlags.Instance), typeof(T)); }
        public T GetStatic<T>(string fieldName) { return (T)Wrap(Field(fieldName, BindingFlags.Static), typeof(T)); }

        /// <summary>A handle on the Java-side object, for AndroidJNIHelper.</summary>
        public IntPtr GetRawObject()
        {
            if (_java == null) return IntPtr.Zero;
            // Unlike Unity, which hands back a JNI reference, this gives a GCHandle to the C#
            // object; it is allocated on the first call and reused after that.
            if (!_handle.IsAllocated) _handle = GCHandle.Alloc(_java);
            return GCHandle.ToIntPtr(_handle);
        }

        /// <summary>
        /// Only that GCHandle is freed, while Unity's Dispose deletes the JNI global reference.
        /// </summary>
        public void Dispose() { if (_handle.IsAllocated) _handle.Free(); GC.SuppressFinalize(this); }
        ~AndroidJavaObject() { if (_handle.IsAllocated) _handle.Free(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(AndroidJava.JavaClasses.Find(className)) { }
    }

    /// <summary>A C# object implementing a Java interface: the Java side calls its methods by name through Invoke.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;
        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }

        /// <summary>Calls this proxy's public method of that name whose parameters take the arguments (Java objects wrapped where an AndroidJavaObject is wanted).</summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var ms = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                .OrderByDescending(m => m.GetParameters().Where((p, i) => args[i] != null && p.ParameterType.IsInstanceOfType(args[i])).Count());
            foreach (var m in ms)
            {
                var ps = m.GetParameters();
                object[] a;
                try { a = args.Select((x, i) => Wrap(x, ps[i].ParameterType)).ToArray(); }
                catch (AndroidJavaException) { continue; }
                var r = m.Invoke(this, a);
                return r == null ? null : r as AndroidJavaObject ?? new AndroidJavaObject(r);
            }
            throw new AndroidJavaException("No such proxy method: " + GetType().Name + "." + methodName);
        }
        static object Wrap(object x, Type want) { return AndroidJavaObject.Wrap(x, want); }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>The Java array behind a raw handle, as a C# array (Java objects wrapped).</summary>
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array)
        {
            if (array == IntPtr.Zero) return default(ArrayType);
            // The pointer must be a GCHandle from GetRawObject, where Unity takes a JNI array
            // reference.
            return (ArrayType)AndroidJavaObject.Wrap(GCHandle.FromIntPtr(array).Target, typeof(ArrayType));
        }
    }
}
