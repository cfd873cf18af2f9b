using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Mission.Stubs;
using MissionLib;
using MissionLib.Levels;

namespace Mission.Tests
{
    /// <summary>
    /// Helpers for the menu and save tests: where to tap (read from the screens' own layout), the
    /// storage the game writes to, and the host's activation events.
    /// </summary>
    public sealed partial class GameFixture
    {
        /// <summary>
        /// One of the manager's screens by its field name: levels, mainGame, mainMenu, itemsGame,
        /// creditsGame, scores, controls, settingsGame, synchronizeGame.
        /// </summary>
        public T Screen<T>(string name)
        {
            return Manager.Field<T>(name);
        }

        public SourcesData Sources
        {
            get { return Manager.Sources; }
        }

        /// <summary>
        /// A tap (or another gesture) at a point, then a frame without it.
        /// </summary>
        public void Touch(Vector2 point, GestType gesture = GestType.Tap)
        {
            var touchs = new TouchData();
            touchs.Touchs.Add(new OneTouch { Gesture = gesture, Position = point });
            Step(null, touchs);
            Step();
        }

        public void Touch(RectangleF area, GestType gesture = GestType.Tap)
        {
            Touch(new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2), gesture);
        }

        /// <summary>
        /// What the store and browser stand-in was asked to show while the action ran, or null.
        /// </summary>
        public static string Shown(Action action)
        {
            typeof(Marketplace).GetProperty("LastShown").GetSetMethod(true).Invoke(null, new object[] { null });
            action();
            return Marketplace.LastShown;
        }

        /// <summary>
        /// Holds a key down for a number of frames, then lets it go.
        /// </summary>
        public void Hold(Action<KeysState> key, int frames, double seconds = 1 / 60.0)
        {
            for (int i = 0; i < frames; i++)
            {
                var keys = new KeysState();
                key(keys);
                Step(keys, null, seconds);
            }
            Step();
        }

        /// <summary>
        /// From the main menu, the button that many steps right of Play.
        /// </summary>
        public void OpenFromMainMenu(int rightPresses)
        {
            ToMainMenu();
            for (int i = 0; i < 8; i++)
                Press(k => k.Arrow = MoveKey.Left);
            for (int i = 0; i < rightPresses; i++)
                Press(k => k.Arrow = MoveKey.Right);
            Press(k => k.Enter = true);
        }

        public static IsolatedStorageFile Storage
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        public static bool Stored(string file)
        {
            using (IsolatedStorageFile storage = Storage)
                return storage.FileExists(file);
        }

        public static void Delete(string file)
        {
            using (IsolatedStorageFile storage = Storage)
                if (storage.FileExists(file))
                    storage.DeleteFile(file);
        }

        /// <summary>
        /// The host's focus events, as the platform raises them.
        /// </summary>
        public void Deactivate()
        {
            Run(() => Host("OnDeactivated"));
        }

        public void Activate()
        {
            Run(() => Host("OnActivated"));
        }

        private void Host(string handler)
        {
            typeof(Game).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, new object[] { Game, EventArgs.Empty });
        }

        /// <summary>
        /// The store answers trial or paid; the game takes it on its next activation, as after a
        /// purchase.
        /// </summary>
        public void SetTrial(bool trial)
        {
            Marketplace.SetTrial(trial);
            Activate();
        }

        /// <summary>
        /// Stored best scores ("uuid:score:stars"), as finishes and submits leave them.
        /// </summary>
        public void SetScores(params string[] scores)
        {
            Sources.Scores.LevelScores = scores.Select(f => f.Split(':')).ToDictionary(f => f[0],
                f => new LevelUserData { LevelUuid = f[0], Score = int.Parse(f[1]), Stars = short.Parse(f[2]) });
            Sources.Scores.SaveScore();
            Sources.CountOfCompletedLevels = (short)scores.Length;
        }

        public LevelInfo Level(string uuid)
        {
            return Sources.Levels.Single(f => f.Uuid == uuid);
        }

        /// <summary>
        /// The level list, open, with the level selected by a tap on its tile.
        /// </summary>
        public void SelectLevel(string uuid, GestType gesture = GestType.Tap)
        {
            if (Manager.Current != GameType.LevelsMenu)
                OpenFromMainMenu(0);
            var tile = Screen<LevelsMenu>("levels").Field<List<MissionGameLib.MissionLib.Tiles.LevelTile>>("LevelTiles")[Sources.Levels.IndexOf(Level(uuid))];
            Touch(new RectangleF(tile.Position.X, tile.Position.Y, tile.Size, tile.Size), gesture);
        }

        /// <summary>
        /// Where the level list's detail line drew one of its images (start, store).
        /// </summary>
        public RectangleF DetailImage(string name)
        {
            object detail = Screen<LevelsMenu>("levels").Field<object>("levelDetail");
            Vector2 position = detail.Field<Vector2>(name + "Pos");
            float scale = detail.Field<float>(name + "Scale");
            Rectangle rect = detail.Field<ControlTexture>(name + "Texture").Rect;
            return new RectangleF(position.X, position.Y, rect.Width * scale, rect.Height * scale);
        }

        /// <summary>
        /// The main menu's social, store and rate icons where the last frame put them.
        /// </summary>
        public List<MenuIcon> MainMenuIcons()
        {
            var icons = new List<MenuIcon>();
            foreach (object button in (IEnumerable)Screen<object>("mainMenu").Field<object>("SocialButtons"))
            {
                Vector2 position = button.Field<Vector2>("Position");
                float size = button.Field<ControlTexture>("Texture").Rect.Width * button.Field<float>("Scale");
                icons.Add(new MenuIcon
                {
                    Url = button.Field<string>("Url"),
                    Visible = button.Field<bool>("Visible"),
                    Store = button.Field<bool>("OnlyInTrial"),
                    Star = button.Field<bool>("AfterSomeLevels"),
                    Area = new RectangleF(position.X, position.Y, size, size),
                });
            }
            return icons;
        }

        public class MenuIcon
        {
            public string Url;
            public bool Visible;
            public bool Store;
            public bool Star;
            public RectangleF Area;
        }

        /// <summary>
        /// Puts back the scores, the rating and the trial, removes the saves and returns to the
        /// main menu when a test is done.
        /// </summary>
        public IDisposable RestoreAfter()
        {
            ScoresManager scores = Sources.Scores;
            var kept = scores.LevelScores == null ? null : scores.LevelScores.Values.Select(f => new LevelUserData { LevelUuid = f.LevelUuid, Score = f.Score, Stars = f.Stars }).ToList();
            short completed = Sources.CountOfCompletedLevels;
            bool rated = Sources.ApplicationRated;
            return new Restore(() =>
            {
                if (Marketplace.IsTrial == false)
                    SetTrial(true);
                scores.LevelScores = kept == null ? null : kept.ToDictionary(f => f.LevelUuid);
                if (kept == null)
                    Delete("score.dat");
                else
                    scores.SaveScore();
                Sources.CountOfCompletedLevels = completed;
                Sources.ApplicationRated = rated;
                if (!rated)
                    Delete("rate.dat");
                Delete("state");
                Delete("suspend");
                ToMainMenu();
            });
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }
    }

    public static class PrivateFields
    {
        /// <summary>
        /// A private field of a screen or of the host, looked up along its base classes: the
        /// layout a test taps on, or state that has no other way out.
        /// </summary>
        public static T Field<T>(this object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void SetField(this object owner, string name, object value)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(owner, value);
                    return;
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
