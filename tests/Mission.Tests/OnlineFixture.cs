extern alias stub;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Microsoft.Xna.Framework;
using MissionLib;
using MissionLib.Levels;

namespace Mission.Tests
{
    /// <summary>
    /// The online jobs against the score server stand-in on loopback, with the console standing in
    /// for the text the game asks.
    /// </summary>
    public sealed partial class GameFixture
    {
        /// <summary>
        /// Runs a test with a fresh stand-in (account demo-code / demo-pass of Alice, who has L04 90
        /// and L05 40; Dave has L05 80) as the default proxy, the way http_proxy sets it, with this
        /// console input and no local scores. Afterwards the proxy, the console and the local
        /// scores are as they were and the game is on the main menu. Returns what the game printed.
        /// </summary>
        public string Online(string consoleInput, Action test)
        {
            string folder = Path.Combine(DataHome, "score-server");
            Directory.CreateDirectory(folder);
            string accounts = Path.Combine(folder, "accounts.txt");
            string scores = Path.Combine(folder, "scores.txt");
            File.WriteAllText(accounts, "demo-code,demo-pass,Alice\n");
            File.WriteAllText(scores, "L04,90,Alice\nL05,40,Alice\nL05,80,Dave\n");

            ScoresManager manager = Manager.Sources.Scores;
            Dictionary<string, LevelUserData> before = null;
            short completed = 0;
            Run(() =>
            {
                before = manager.LevelScores == null ? null : manager.LevelScores.Values.ToDictionary(f => f.LevelUuid, f => new LevelUserData { LevelUuid = f.LevelUuid, Score = f.Score, Stars = f.Stars });
                completed = Manager.Sources.CountOfCompletedLevels;
                manager.LevelScores = null;
            });

            IWebProxy proxy = WebRequest.DefaultWebProxy;
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var printed = new StringWriter();
            int port = stub::MissionStubs.ScoreServer.Start(0, accounts, scores);
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
                Console.SetIn(new StringReader(consoleInput));
                Console.SetOut(printed);
                test();
            }
            finally
            {
                stub::MissionStubs.ScoreServer.Stop();
                WebRequest.DefaultWebProxy = proxy;
                Console.SetIn(input);
                Console.SetOut(output);
                Run(() =>
                {
                    // An empty list clears the saved scores too, when there were none before.
                    manager.LevelScores = before ?? new Dictionary<string, LevelUserData>();
                    manager.SaveScore();
                    manager.LevelScores = before;
                    Manager.Sources.CountOfCompletedLevels = completed;
                });
                ToMainMenu();
            }
            return printed.ToString();
        }

        /// <summary>
        /// From the main menu to the level list, the cursor on the level at this index.
        /// </summary>
        public void OpenLevelList(int index)
        {
            ToMainMenu();
            for (int i = 0; i < 8; i++)
            {
                Press(k => k.Arrow = MoveKey.Left);
            }
            Press(k => k.Enter = true);
            // Down leaves the back button if the cursor was there; then Left to the first level.
            Press(k => k.Arrow = MoveKey.Down);
            for (int i = 0; i < 10; i++)
            {
                Press(k => k.Arrow = MoveKey.Left);
            }
            for (int i = 0; i < index; i++)
            {
                Press(k => k.Arrow = MoveKey.Right);
            }
        }

        /// <summary>
        /// A tap on a link button ({$command|text}) of a text screen, where its last draw put it.
        /// </summary>
        public void TapTextButton(string screenField, string command)
        {
            TextUrl url = null;
            Run(() => url = ((Dictionary<int, TextUrl>)Field(Field(Manager, screenField), "urls")).Values.First(f => f.Href == command));
            var touchs = new TouchData();
            touchs.Touchs.Add(new OneTouch { Gesture = GestType.Tap, Position = new Vector2(url.Area.X + url.Area.Width / 2, url.Area.Y + url.Area.Height / 2) });
            Step(touchs: touchs);
            Step();
        }

        /// <summary>
        /// One step of the player: the arrow (with Shift) for one frame, then time for the move.
        /// </summary>
        public void Walk(MoveKey arrow, bool shift = false)
        {
            Step(new KeysState { Arrow = arrow, Shift = shift });
            for (int i = 0; i < 12; i++)
            {
                Step(seconds: 0.05);
            }
        }

        /// <summary>
        /// A private field of the game's screens, which the tests read and do not change.
        /// </summary>
        public static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
