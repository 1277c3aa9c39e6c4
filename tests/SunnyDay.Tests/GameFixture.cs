using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using SunnyDay;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SunnyDay.Tests
{
    /// <summary>
    /// One Game1 for all tests, since the game's state is static. OpenGL wants every call on the
    /// thread that made the window, so all game work runs on one thread of its own.
    /// </summary>
    public class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
        readonly Thread m_thread;
        internal Game1 Game;

        public GameFixture()
        {
            m_thread = new Thread(() => { foreach (Action action in m_work.GetConsumingEnumerable()) action(); });
            m_thread.Start();
            Run(() =>
            {
                // the game reads "Content/..." from the working folder
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                Game = new Game1();
                Game.RunOneFrame();
            });
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                m_work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Frames(int count)
        {
            Run(() => { for (int idx = 0; idx < count; ++idx) Game.RunOneFrame(); });
        }

        /// <summary>
        /// Holds these keys down as the window would report them.
        /// </summary>
        public static void SetKeys(params Keys[] keys)
        {
            List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            held.Clear();
            held.AddRange(keys);
        }

        public void Dispose()
        {
            SetKeys();
            Run(() => Game.Dispose());
            m_work.CompleteAdding();
            m_thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
