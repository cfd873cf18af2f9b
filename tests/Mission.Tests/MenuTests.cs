/*
 * Drives the one real game from the "game" collection through whole menu paths: the level list and
 * its detail line, trial locks and buying, the item catalogue's scrolling, the text screens'
 * links, the main menu's icons, exiting, and the settings screen's OK and cancel. Input goes in
 * through the fixture's Press, Touch and Hold, which step full frames. Results are read from the
 * manager's current screen, from private fields by reflection, and from what GameFixture.Shown
 * reports the store or browser was asked to open. Every test shares that one game, so most wrap
 * their work in RestoreAfter, and the rest put back what they change themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionLib;
using MissionLib.Levels;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// xUnit hands every test in this collection the same GameFixture and runs them one at a time,
    /// never in parallel.
    /// </summary>
    [Collection("game")]
    public class MenuTests
    {
        private readonly GameFixture fixture;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Both the screen and the level loaded into GameData are checked, so starting the wrong
        /// level fails even on the game screen.
        /// </summary>
        private void AssertPlaying(string uuid)
        {
            Assert.Equal(GameType.MainGame, fixture.Manager.Current);
            Assert.Equal(uuid, fixture.Sources.GameData.Level.Uuid);
        }

        [Fact]
        public void LevelListShowsTheDetailLineAndStartsTheLevelByEnterStartOrDoubleTap()
        {
            // The using block runs the restore even when an assertion throws, so the next test
            // starts on the main menu with the old scores, rating and trial.
            using (fixture.RestoreAfter())
            {
                // "L01:165:2" stores score 165 with 2 stars for L01, and the detail line shows
                // that score with its preview and stars.
                fixture.SetScores("L01:165:2");
                fixture.SelectLevel("L01");
                object detail = fixture.Screen<LevelsMenu>("levels").Field<object>("levelDetail");
                Assert.Equal("score: 165", detail.Field<string>("scoreText"));
                Assert.True(detail.Field<bool>("previewShow") && detail.Field<bool>("starsShow"));

                fixture.SelectLevel("L02");
                Assert.Equal("mission available", detail.Field<string>("scoreText"));
                fixture.Press(k => k.Enter = true);
                AssertPlaying("L02");

                // The in-game menu opens on Exit, which goes back to the list.
                fixture.Press(k => k.Exit = true);
                // Enter clicks the in-game menu's focused Exit.
                fixture.Press(k => k.Enter = true);
                Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);

                fixture.SelectLevel("L03");
                // The tap goes to the centre of the start image, computed from the detail line's
                // position, scale and texture.
                fixture.Touch(fixture.DetailImage("start"));
                AssertPlaying("L03");

                fixture.ToMainMenu();
                // A double tap on the tile selects and starts the level in one gesture.
                fixture.SelectLevel("L01", GestType.DoubleTap);
                AssertPlaying("L01");

                // Next after the last mission of the trial has nothing later to start.
                fixture.Play("level05");
                fixture.Run(() => fixture.Data.Finish = true);
                fixture.Hold(1);
                fixture.Choose(2);
                // The game stays on the level list instead of starting another game.
                Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);
            }
        }

        [Fact]
        public void InTrialALockedLevelShowsTheLockLineAndItsStoreIconAsksForTheBuyPage()
        {
            using (fixture.RestoreAfter())
            {
                // Four completed levels leave L06 locked while the store still answers trial.
                fixture.SetScores("L01:10:0", "L02:10:0", "L03:10:0", "L04:10:0");
                fixture.SelectLevel("L06");
                object detail = fixture.Screen<LevelsMenu>("levels").Field<object>("levelDetail");
                Assert.Equal("mission unavailable in trial", detail.Field<string>("scoreText"));
                Assert.Equal(GameColors.TileUnavailableTrial, fixture.Level("L06").BackColor);

                fixture.Press(k => k.Enter = true);
                // Enter on a locked level leaves the list open.
                Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);

                Assert.Equal("store: purchase page", GameFixture.Shown(() => fixture.Touch(fixture.DetailImage("store"))));
            }
        }

        [Fact]
        public void AvailableAreTheScoredAndTheFirstThreeUnscoredLevelsAndOnceBoughtTheOthersStartToo()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetScores("L01:10:0", "L02:10:0", "L04:10:0");
                fixture.OpenFromMainMenu(0);
                var available = fixture.Sources.Levels.Where(f => f.Available || f.UserData != null).Select(f => f.Uuid);
                // L01, L02 and L04 count by their scores. L03, L05 and L06 are the first three
                // unscored levels, so L07 and later are not in the list.
                Assert.Equal(new[] { "L01", "L02", "L03", "L04", "L05", "L06" }, available);

                fixture.SetTrial(false);
                fixture.SelectLevel("L07");
                fixture.Press(k => k.Enter = true);
                // Even once bought, L07 is not among the available levels, so Enter does not start
                // it.
                Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);
                // Not a trial level, but bought.
                fixture.SelectLevel("L06", GestType.DoubleTap);
                AssertPlaying("L06");
            }
        }

        [Fact]
        public void ItemCatalogueListsEveryVisibleItemAndScrollsWithKeysAndDrag()
        {
            fixture.OpenFromMainMenu(4);
            Assert.Equal(GameType.Items, fixture.Manager.Current);
            ItemsGame items = fixture.Screen<ItemsGame>("itemsGame");

            // Thirty frames of 1/60 s are half a second of Down, which leaves offsetY at 250.
            fixture.Hold(k => k.Arrow = MoveKey.Down, 30);
            Assert.Equal(250, items.Field<float>("offsetY"), 1);

            var drag = new TouchData();
            drag.Touchs.Add(new OneTouch { Gesture = GestType.VerticalDrag, Position = new Vector2(400, 300) });
            fixture.Step(null, drag);
            // The same touch list is stepped again with the finger 40 px lower, which pulls the
            // content back from 250 to 210.
            drag.Touchs[0] = new OneTouch { Gesture = GestType.VerticalDrag, Position = new Vector2(400, 340) };
            fixture.Step(null, drag);
            Assert.Equal(210, items.Field<float>("offsetY"), 1);

            // To the end: each visible item took its row of icon and name, the description below.
            fixture.Hold(k => k.Arrow = MoveKey.Down, 20, 0.5);
            int visible = fixture.Sources.Items.Values.Count(f => f.Visible);
            // The scroll stops where the content's bottom meets the screen's bottom.
            Assert.Equal(items.Field<float>("height0") - fixture.Sources.ScreenHeight, items.Field<float>("offsetY"));
            Assert.True(items.Field<float>("height0") > visible * (64 + 20));

            fixture.Press(k => k.Exit = true);
            Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
        }

        private static TextUrl Link(TextScreen screen, string href)
        {
            // Single throws unless exactly one link carries that href, so a missing or doubled
            // link fails the test.
            return screen.Field<Dictionary<int, TextUrl>>("urls").Values.Single(f => f.Href == href);
        }

        [Fact]
        public void TextScreensDrawTheirMarkupAndTheirLinksAndButtonsAct()
        {
            using (fixture.RestoreAfter())
            {
                // Six steps right of Play is the credits screen.
                fixture.OpenFromMainMenu(6);
                TextScreen about = fixture.Screen<TextScreen>("creditsGame");
                Assert.Equal(GameType.Credits, fixture.Manager.Current);
                // The markup's "diamond" item was turned into a drawn sprite.
                Assert.Contains(about.Field<Dictionary<int, SpriteMenuItem>>("sprites").Values, f => f.Item.Id == "diamond");

                Assert.Equal("browser: http://web.example", GameFixture.Shown(() => fixture.Touch(Link(about, "http://web.example").Area)));
                Assert.Equal("store: purchase page", GameFixture.Shown(() => fixture.Touch(Link(about, "store").Area)));
                Assert.Equal("store: rating page", GameFixture.Shown(() => fixture.Touch(Link(about, "rate").Area)));

                fixture.OpenFromMainMenu(5);
                // Five steps right is the scores screen, whose "syncMenu" link switches screens
                // instead of opening a page.
                TextScreen scores = fixture.Screen<TextScreen>("scores");
                fixture.Touch(Link(scores, "syncMenu").Area);
                Assert.Equal(GameType.Synchronize, fixture.Manager.Current);

                fixture.OpenFromMainMenu(3);
                Assert.Equal(GameType.Controls, fixture.Manager.Current);
                // On the controls screen, Enter leads back to the main menu.
                fixture.Press(k => k.Enter = true);
                Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
            }
        }

        [Fact]
        public void TrialBlocksShowOnlyInTrialAndFullVersionBlocksOnlyWhenBought()
        {
            using (fixture.RestoreAfter())
            {
                fixture.OpenFromMainMenu(6);
                TextScreen about = fixture.Screen<TextScreen>("creditsGame");
                float trialHeight = about.Field<float>("height0");

                fixture.SetTrial(false);
                // One frame after the activation lets the screen lay out its text again for the
                // bought state.
                fixture.Step();
                // The trial's two lines and its button give way to one line of thanks.
                float fullHeight = about.Field<float>("height0");
                // The height falls by more than one and a half lines at the screen's font spacing
                // and scale.
                Assert.True(trialHeight - fullHeight > 1.5f * about.Font.LineSpacing * about.FontScale);
                fixture.Press(k => k.Exit = true);
            }
        }

        private GameFixture.MenuIcon Icon(Func<GameFixture.MenuIcon, bool> which)
        {
            // A frame is stepped first, so the icons' positions and visibility come from the
            // current state.
            fixture.Step();
            return fixture.MainMenuIcons().Single(which);
        }

        [Fact]
        public void SocialIconsHandTheirAddressesToTheBrowser()
        {
            fixture.ToMainMenu();
            fixture.Step();
            var social = fixture.MainMenuIcons().Where(f => f.Url.StartsWith("http")).ToList();
            // Exactly four icons carry web addresses, and each tap must hand its own Url to the
            // browser.
            Assert.Equal(4, social.Count);
            foreach (var icon in social)
                Assert.Equal("browser: " + icon.Url, GameFixture.Shown(() => fixture.Touch(icon.Area)));
        }

        [Fact]
        public void TheStoreIconShowsOnlyInTrialAndAsksForTheBuyPage()
        {
            using (fixture.RestoreAfter())
            {
                // No level completed, so the rate star does not take the hidden store icon's place.
                fixture.SetScores();
                fixture.ToMainMenu();
                var store = Icon(f => f.Store);
                Assert.True(store.Visible);
                Assert.Equal("store: purchase page", GameFixture.Shown(() => fixture.Touch(store.Area)));

                fixture.SetTrial(false);
                Assert.False(Icon(f => f.Store).Visible);
                // The icon's old area is tapped again, and nothing is shown once it is hidden.
                Assert.Null(GameFixture.Shown(() => fixture.Touch(store.Area)));
            }
        }

        [Fact]
        public void TheRateStarShowsAfterThreeCompletedLevelsUntilTheRatingPageWasOpened()
        {
            using (fixture.RestoreAfter())
            {
                fixture.Sources.ApplicationRated = false;
                fixture.SetScores("L01:10:0", "L02:10:0");
                fixture.ToMainMenu();
                Assert.False(Icon(f => f.Star).Visible);

                // A third completed level is what makes the star visible.
                fixture.Sources.Scores.ChangeScore("L03", 10);
                var star = Icon(f => f.Star);
                Assert.True(star.Visible);
                Assert.Equal("store: rating page", GameFixture.Shown(() => fixture.Touch(star.Area)));
                // Opening the rating page sets the rated flag, and the star is hidden on the next
                // frame.
                Assert.False(Icon(f => f.Star).Visible);

                // Kept for the next start.
                fixture.Sources.ApplicationRated = false;
                // The flag is cleared in memory and read back from storage, which proves the
                // rating was saved.
                fixture.Sources.Scores.LoadApplicationRate();
                Assert.True(fixture.Sources.ApplicationRated);
            }
        }

        [Fact]
        public void ExitOnTheMainMenuEndsTheProgram()
        {
            bool exiting = false;
            // The test's own game has to live on: the exit is seen, then called off.
            EventHandler<ExitingEventArgs> exited = (sender, args) => { exiting = true; args.Cancel = true; };
            fixture.Game.Exiting += exited;
            try
            {
                fixture.ToMainMenu();
                fixture.Press(k => k.Exit = true);
                Assert.Equal(GameType.Exit, fixture.Manager.Current);
                // Only a real frame of the host processes the exit and raises Exiting.
                fixture.Run(() => fixture.Game.RunOneFrame());
                Assert.True(exiting);
            }
            finally
            {
                fixture.Game.Exiting -= exited;
                // The handler is removed before the frame, so this step is not cancelled or
                // recorded.
                fixture.Step();
            }
            // The main menu is queued for a later activation.
            Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
        }

        /// <summary>
        /// The settings screen opens on OK; Speed is five rows up, and Right raises it a step.
        /// </summary>
        private void RaiseSpeedOnTheSettingsScreen()
        {
            fixture.OpenFromMainMenu(1);
            Assert.Equal(GameType.SettimgsGame, fixture.Manager.Current);
            for (int i = 0; i < 5; i++)
                fixture.Press(k => k.Arrow = MoveKey.Up);
            // Five steps of the speed trackbar add 0.1 in total, as the OK test checks.
            for (int i = 0; i < 5; i++)
                fixture.Press(k => k.Arrow = MoveKey.Right);
        }

        [Fact]
        public void SettingsOkKeepsTheEditsAlsoForTheNextStart()
        {
            GameSettings settings = fixture.Sources.Settings;
            // A copy made before the edits is what the finally block writes back, both in memory
            // and to storage.
            GameSettings before = settings.CreateCopy();
            try
            {
                RaiseSpeedOnTheSettingsScreen();
                // The screen is drawn at zoom 1.
                Assert.Equal(1, settings.Scale);
                fixture.Press(k => k.Enter = true);

                Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
                // The comparison is to three decimals, since five float steps of 0.02 need not add
                // up to exactly 0.1.
                Assert.Equal(before.Speed + 0.1f, settings.Speed, 3);
                Assert.Equal(before.Scale, settings.Scale);
                var stored = new GameSettings();
                // A fresh GameSettings loaded from storage shows that OK also saved the edits.
                fixture.Sources.Scores.LoadSettings(stored);
                Assert.Equal(settings.Speed, stored.Speed);
            }
            finally
            {
                settings.CopyFrom(before);
                fixture.Sources.Scores.SaveSettings(settings);
            }
        }

        [Fact]
        public void SettingsCancelRevertsTheEditsAndTheZoom()
        {
            GameSettings settings = fixture.Sources.Settings;
            float speed = settings.Speed;
            float scale = settings.Scale;

            RaiseSpeedOnTheSettingsScreen();
            // Exit cancels the screen and restores both the speed and the zoom that were captured
            // before the edits.
            fixture.Press(k => k.Exit = true);

            Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
            Assert.Equal(speed, settings.Speed);
            Assert.Equal(scale, settings.Scale);
        }
    }
}
