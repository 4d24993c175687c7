// Stand-in for UnityEngine.ScriptableObject (Unity engine core).
// A data object outside any GameObject. CreateInstance makes one and runs its Awake and OnEnable
// messages if it declares them; there is no asset database: data files are read by Resources.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.RegisterScriptableObject(so);
            return so;
        }

        /// <summary>A made ScriptableObject (CreateInstance or a copy) is registered and gets Awake then OnEnable.</summary>
        internal static void Awaken(ScriptableObject so)
        {
            EngineLoop.SendMessage(so, "Awake");
            EngineLoop.SendMessage(so, "OnEnable");
        }
    }
}
