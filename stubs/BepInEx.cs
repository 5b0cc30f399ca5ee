// Stand-in for the BepInEx mod loader: only what the plug-in uses. The loader itself is not here;
// the host (example/ or the tests) creates the plug-in and calls its Awake as the loader does.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
