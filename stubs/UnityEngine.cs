// Stand-in for the Unity engine: only what the plug-in and the game stand-in use.
namespace UnityEngine
{
    public class MonoBehaviour { }

    public static class Debug
    {
        /// <summary>The game's log, written to standard error.</summary>
        public static void Log(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField
    {
        public string text = "";
    }
}
