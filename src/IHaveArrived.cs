/*
 * Loads saved arrival messages and an announce switch when the plugin is constructed and applies
 * all Harmony patches in the assembly in Awake. It then shouts one randomly chosen message in chat
 * when the player first enters a world. A prefix and a postfix on Game.UpdateRespawn work as a
 * pair through the FirstLogin flag: the prefix notices the first spawn, and the postfix waits for
 * the local player. The static Messages list and AnnounceArrival switch are shared with the chat
 * commands, which edit them and save them with WriteFile.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace selvevo
{
    /// <summary>
    /// Class containing the actual mod, built on BepInEx
    /// </summary>
    [BepInPlugin(GUID, DisplayName, Version)]
    [HarmonyPatch]
    public class IHaveArrived : BaseUnityPlugin
    {
        public const string GUID = "de.selvevo.ihavearrived";
        public const string DisplayName = "I have arrived! (by selvevo)";
        public const string Version = "1.0.0.0";
        public const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Data lives in a folder under the user's roaming application data directory.
        /// </summary>
        private static readonly string AppDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "selvevo", "ValheimIHaveArrived");
        private static readonly string FilenameMessages = Path.Combine(AppDataPath, "messages.txt");
        private static readonly string FilenameSettings = Path.Combine(AppDataPath, "settings.cfg");
        private static bool FirstLogin = false;
        /// <summary>
        /// Shared mutable state: the chat commands edit this list directly, and LoadFile replaces
        /// it with a new instance.
        /// </summary>
        public static List<string> Messages = new List<string>();
        /// <summary>
        /// Static initializers run in textual order, so this reads AnnounceArrivalDefault while it
        /// is still false. The value in use comes from LoadFile, which the constructor calls and
        /// which assigns the default first.
        /// </summary>
        public static bool AnnounceArrival = AnnounceArrivalDefault;
        public static readonly bool AnnounceArrivalDefault = true;
        public static System.Random Rand = new System.Random();

        /// <summary>
        /// Called right after the mod is loaded
        /// </summary>
        public IHaveArrived()
        {
            Debug.Log("I have arrived!");
            // Creates the folder if absent, so WriteFile, which does not create directories, can
            // write into it.
            Directory.CreateDirectory(AppDataPath);
            LoadFile();
        }

        /// <summary>
        /// Called after the mod has been loaded
        /// </summary>
        private void Awake()
        {
            // PatchAll applies every Harmony patch class in this assembly, including the chat and
            // console readers.
            var harmony = new Harmony(GUID);
            harmony.PatchAll();
        }

        /// <summary>
        /// Loads the file containing possible arrival messages and settings
        /// at <c>%appdata%/selvevo/ValheimIHaveArrived/</c>
        /// </summary>
        public static void LoadFile()
        {
            Messages = new List<string>();
            if (File.Exists(FilenameMessages))
            {
                // Every line, blank ones included, becomes one message; a missing file leaves the
                // list empty.
                foreach (string line in File.ReadAllLines(FilenameMessages))
                {
                    Messages.Add(line);
                    Debug.Log("Messages: " + line);
                }
            }

            AnnounceArrival = AnnounceArrivalDefault;
            if (File.Exists(FilenameSettings))
            {
                foreach (string line in File.ReadAllLines(FilenameSettings))
                {
                    // Splits at the first '=' only, so 'announce=true' gives 'announce' and
                    // 'true'. The key must match exactly and the value is parsed
                    // case-insensitively. Other lines are skipped, and the last valid announce
                    // line wins.
                    string[] split_str = line.Split(new char[] { '=' }, 2);
                    if (split_str.Length == 2 && split_str[0] == "announce" && bool.TryParse(split_str[1], out bool announce))
                    {
                        AnnounceArrival = announce;
                        Debug.Log("Setting: " + split_str[0] + "=" + split_str[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the file containing possible arrival messages and settings
        /// at <c>%appdata%/selvevo/ValheimIHaveArrived/</c>
        /// </summary>
        public static void WriteFile()
        {
            File.WriteAllLines(FilenameMessages, Messages.ToList());

            // The settings file is overwritten with this single line each time.
            string [] settings = new string[] {
                "announce=" + (AnnounceArrival ? "true" : "false"),
            };
            File.WriteAllLines(FilenameSettings, settings);
        }

        /// <summary>
        /// Sets a flag to display a message, as soon as the player logs in.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Game), "UpdateRespawn")]
        private static void PreUpdate(ref Game __instance)
        {
            // m_firstSpawn is read and cleared by reflection. Because it is cleared before the
            // original method runs, the original sees it as false, and FirstLogin carries the
            // event to the postfix instead.
            bool firstSpawn = (bool)typeof(Game).GetField("m_firstSpawn", Flags).GetValue(__instance);
            if (firstSpawn)
            {
                typeof(Game).GetField("m_firstSpawn", Flags).SetValue(__instance, false);
                FirstLogin = true;
            }
        }

        /// <summary>
        /// Shows the arrival message, as soon as the character is attached to the game.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Game), "UpdateRespawn")]
        private static void PostUpdate(ref Game __instance)
        {
            // FirstLogin can stay set over several calls until the local player exists. It is
            // cleared once even if announcing is off or there are no messages, so at most one
            // shout follows each first spawn.
            if (FirstLogin && Player.m_localPlayer != null)
            {
                FirstLogin = false;
                if (AnnounceArrival && Messages.Count > 0)
                {
                    // The upper bound of Next is exclusive, so with three messages the index is 0,
                    // 1 or 2.
                    Chat.instance.SendText(Talker.Type.Shout, Messages[Rand.Next(0, Messages.Count)]);
                }
            }
        }
    }
}
