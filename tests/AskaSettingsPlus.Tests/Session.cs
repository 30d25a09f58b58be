using System;
using System.IO;
using StandIn;
using Xunit;

// The stand-in game is one process-wide world, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AskaSettingsPlus.Tests
{
    // The game as the start runs it: a fresh world with the plug-in loaded by the chainloader, and the
    // player's input followed by a frame, as each of the start's commands is.
    internal static class Session
    {
        internal static World Start()
        {
            var world = World.Load();
            Engine.LoadPlugin(typeof(Plugin).Assembly);
            Engine.Frame();
            return world;
        }

        internal static void Do(Action input)
        {
            input();
            Engine.Frame();
        }

        // The pause menu, then its Settings Plus button; 'loaded' sets the world as a loaded save left it.
        internal static World Open(Action<World> loaded = null)
        {
            var world = Start();
            loaded?.Invoke(world);
            Do(Play.Pause);
            Do(() => Assert.True(Play.Click("Settings Plus")));
            return world;
        }

        // What the plug-in and the game write to the console while 'input' runs.
        internal static string Logged(Action input)
        {
            var before = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { input(); }
            finally { Console.SetOut(before); }
            return log.ToString();
        }
    }
}
