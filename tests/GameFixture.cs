using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Comedy_Night;
using Xunit;

namespace ComedyNight.Tests
{
    /// <summary>
    /// The real game, started once on a thread of its own (its GL context lives there), with a
    /// virtual pad on player one. Everything that touches the game runs through Do.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public Main Game;
        public VirtualPad Pad;

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            Do(() =>
            {
                Game = new Main();
                Pad = new VirtualPad();
                Game.RunOneFrame();
            });
        }

        public void Do(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("On the game's thread: " + error.Message, error);
        }

        public void Frames(int count)
        {
            Do(() =>
            {
                for (int i = 0; i < count; i++)
                    Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Runs frames until the condition holds (false after maxFrames).
        /// </summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            bool met = false;
            Do(() =>
            {
                for (int i = 0; i < maxFrames && !(met = condition()); i++)
                    Game.RunOneFrame();
            });
            return met;
        }

        /// <summary>
        /// Down for a frame, then up for a frame.
        /// </summary>
        public void Press(Buttons button)
        {
            Do(() => Pad.Set(button, true));
            Frames(1);
            Do(() => Pad.Set(button, false));
            Frames(1);
        }

        /// <summary>
        /// Back to the title in trial mode, with player one's own profile signed in, no message
        /// boxes and no sessions: through the game's own sign-out.
        /// </summary>
        public void Reset()
        {
            Do(() =>
            {
                Guide.SetTrialMode(true);
                SignedInGamer.SignOut(PlayerIndex.One);
                SignedInGamer.SignIn(new SignedInGamer("Player One", PlayerIndex.One));
                NetworkSession.CloseAll();
            });
            while (Main.MessageBoxManager.isMessageDisplayed)
                Press(Buttons.A);
            Frames(2);
        }

        /// <summary>
        /// From the title to the main menu with Start.
        /// </summary>
        public void ToMenu()
        {
            Reset();
            Press(Buttons.Start);
            Assert.Equal(Main.GameState.menu, Main.gameState);
        }

        /// <summary>
        /// A field of the game's objects that nothing public shows.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        public void Dispose()
        {
            Do(() => Game.Dispose());
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
