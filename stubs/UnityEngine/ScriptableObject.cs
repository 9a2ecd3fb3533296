// Stand-in for Unity's ScriptableObject, not the engine: only what the game's scripts call.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>A new instance with its serialized fields filled; Awake and OnEnable run at once.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject => EngineHost.CreateAsset<T>();
    }
}
