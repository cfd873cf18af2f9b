using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using MissionLib;
using MissionLib.Levels;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// Helpers for the play tests: a level started as the level list starts it, routes walked in
    /// half-second turns, buttons chosen, and what lies in a cell.
    /// </summary>
    public sealed partial class GameFixture
    {
        public GameData Data
        {
            get { return Manager.Sources.GameData; }
        }

        /// <summary>
        /// Starts a shipped level by its file, e.g. "level01", the way the level list does: the
        /// levels before it scored, so that it is available, then its tile double-tapped. In trial
        /// a full-version level does not start. The random numbers get a fixed seed, and their
        /// 100 ms tick a fixed start, so brutes and growth go the same way every run.
        /// </summary>
        public void Play(string level)
        {
            LevelInfo info = Sources.Levels.Single(f => f.File == level);
            SetScores(Sources.Levels.TakeWhile(f => f != info).Select(f => f.Uuid + ":1:0").ToArray());
            OpenFromMainMenu(0);
            Run(() =>
            {
                SourcesData.Randomizer = new Random(1);
                Data.ChancePause = 100;
            });
            SelectLevel(info.Uuid, GestType.DoubleTap);
            Assert.Equal(GameType.MainGame, Manager.Current);
            Assert.Equal(info.Uuid, Data.Level.Uuid);
        }

        /// <summary>
        /// A level given as its XML text: level01 is started as above, then the main game restarts
        /// on the text, which Loader.LoadLevel reads as it reads a file.
        /// </summary>
        public void PlayText(string level)
        {
            Play("level01");
            Run(() => Screen<MainGame>("mainGame").RestartGame(level));
        }

        /// <summary>
        /// One frame of the start's own Update, MissionGame.Update: it reads the devices (nothing is
        /// pressed under Xvfb), runs the quick save or load, then steps GameManager.
        /// </summary>
        public void HostStep()
        {
            Run(() => typeof(MissionGame).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)) }));
        }

        /// <summary>
        /// Frames of 1/8 s with no input for the given time.
        /// </summary>
        public void Hold(double seconds)
        {
            for (double t = 0; t < seconds - 1e-9; t += 0.125)
            {
                Step(null, null, 0.125);
            }
        }

        /// <summary>
        /// Half-second turns, one cell step each at the levels' speed: "r3" taps Right three times,
        /// "R" pushes right with Shift, "b" puts a bomb, "s" a stone, "w4" waits two seconds.
        /// </summary>
        public void Walk(string route)
        {
            foreach (string turn in route.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int count = turn.Length > 1 ? int.Parse(turn.Substring(1)) : 1;
                char c = turn[0];
                var keys = new KeysState
                {
                    Arrow = "uU".IndexOf(c) >= 0 ? MoveKey.Up : "dD".IndexOf(c) >= 0 ? MoveKey.Down :
                        "lL".IndexOf(c) >= 0 ? MoveKey.Left : "rR".IndexOf(c) >= 0 ? MoveKey.Right : MoveKey.None,
                    Shift = char.IsUpper(c),
                    Bomb = c == 'b',
                    Stone = c == 's',
                };
                for (int i = 0; i < count; i++)
                {
                    Step(c == 'w' ? null : keys, null, 0.125);
                    Hold(0.375);
                }
            }
        }

        /// <summary>
        /// The button at this index of a table's or form's order: Left to the first, then Right,
        /// then Enter.
        /// </summary>
        public void Choose(int index)
        {
            for (int i = 0; i < 6; i++)
                Press(k => k.Arrow = MoveKey.Left);
            for (int i = 0; i < index; i++)
                Press(k => k.Arrow = MoveKey.Right);
            Press(k => k.Enter = true);
        }

        /// <summary>
        /// The ids of the live items in a map cell (the border is row and column 0), in the order
        /// they came, e.g. "ground" or "" for an empty cell.
        /// </summary>
        public string At(int x, int y)
        {
            string ids = "";
            Run(() => ids = string.Join(",", Data.Map.Cells[x, y].References.Where(f => !f.IsDeath).Select(f => f.Item.Id)));
            return ids;
        }
    }
}
