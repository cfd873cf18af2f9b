using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using MissionLib;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// The real desktop start, reached through its GameManager.
    /// </summary>
    public class TestGame : DesktopGame
    {
        public GameManager Manager
        {
            get { return game; }
        }
    }

    /// <summary>
    /// One real game for all tests that need a GraphicsDevice (under Xvfb). Its GL context
    /// belongs to the thread that made it, so every call runs on that one thread.
    /// </summary>
    public sealed partial class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public readonly string DataHome = Path.Combine(Path.GetTempPath(), "mission-tests-" + Guid.NewGuid().ToString("N"));
        public TestGame Game;
        private TimeSpan time;

        public GameFixture()
        {
            // The isolated storage (saves, scores, settings) goes to a folder of the tests' own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
            new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
            Run(() =>
            {
                Game = new TestGame();
                Game.RunOneFrame();
            });
        }

        public GameManager Manager
        {
            get { return Game.Manager; }
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// One frame of GameManager.Update with this input, as the start passes it, then a draw.
        /// </summary>
        public void Step(KeysState keys = null, TouchData touchs = null, double seconds = 1 / 60.0)
        {
            Run(() =>
            {
                TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
                time += elapsed;
                GameTime gameTime = new GameTime(time, elapsed);
                Manager.Update(gameTime, keys ?? new KeysState(), touchs ?? new TouchData());
                Manager.Draw(gameTime);
            });
        }

        /// <summary>
        /// A key pressed for one frame and let go in the next.
        /// </summary>
        public void Press(Action<KeysState> key)
        {
            var keys = new KeysState();
            key(keys);
            Step(keys);
            Step();
        }

        /// <summary>
        /// Back to the main menu, as a screen's exit does it.
        /// </summary>
        public void ToMainMenu()
        {
            Run(() =>
            {
                Manager.SwitchGameTo = GameType.MainMenu;
                Manager.SwitchGame = true;
            });
            Step();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            try { Directory.Delete(DataHome, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
