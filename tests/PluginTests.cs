// The plug-in's jobs, with the plug-in loaded once as the loader and the engine load it and the
// game's classes driven as the game drives them. Its state is static: the tests share one class,
// so they run one after another.
using System;
using System.Collections.Generic;
using System.IO;
using selvevo;
using Xunit;

public class PluginTests
{
    static readonly StringWriter Output = new StringWriter();
    static readonly string MessagesFile, SettingsFile;

    static PluginTests()
    {
        // A new folder for each run, named with a GUID without dashes, so saved messages and
        // settings never meet those of earlier runs.
        string folder = Path.Combine(Path.GetTempPath(), "ihavearrived-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        var plugin = new IHaveArrived();
        typeof(IHaveArrived).GetMethod("Awake", IHaveArrived.Flags).Invoke(plugin, null);
        // The paths are read from the plug-in's own static fields, using its binding flags, so the
        // tests write exactly the files it loads.
        MessagesFile = (string)typeof(IHaveArrived).GetField("FilenameMessages", IHaveArrived.Flags).GetValue(null);
        SettingsFile = (string)typeof(IHaveArrived).GetField("FilenameSettings", IHaveArrived.Flags).GetValue(null);
        new Chat();
        new Console();
        // Redirected only after set-up; Debug.Log writes to standard error and so never reaches
        // Output.
        System.Console.SetOut(Output);
    }

    static void Start(bool announce, params string[] messages)
    {
        // Replaces the list and the flag and writes them out, so a later reload or new
        // IHaveArrived reads this test's state back instead of what an earlier test left.
        IHaveArrived.Messages = new List<string>(messages);
        IHaveArrived.AnnounceArrival = announce;
        IHaveArrived.WriteFile();
    }

    static string[] Shown()
    {
        // Empty entries are dropped, so a step that prints nothing gives an empty array, which
        // Assert.Empty relies on.
        string[] lines = Output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Output.GetStringBuilder().Clear();
        return lines;
    }

    /// <summary>Types a line into the console, or the chat, as a player pressing Enter.</summary>
    static string[] Type(string line, bool chat = false)
    {
        // InputText is one of the methods the plug-in patches, and the typed line is taken from
        // m_input.text, so the text must be set before the call.
        if (chat)
        {
            Chat.instance.m_input.text = line;
            Chat.instance.InputText();
        }
        else
        {
            Console.instance.m_input.text = line;
            Console.instance.InputText();
        }
        return Shown();
    }

    /// <summary>The first frames after the player joins the game's world, or dies in it.</summary>
    static string[] Spawn(Game game)
    {
        Player.m_localPlayer = null;
        for (int frame = 0; frame < 3; frame++)
            game.UpdateRespawn(0.02f);
        return Shown();
    }

    [Fact]
    public void LoadReadsMessagesAndSettingsWithAnnouncingOnUnlessSetOff()
    {
        // The empty second line is kept as a message, not dropped.
        File.WriteAllLines(MessagesFile, new[] { "Hi", "" });
        File.WriteAllLines(SettingsFile, new[] { "announce=false" });
        new IHaveArrived();
        Assert.Equal(new[] { "Hi", "" }, IHaveArrived.Messages);
        Assert.False(IHaveArrived.AnnounceArrival);

        // Neither line turns announcing off: "maybe" is no boolean and the second key differs in
        // case.
        File.WriteAllLines(SettingsFile, new[] { "announce=maybe", "Announce=false" });
        new IHaveArrived();
        Assert.True(IHaveArrived.AnnounceArrival);
        File.Delete(SettingsFile);
        // Set false first, so the true after a fresh load can only come from the default used when
        // the settings file is missing.
        IHaveArrived.AnnounceArrival = false;
        new IHaveArrived();
        Assert.True(IHaveArrived.AnnounceArrival);
    }

    [Fact]
    public void FirstSpawnShoutsOnceAndClearsTheGamesFlag()
    {
        Start(true, "Hello there");
        var game = new Game();
        Assert.Equal(new[] { "Chat: Shout: Hello there" }, Spawn(game));
        // The plug-in clears the game's flag, and a second spawn with the same Game shows no
        // shout.
        Assert.False(game.m_firstSpawn);
        Assert.Empty(Spawn(game));
    }

    [Fact]
    public void NoShoutWhenAnnouncingIsOffOrThereAreNoMessages()
    {
        Start(false, "Hello there");
        Assert.Empty(Spawn(new Game()));
        Start(true);
        Assert.Empty(Spawn(new Game()));
    }

    [Fact]
    public void ArrivedShowsVersionCommandsAndStatusUnderEachName()
    {
        Start(false, "a", "b");
        foreach (string name in new[] { "arrived", "ihavearrived", "IHA" })
        {
            string[] shown = Type(name);
            Assert.Equal("Console: <color=purple>I have arrived! (by selvevo)</color> [1.0.0.0]", shown[0]);
            // The command list is not pinned line by line; one line starting with the remove
            // command is enough.
            Assert.Contains(shown, line => line.StartsWith("Console: /arrived remove "));
            Assert.Contains("Console: <color=orange>EXAMPLE:</color> /arrived list", shown);
            // The status lines come last: the flag, then the count, 2 for "a" and "b".
            Assert.Equal("Console: Announcing Arrival: <color=red>OFF</color>", shown[^2]);
            Assert.Equal("Console: Saved Messages: <color=green>2</color>", shown[^1]);
        }
    }

    [Fact]
    public void HelpAddsTheModsLine()
    {
        Assert.Equal(new[] { "Console: arrived - <color=red>[MOD]</color> show settings for the i have arrived mod" }, Type("help"));
    }

    [Fact]
    public void AddAppendsAnswersItsIndexAndSavesButNotWithoutText()
    {
        Start(true, "a");
        Assert.Equal(new[] { "Console: <color=green>New message 'I have returned!' has been added at index 1.</color>" }, Type("arrived add I have returned!"));
        // Add with no text prints nothing, and the reload below shows it added nothing either.
        Assert.Empty(Type("arrived add"));
        Type("arrived reload");
        Assert.Equal(new[] { "a", "I have returned!" }, IHaveArrived.Messages);
    }

    [Fact]
    public void RemoveAnswersRemovesAndSavesButIgnoresABadIndex()
    {
        Start(true, "a", "b");
        // 2 and -1 are outside the two messages, x is no number and the last line gives no index;
        // each prints nothing and removes nothing.
        foreach (string line in new[] { "arrived remove 2", "arrived remove -1", "arrived remove x", "arrived remove" })
            Assert.Empty(Type(line));
        Assert.Equal(new[] { "Console: <color=red>Index 0 containing 'a' has been removed.</color>" }, Type("arrived remove 0"));
        Type("arrived reload");
        Assert.Equal(new[] { "b" }, IHaveArrived.Messages);
    }

    [Fact]
    public void ListShowsEachMessageWithItsIndex()
    {
        Start(true, "a", "b");
        Assert.Equal(new[] { "Console: 0: a", "Console: 1: b" }, Type("arrived list"));
    }

    [Fact]
    public void ClearDeletesAllMessagesAndSaves()
    {
        Start(true, "a", "b");
        Assert.Equal(new[] { "Console: <color=red>All arrival messages have been deleted.</color>" }, Type("arrived clear"));
        Type("arrived reload");
        Assert.Empty(IHaveArrived.Messages);
    }

    [Fact]
    public void ReloadAnswersThenReadsBothFilesAgain()
    {
        Start(true, "a");
        File.WriteAllLines(MessagesFile, new[] { "b", "c" });
        File.WriteAllLines(SettingsFile, new[] { "announce=false" });
        Assert.Equal(new[] { "Console: <color=green>Messages and Settings have been reloaded.</color>" }, Type("arrived reload"));
        Assert.Equal(new[] { "b", "c" }, IHaveArrived.Messages);
        Assert.False(IHaveArrived.AnnounceArrival);
    }

    [Fact]
    public void SwitchSetsAnnouncingAndSavesButAnswersAnyOtherValueWithAnError()
    {
        Start(true);
        Assert.Equal(new[] { "Console: Announcing Arrival: <color=red>OFF</color>" }, Type("arrived off"));
        Type("arrived reload");
        Assert.False(IHaveArrived.AnnounceArrival);
        Assert.Equal(new[] { "Console: Announcing Arrival: <color=green>ON</color>" }, Type("arrived TRUE"));
        // An unknown value keeps the flag TRUE set, and the reload shows that TRUE was saved.
        Assert.Equal(new[] { "Console: <color=red>Error:</color> Invalid value 'maybe' for 'Announcing Arrival'" }, Type("arrived maybe"));
        Type("arrived reload");
        Assert.True(IHaveArrived.AnnounceArrival);
    }

    [Fact]
    public void ChatTakesOnlySlashLinesAndTheConsoleBoth()
    {
        Start(true, "a");
        // In the chat a line without a leading slash is left to the game; the console takes the
        // command with or without one.
        Assert.Empty(Type("arrived list", chat: true));
        Assert.Equal(new[] { "Chat: 0: a" }, Type("/arrived list", chat: true));
        Assert.Equal(new[] { "Console: 0: a" }, Type("/arrived list"));
    }
}
