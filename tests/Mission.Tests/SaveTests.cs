/*
 * Round-trip tests for saving and restoring play. Quick save (F2) and load (F3), the main menu's
 * load entry, suspend on deactivation and the kept score table are each driven through the shared
 * fixture, then checked against the level, position, moves and time recorded beforehand. Every
 * test but the scores one starts play with PlayAndMove. It records the player's position, and
 * AssertPlayingAt compares against it after a load. Tests that write saves or change state run
 * inside RestoreAfter, so each leaves the shared game as it found it.
 */
using System;
using System.IO;
using MissionLib;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// Tests in the "game" collection share one GameFixture, and xUnit runs them one at a time
    /// rather than in parallel.
    /// </summary>
    [Collection("game")]
    public class SaveTests
    {
        private readonly GameFixture fixture;

        public SaveTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Read on each access, so after a load it shows whatever game data the sources now hold.
        /// </summary>
        private GameData Data
        {
            get { return fixture.Sources.GameData; }
        }

        /// <summary>
        /// L01 started from the level list and the miner a step or two on.
        /// </summary>
        private Position PlayAndMove(MoveKey arrow)
        {
            // Only opens L01 when no level is in play; a later call keeps moving in the level
            // already running.
            if (fixture.Manager.Current != GameType.MainGame)
                fixture.SelectLevel("L01", GestType.DoubleTap);
            Position before = Data.Player.Pos;
            fixture.Hold(k => k.Arrow = arrow, 6, 0.1);
            // Fails the test if the step was blocked, so the saved position always differs from
            // the start.
            Assert.NotEqual(before, Data.Player.Pos);
            return Data.Player.Pos;
        }

        private bool Load(bool user)
        {
            bool loaded = false;
            // LoadGame's result is caught through the closure so the caller can assert on it.
            fixture.Run(() => loaded = fixture.Sources.Scores.LoadGame(user));
            return loaded;
        }

        private void AssertPlayingAt(string uuid, Position position)
        {
            Assert.Equal(GameType.MainGame, fixture.Manager.Current);
            Assert.Equal(uuid, Data.Level.Uuid);
            Assert.Equal(position, Data.Player.Pos);
        }

        [Fact]
        public void QuickSaveAndLoadBringBackTheLevelInPlayFromAnotherLevel()
        {
            using (fixture.RestoreAfter())
            {
                // Position, moves and time are taken before the save, so the load below must bring
                // back exactly these.
                Position saved = PlayAndMove(MoveKey.Right);
                int moves = Data.Moves;
                TimeSpan time = Data.Time;
                // F2, as MissionGame.Update does it.
                fixture.Run(() => fixture.Sources.Scores.SaveGame(true));
                Assert.True(GameFixture.Stored("state"));

                // Moves on in L01 after saving, so the state held in memory no longer matches the
                // save.
                PlayAndMove(MoveKey.Down);
                fixture.ToMainMenu();
                fixture.SelectLevel("L02", GestType.DoubleTap);
                // F3.
                Assert.True(Load(true));
                AssertPlayingAt("L01", saved);
                Assert.Equal(moves, Data.Moves);
                Assert.Equal(time, Data.Time);
                Assert.True(fixture.Sources.IsUserLoaded);
                // A user save stays for the next load; L02's opening text went with L02.
                Assert.True(GameFixture.Stored("state"));
                Assert.Null(Data.CurrentText);
                // Play must go on normally after the load.
                PlayAndMove(MoveKey.Down);
            }
        }

        [Fact]
        public void LoadGameOnTheMainMenuOpensTheSaveOrSaysItWasNeverSaved()
        {
            using (fixture.RestoreAfter())
            {
                // With no save stored, entry 2 of the main menu must show the message instead of
                // opening a level.
                GameFixture.Delete("state");
                fixture.OpenFromMainMenu(2);
                Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
                Assert.True(fixture.Sources.MessageDialog.Showed);
                Assert.Equal("Game was never saved", fixture.Sources.MessageDialog.Field<string>("text"));
                // Enter closes the dialog; the menu stays current.
                fixture.Press(k => k.Enter = true);
                Assert.False(fixture.Sources.MessageDialog.Showed);

                Position saved = PlayAndMove(MoveKey.Right);
                fixture.Run(() => fixture.Sources.Scores.SaveGame(true));
                // Now a save exists, so the same entry opens L01 at the saved position.
                fixture.OpenFromMainMenu(2);
                AssertPlayingAt("L01", saved);
            }
        }

        [Fact]
        public void AMissingOrForeignSaveLoadsNothingAndTheLevelPlaysOn()
        {
            using (fixture.RestoreAfter())
            {
                Position position = PlayAndMove(MoveKey.Right);
                GameFixture.Delete("state");
                // Both the user load and the other load report false and leave the current level
                // untouched.
                Assert.False(Load(true));
                Assert.False(Load(false));
                AssertPlayingAt("L01", position);

                // Written under another device's key, it reads as noise.
                using (var storage = GameFixture.Storage)
                using (var writer = new StreamWriter(storage.CreateFile("state")))
                    writer.Write("MainGame\nlevels\\level02");
                // The file exists but cannot be read as a save, so the load fails and L01 keeps
                // running.
                Assert.False(Load(true));
                AssertPlayingAt("L01", position);
            }
        }

        [Fact]
        public void DeactivationSavesTheSuspendStateWhichTheNextStartResumes()
        {
            using (fixture.RestoreAfter())
            {
                Position position = PlayAndMove(MoveKey.Right);
                // Deactivation writes a separate "suspend" save rather than "state".
                fixture.Deactivate();
                Assert.True(GameFixture.Stored("suspend"));
                // Back in the same run the game is still in memory: the save is dropped.
                fixture.Activate();
                Assert.False(GameFixture.Stored("suspend"));
                AssertPlayingAt("L01", position);

                fixture.Deactivate();
                // The process ends there; the next one starts on the main menu and is activated.
                fixture.ToMainMenu();
                // Clearing this field makes Activate act as the first activation of a new run,
                // which resumes the suspend save.
                fixture.Game.SetField("selfActivation", false);
                fixture.Activate();
                AssertPlayingAt("L01", position);
                // The suspend save is removed once it has been resumed.
                Assert.False(GameFixture.Stored("suspend"));
            }
        }

        [Fact]
        public void AGameSavedOnTheSettingsScreenLoadsInTheNextStartAndEscKeepsTheSettings()
        {
            GameSettings settings = fixture.Sources.Settings;
            // The copy is taken outside the using block so it holds the settings as they were
            // before anything changed.
            GameSettings before = settings.CreateCopy();
            using (fixture.RestoreAfter())
            {
                fixture.OpenFromMainMenu(1);
                // The save is made while the settings screen is current, so loading it reopens
                // that screen.
                fixture.Run(() => fixture.Sources.Scores.SaveGame(true));
                fixture.Press(k => k.Exit = true);
                // The next start has not opened the settings screen.
                fixture.Screen<SettingsGame>("settingsGame").SetField("gameSettings", null);

                // Entry 2 now leads to the settings screen rather than a level.
                fixture.OpenFromMainMenu(2);
                Assert.Equal(GameType.SettimgsGame, fixture.Manager.Current);
                // Speed, five rows up, raised a step on the copy, then Esc.
                for (int i = 0; i < 5; i++)
                    fixture.Press(k => k.Arrow = MoveKey.Up);
                fixture.Press(k => k.Arrow = MoveKey.Right);
                fixture.Press(k => k.Exit = true);
                Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
                // Esc discarded the speed change, so the settings read as before.
                Assert.Equal(before.ToString(), settings.ToString());
            }
        }

        [Fact]
        public void ScoresAreKeptAcrossStarts()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetScores();
                fixture.Sources.Scores.ChangeScore("L02", 120);
                // The next start reads them when the level list loads.
                fixture.Sources.Scores.LevelScores = null;
                fixture.Sources.Scores.LoadLocalScores();
                fixture.OpenFromMainMenu(0);
                // The score reaches L02's entry once the level list is opened.
                Assert.Equal(120, fixture.Level("L02").UserData.Score);
                Assert.Equal(1, fixture.Sources.CountOfCompletedLevels);
            }
        }
    }
}
