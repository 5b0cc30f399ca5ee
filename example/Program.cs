// The start: does the host's part and no more. It loads the plug-in as the loader and the engine
// do, creates the game's Chat, Console and Game, runs the first frames (the arrival shout shows
// here), then types each line of standard input into the console, or the chat with "chat".
using selvevo;

var plugin = new IHaveArrived();
typeof(IHaveArrived).GetMethod("Awake", IHaveArrived.Flags).Invoke(plugin, null);
new Chat();
new Console();
var game = new Game();
for (int frame = 0; frame < 3; frame++)
    game.UpdateRespawn(0.02f);

bool chat = args.Length > 0 && args[0] == "chat";
string line;
while ((line = System.Console.ReadLine()) != null)
{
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
}
