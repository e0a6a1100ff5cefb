// Stand-in for Unity's Java bridge (AndroidJavaObject/AndroidJavaClass) and the Java side of an Android phone that the
// game calls through it. Java classes that have a stand-in are named in s_classes: the UnityPlayer class with its
// current activity (package name, package manager, and the application's meta-data, which has no entries, so
// getString answers null as Android does for an absent key) and the plug-ins in stubs/Android/ (the ad manager, the
// SdkManager's SDK). Any other class, and a member a stand-in does not have, answers nothing (default values).
// UnitySendMessage, the way Java answers the game, reaches the named object on the next frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // Java classes with a stand-in, by name; a class's static members are the instance members of its object.
        static readonly Dictionary<string, JavaObject> s_classes = new Dictionary<string, JavaObject>
        {
            ["com.unity3d.player.UnityPlayer"] = new UnityPlayer(),
            ["com.landetro.ads.ADManager"] = new AdManager(),
            ["host.AndroidSdk"] = new SdkPlugin(),
        };

        static List<string[]> s_messages = new List<string[]>();

        // The Java object or value behind this reference (null when the class has no stand-in).
        readonly object m_java;

        public AndroidJavaObject(string className, params object[] args) { }

        internal AndroidJavaObject(object java) { m_java = java; }

        internal static JavaObject JavaClass(string className)
        {
            JavaObject java;
            return s_classes.TryGetValue(className, out java) ? java : null;
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(Invoke(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(Invoke(methodName, args)); }
        public FieldType Get<FieldType>(string fieldName) { return Answer<FieldType>(Field(fieldName)); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(Field(fieldName)); }
        public void Dispose() { }

        object Invoke(string methodName, object[] args)
        {
            var java = m_java as JavaObject;
            if (java == null)
                return methodName == "toString" && m_java != null ? m_java.ToString() : null;
            return java.Call(methodName, args ?? new object[0]);
        }

        object Field(string fieldName)
        {
            var java = m_java as JavaObject;
            FieldInfo f = java == null ? null : java.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return f == null ? null : f.GetValue(java);
        }

        // A Java object comes back as a new reference to it, a Java null as null.
        static T Answer<T>(object value)
        {
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(value);
            return (T)value;
        }

        // UnityPlayer.UnitySendMessage: the game object of that name gets the message on the next frame.
        internal static void UnitySendMessage(string objectName, string methodName, string message)
        {
            s_messages.Add(new[] { objectName, methodName, message });
        }

        // Run by the frame loop: delivers what Java sent before this frame.
        internal static void DeliverMessages()
        {
            List<string[]> due = s_messages;
            s_messages = new List<string[]>();
            foreach (string[] m in due)
            {
                GameObject target = GameObject.Find(m[0]);
                if (target == null)
                    Debug.LogWarning("UnitySendMessage: object " + m[0] + " not found");
                else
                    target.SendMessage(m[1], m[2], SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static void ClearMessages() { s_messages.Clear(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(JavaClass(className)) { }
    }

    // A Java object of a stand-in: a method call runs its C# method of the same name with those arguments (missing
    // trailing ones take their defaults); a field read gives its field of the same name.
    internal abstract class JavaObject
    {
        internal object Call(string methodName, object[] args)
        {
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != methodName || ps.Length < args.Length || (ps.Length > args.Length && !ps[args.Length].IsOptional))
                    continue;
                var all = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    all[i] = i < args.Length ? args[i] : ps[i].DefaultValue;
                return m.Invoke(this, all);
            }
            return null;
        }
    }

    // com.unity3d.player.UnityPlayer: the game's activity.
    internal class UnityPlayer : JavaObject
    {
        readonly Activity currentActivity = new Activity();
    }

    // The game's activity with its package manager and application info.
    internal class Activity : JavaObject
    {
        readonly PackageManager m_packageManager = new PackageManager();

        string getPackageName() { return Application.identifier; }

        PackageManager getPackageManager() { return m_packageManager; }

        // The activity's own link to the app's store page; there is no store app here to open.
        void goToMarket() { Debug.Log("[Activity] goToMarket: no store app on this device"); }
    }

    internal class PackageManager : JavaObject
    {
        ApplicationInfo getApplicationInfo(string packageName, int flags) { return new ApplicationInfo(); }
    }

    internal class ApplicationInfo : JavaObject
    {
        readonly Bundle metaData = new Bundle();
    }

    // android.os.Bundle of the application's meta-data: none are declared, so every key is absent.
    internal class Bundle : JavaObject
    {
        string getString(string key) { return null; }
    }
}
