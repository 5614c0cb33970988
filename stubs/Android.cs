// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI, jvalue)
// and the Unity player's activity. A Java class is resolved to the stand-in class of the same
// simple name in the StandIn.Android namespace; methods are called by name. The activity's launch
// intent holds the extras the host was given; UnitySendMessage delivers the plug-ins' callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal readonly object target;
        static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static long nextHandle = 0x1000;

        internal AndroidJavaObject(object target) { this.target = target; }

        public AndroidJavaObject(string className, params object[] args)
        {
            target = Activator.CreateInstance(Resolve(className), args.Select(Unwrap).ToArray());
        }

        internal static Type Resolve(string className)
        {
            string simple = className.Substring(className.LastIndexOf('.') + 1);
            Type t = typeof(AndroidJavaObject).Assembly.GetType("StandIn.Android." + simple);
            if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        static object Unwrap(object o) { return o is AndroidJavaObject j ? j.target : o; }

        protected static object Invoke(Type type, object target, string method, object[] args)
        {
            // A lone null argument arrives as a null params array, as it does in Unity.
            args = (args ?? new object[1]).Select(Unwrap).ToArray();
            // A method is picked by its name and argument count alone, and the first match wins,
            // while Unity picks the Java method whose signature fits the argument types.
            var m = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method);
            var ps = m.GetParameters();
            for (int i = 0; i < args.Length; i++)
                if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) args[i] = Convert.ChangeType(args[i], ps[i].ParameterType);
            try { return m.Invoke(m.IsStatic ? null : target, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        protected static T Wrap<T>(object r)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return r == null ? default(T) : (T)(object)new AndroidJavaObject(r);
            return r == null ? default(T) : (T)Convert.ChangeType(r, typeof(T));
        }

        public void Call(string method, params object[] args) { Invoke(target.GetType(), target, method, args); }
        public T Call<T>(string method, params object[] args) { return Wrap<T>(Invoke(target.GetType(), target, method, args)); }

        public IntPtr GetRawObject() { return Handle(target); }
        public IntPtr GetRawClass() { return Handle(target.GetType()); }

        internal static IntPtr Handle(object o)
        {
            lock (handles)
            {
                foreach (var kv in handles) if (ReferenceEquals(kv.Value, o)) return kv.Key;
                var h = new IntPtr(nextHandle++);
                handles[h] = o;
                return h;
            }
        }
        internal static object FromHandle(IntPtr h) { lock (handles) return handles.TryGetValue(h, out var o) ? o : null; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly Type type;
        public AndroidJavaClass(string className) : base((object)null) { type = Resolve(className); }

        public T GetStatic<T>(string field)
        {
            var p = type.GetProperty(field, BindingFlags.Public | BindingFlags.Static);
            object v = p != null ? p.GetValue(null) : type.GetField(field, BindingFlags.Public | BindingFlags.Static).GetValue(null);
            return Wrap<T>(v);
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>
    /// Only the object field l exists here, while Unity's jvalue also has fields for the primitive
    /// types.
    /// </summary>
    public struct jvalue
    {
        public IntPtr l;
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// The sig argument is ignored and the method is found by name, while Unity uses the JNI
        /// signature to choose among overloads.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig)
        {
            var type = (Type)AndroidJavaObject.FromHandle(clazz);
            return AndroidJavaObject.Handle(type.GetMethod(name));
        }

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var m = (MethodInfo)AndroidJavaObject.FromHandle(methodID);
            m.Invoke(AndroidJavaObject.FromHandle(obj), args.Select(a => (object)a.l).ToArray());
        }
    }
}

namespace StandIn.Android
{
    /// <summary>Stands in for com.unity3d.player.UnityPlayer.</summary>
    public static class UnityPlayer
    {
        public static Activity currentActivity { get; } = new Activity();

        /// <summary>Delivers a plug-in's callback to the named object, as the player does.</summary>
        public static void UnitySendMessage(string objectName, string method, string message)
        {
            var go = GameObject.Find(objectName);
            if (go == null) { Engine.Log("UnitySendMessage: no object " + objectName); return; }
            go.SendMessage(method, message);
        }
    }

    public class Activity
    {
        public Intent getIntent() { return Intent.launch; }
    }

    public class Intent
    {
        /// <summary>The extras the host was started with.</summary>
        public static Intent launch = new Intent();
        public readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        public string getStringExtra(string name) { return extras.TryGetValue(name, out var v) ? v : null; }
    }
}
