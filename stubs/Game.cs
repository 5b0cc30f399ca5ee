// Stand-in for the game's own classes (global namespace, as in the game): only the members the
// plug-in uses. Lines shown go to standard output behind the name of their terminal. The methods
// the plug-in patches are kept from inlining, so a patch applied after a caller was compiled runs.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public abstract class Terminal : MonoBehaviour
{
    public InputField m_input = new InputField();

    public void AddString(string text)
    {
        System.Console.WriteLine(GetType().Name + ": " + text);
    }
}

public class Chat : Terminal
{
    public static Chat instance;

    public Chat() { instance = this; }

    /// <summary>The game's own handling of the typed line; leaves m_input.text as typed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InputText() { }

    /// <summary>Says the text to everyone as the given talker type.</summary>
    public void SendText(Talker.Type type, string text)
    {
        AddString(type + ": " + text);
    }
}

public class Console : Terminal
{
    public static Console instance;

    public Console() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InputText() { }
}

public class Game : MonoBehaviour
{
    public bool m_firstSpawn = true;

    /// <summary>Spawns the local player when there is none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRespawn(float dt)
    {
        if (Player.m_localPlayer == null)
            Player.m_localPlayer = new Player();
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
}

public class Talker : MonoBehaviour
{
    public enum Type { Shout }
}
