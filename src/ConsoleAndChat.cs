/*
 * Adds slash commands to the in-game chat and console that show and change the arrival messages
 * and the announce switch held in IHaveArrived. Two Harmony postfixes on InputText read the typed
 * line from the input field and pass it to ParseMessage. ParseMessage is typed with the source
 * window, so every reply goes back through SendMessage to that same window. Commands that change
 * the message list or the switch call IHaveArrived.WriteFile at once, so the files follow each
 * edit. Reload works the other way and replaces the in-memory state from the files.
 */
using HarmonyLib;
using System.Reflection;

namespace selvevo
{
    /// <summary>
    /// Class holding methods for 'Chat', that allow adding messages and changing settings at runtime
    /// </summary>
    class ConsoleAndChat
    {
        /// <summary>
        /// Lets the reflection lookup in SendMessage find AddString even when it is not public, on
        /// instance and static members alike.
        /// </summary>
        private static readonly BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Type-generic method to print a message in the 'Chat' or 'Console'
        /// </summary>
        /// <typeparam name="OutputType">The output class as <c>Type</c>.</typeparam>
        /// <param name="str">String containing the message.</param>
        private static void SendMessage<OutputType>(string str)
        {
            // The type argument only selects the target window. AddString(string) is looked up by
            // name and parameter type on each call and invoked on that class's singleton instance.
            // Any type other than Chat or Console sends nothing.
            if (typeof(OutputType) == typeof(Chat))
            {
                typeof(Chat).GetMethod("AddString", Flags, null, new System.Type[] { typeof(string) }, null).Invoke(Chat.instance, new object[] { str });
            }
            else if (typeof(OutputType) == typeof(Console))
            {
                typeof(Console).GetMethod("AddString", Flags, null, new System.Type[] { typeof(string) }, null).Invoke(Console.instance, new object[] { str });
            }
        }

        /// <summary>
        /// Patch the 'Chat' to catch user input
        /// </summary>
        [HarmonyPatch(typeof(Chat), "InputText")]
        private class ReadChat
        {
            /// <summary>
            /// Runs after the game has handled the chat line. Only lines starting with a slash
            /// count as commands, and the slash is removed first, so '/arrived list' reaches
            /// ParseMessage as 'arrived list'; plain chat text is ignored.
            /// </summary>
            private static void Postfix(Chat __instance)
            {
                string line = __instance.m_input.text;
                if (line.StartsWith("/"))
                {
                    line = line.Substring(1);
                    ParseMessage<Chat>(line);
                }
            }
        }

        /// <summary>
        /// Patch the 'Console' to catch user input
        /// </summary>
        [HarmonyPatch(typeof(Console), "InputText")]
        private class ReadConsole
        {
            private static void Postfix(Console __instance)
            {
                // Unlike the chat, the console passes every line on, with or without a leading
                // slash, so 'arrived list' and '/arrived list' act alike. Lines whose first word
                // is unknown fall into the empty default case.
                string line = __instance.m_input.text;
                if (line.StartsWith("/"))
                    line = line.Substring(1);
                ParseMessage<Console>(line);
            }
        }

        /// <summary>
        /// Parses a command.
        /// </summary>
        /// <param name="str">The command with arguments.</param>
        /// <returns>Indication whether the original command should be parsed.</returns>
        private static bool ParseMessage<OutputType>(string str)
        {
            string[] tokens = str.Split(new char[] { ' ' }, 3);
            // The command word is matched case-insensitively, as are the sub-commands below.
            switch (tokens[0].ToLower())
            {
                case "help":
                    SendMessage<OutputType>("arrived - <color=red>[MOD]</color> show settings for the i have arrived mod");
                    break;

                case "arrived":
                case "ihavearrived":
                case "iha":
                    // Check for display help
                    if (tokens.Length == 1)
                    {
                        // Only the bare command word shows this listing with the current switch
                        // state and message count; it is the one path that returns false.
                        SendMessage<OutputType>("<color=purple>I have arrived! (by selvevo)</color> [" + IHaveArrived.Version + "]");
                        SendMessage<OutputType>("/arrived add <color=#ff6666>[message:string]</color> <color=#666666>(Add a new message to the list of possible messages to appear.)</color>");
                        SendMessage<OutputType>("/arrived remove <color=#6666ff>[index:int]</color> <color=#666666>(Remove the message at the given index.)</color>");
                        SendMessage<OutputType>("/arrived list <color=#666666>(Shows the list of added messages with their respective index.)</color>");
                        SendMessage<OutputType>("/arrived clear <color=#666666>(Deletes ALL messages, with no confirmation!)</color>");
                        SendMessage<OutputType>("/arrived reload <color=#666666>(Reloads all messages and settings from the files.)</color>");
                        SendMessage<OutputType>("/arrived <color=#66ff66>[switch:bool]</color> <color=#666666>(Turn off announcing when joining a server/world.)</color>");
                        SendMessage<OutputType>("");
                        SendMessage<OutputType>("<color=orange>EXAMPLE:</color> /arrived add I have returned!");
                        SendMessage<OutputType>("<color=orange>EXAMPLE:</color> /arrived false");
                        SendMessage<OutputType>("<color=orange>EXAMPLE:</color> /arrived list");
                        SendMessage<OutputType>("");
                        SendMessage<OutputType>("Announcing Arrival: " + (IHaveArrived.AnnounceArrival ? "<color=green>ON</color>" : "<color=red>OFF</color>"));
                        SendMessage<OutputType>(string.Format("Saved Messages: <color=green>{0}</color>", IHaveArrived.Messages.Count));
                        return false;
                    }

                    // Check what to do
                    else
                    {
                        switch (tokens[1].ToLower())
                        {
                            case "add":
                                // Without a message text, as in 'arrived add', nothing is added
                                // and nothing is reported.
                                if (tokens.Length == 3)
                                {
                                    IHaveArrived.Messages.Add(tokens[2]);
                                    // The new entry is appended, so its index is Count - 1: with
                                    // two saved messages it lands at index 2.
                                    SendMessage<OutputType>(string.Format("<color=green>New message '{0}' has been added at index {1}.</color>", tokens[2], IHaveArrived.Messages.Count - 1));
                                    IHaveArrived.WriteFile();
                                }
                                break;

                            case "remove":
                                // Non-numbers and indices outside 0..Count-1 are ignored without a
                                // reply.
                                if (tokens.Length == 3 && int.TryParse(tokens[2], out int index) && index >= 0 && index < IHaveArrived.Messages.Count)
                                {
                                    // The entry is reported before RemoveAt so its text is still
                                    // readable. Afterwards every later entry moves down one, so
                                    // removing 1 from [a, b, c] leaves c at index 1.
                                    SendMessage<OutputType>(string.Format("<color=red>Index {0} containing '{1}' has been removed.</color>", index, IHaveArrived.Messages[index]));
                                    IHaveArrived.Messages.RemoveAt(index);
                                    IHaveArrived.WriteFile();
                                }
                                break;

                            case "list":
                                // Numbers entries from zero in list order, matching the indices
                                // that remove expects.
                                int i = 0;
                                foreach (string message in IHaveArrived.Messages)
                                {
                                    SendMessage<OutputType>(string.Format("{0}: {1}", i++, message));
                                }
                                break;

                            case "clear":
                                // Clears without confirmation, then overwrites the messages file
                                // with an empty list.
                                IHaveArrived.Messages.Clear();
                                SendMessage<OutputType>("<color=red>All arrival messages have been deleted.</color>");
                                IHaveArrived.WriteFile();
                                break;

                            case "reload":
                                SendMessage<OutputType>("<color=green>Messages and Settings have been reloaded.</color>");
                                // LoadFile replaces the list and resets the switch to its default
                                // before reading the settings, so unsaved edits are lost and
                                // missing files yield the defaults.
                                IHaveArrived.LoadFile();
                                break;

                            default:
                                // Any other second word is taken as the switch value. on/true and
                                // off/false are accepted in any letter case, and a third token is
                                // ignored.
                                if (tokens[1].ToLower() == "on" || tokens[1].ToLower() == "true")
                                {
                                    IHaveArrived.AnnounceArrival = true;
                                    SendMessage<OutputType>("Announcing Arrival: <color=green>ON</color>");
                                }
                                else if (tokens[1].ToLower() == "off" || tokens[1].ToLower() == "false")
                                {
                                    IHaveArrived.AnnounceArrival = false;
                                    SendMessage<OutputType>("Announcing Arrival: <color=red>OFF</color>");
                                }
                                else
                                {
                                    SendMessage<OutputType>("<color=red>Error:</color> Invalid value '" + tokens[1] + "' for 'Announcing Arrival'");
                                }
                                // Runs on every branch, including an invalid value, so in that
                                // case the files are rewritten with the unchanged state.
                                IHaveArrived.WriteFile();
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }
    }
}
