/*
 * Plays the shipped levels through GameFixture's input helpers and checks GameData after each
 * move: Play starts a level as the level list does with a fixed random seed, Walk(string) sends
 * half-second turns, Choose presses a button by its index in a table or form, Hold lets time run,
 * and At lists the live items of a cell. Tests that need full-version levels or that change stored
 * scores run inside RestoreAfter and call SetTrial(false). The fixture is shared by the "game"
 * collection, so every test first moves the game to a known state.
 */
using System;
using Microsoft.Xna.Framework;
using MissionLib;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// Each gameplay job once, in the shipped levels, with the input the start gives GameManager.
    /// Map cells are (column, row), the border being column and row 0.
    /// </summary>
    [Collection("game")]
    public class PlayTests
    {
        /// <summary>
        /// Shared by the collection; tests run one after another on the same game.
        /// </summary>
        private readonly GameFixture fixture;

        public PlayTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Read on each use, so it follows whatever GameData the sources hold at the time.
        /// </summary>
        private GameData Data
        {
            get { return fixture.Data; }
        }

        [Fact]
        public void FirstStepsFromTheLevelListDigsCollectsAndFinishesOnTheScoreTable()
        {
            // RestoreAfter's dispose puts back what the test changes, here the scores this run
            // stores for L01 and L02.
            using (fixture.RestoreAfter())
            {
                // Called with no levels, so no level is marked as scored before the list is
                // opened.
                fixture.SetScores();
                fixture.ToMainMenu();
                // Eight Lefts reach the first main menu item; Enter opens the level list.
                for (int i = 0; i < 8; i++)
                    fixture.Press(k => k.Arrow = MoveKey.Left);
                fixture.Press(k => k.Enter = true);
                // Ten Lefts bring the cursor to the first tile, and a single Enter starts L01.
                for (int i = 0; i < 10; i++)
                    fixture.Press(k => k.Arrow = MoveKey.Left);
                fixture.Press(k => k.Enter = true);
                Assert.Equal(GameType.MainGame, fixture.Manager.Current);
                Assert.Equal("L01", Data.Level.Uuid);

                fixture.Walk("d2");
                // Two steps down dug through, leaving the cell behind empty.
                Assert.Equal("", fixture.At(1, 2));
                Assert.Equal(2, Data.Moves);
                fixture.Walk("r2");
                Assert.Equal(1, Data.Property.Diamond);
                fixture.Walk("u r3 r3 d3");
                Assert.Equal(3, Data.Property.Diamond);
                Assert.True(Data.Property.ExitOpen);
                fixture.Walk("d r w");
                Assert.True(Data.Finish);

                // The score: ten a diamond over the needed (none here), the seconds and moves left
                // of the level's 90 and 100, and a tenth more for a run without a load.
                int bonus = (int)(90 - Data.Time.TotalSeconds) + 100 - Data.Moves;
                int best = fixture.Manager.Sources.Scores.LevelScores["L01"].Score;
                // Moves are 16 (d2 r2 u r3 r3 d3 d r). If the run took 8.5 s, bonus = 81 + 84 =
                // 165, and Math.Round(16.5) rounds to even, 16, giving 181.
                Assert.Equal(bonus + (int)Math.Round(bonus * 0.1), best);

                // Again, and a slower finish keeps the best score.
                fixture.Choose(1);
                Assert.False(Data.Finish);
                // The two-second wait at the start gives the same 16 moves but more time, hence a
                // lower score.
                fixture.Walk("w4 d2 r2 u r3 r3 d3 d r w");
                Assert.True(Data.Finish);
                Assert.Equal(best, fixture.Manager.Sources.Scores.LevelScores["L01"].Score);

                // Next starts the following mission at once.
                fixture.Choose(2);
                Assert.Equal(GameType.MainGame, fixture.Manager.Current);
                Assert.Equal("L02", Data.Level.Uuid);
            }
        }

        [Fact]
        public void ABoulderOnThePlayerFailsTheMissionAndTheFailedTableLoadsRetriesAndExits()
        {
            fixture.Play("level01");
            fixture.Walk("d2");
            // Save from the in-game menu (Esc): Resume, Save, Load, Settings, Restart mission, Exit.
            fixture.Press(k => k.Exit = true);
            // Index 1 of the in-game menu is Save.
            fixture.Choose(1);
            Assert.True(Data.Saved);

            // Under the boulder's diamond, then a step down: the boulder follows and crushes.
            fixture.Walk("r2 u r3 d w2");
            Assert.True(Data.Player.IsDeath);
            // The explosion stands where the player was crushed.
            Assert.Equal("explosion", fixture.At(6, 3));

            // The failed table: Exit, Try again and, with a save, Load.
            fixture.Choose(2);
            // Index 2, Load, returns to the save made after d2: cell (1,3) with 2 moves.
            Assert.False(Data.Player.IsDeath);
            Assert.Equal(new Position(1, 3), Data.Player.Pos);
            Assert.Equal(2, Data.Moves);

            fixture.Walk("r2 u r3 d w2");
            // Index 1, Try again, restarts the level from (1,1), and the save no longer counts.
            fixture.Choose(1);
            Assert.False(Data.Player.IsDeath);
            Assert.Equal(new Position(1, 1), Data.Player.Pos);
            Assert.False(Data.Saved);

            fixture.Walk("d2 r2 u r3 d w2");
            Assert.True(Data.Player.IsDeath);
            // Index 0 leaves for the level list.
            fixture.Choose(0);
            Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);
        }

        [Fact]
        public void KeysOpenTheirDoorsAndTheGateTakesThreeDiamonds()
        {
            fixture.Play("level02");
            // The level opens on a pausing text; the first key ends it and also plays.
            Assert.True(Data.CurrentText.Pause);
            fixture.Walk("d2 r3 r");
            Assert.Equal(new Position(4, 3), Data.Player.Pos);
            fixture.Walk("l2 u");
            Assert.Equal(1, Data.Property.WoodenKey);
            fixture.Walk("d r3");
            // The wooden key was spent on its door, and that door is gone from the cell.
            Assert.Equal(0, Data.Property.WoodenKey);
            Assert.Equal("player", fixture.At(5, 3));
            fixture.Walk("r4");
            Assert.Equal(1, Data.Property.IronKey);
            fixture.Walk("r");
            Assert.Equal(0, Data.Property.IronKey);
            // The iron door stays, opened, under the player.
            Assert.Equal("door-open,player", fixture.At(10, 3));

            fixture.Walk("r2 l u u");
            Assert.Equal(2, Data.Property.Diamond);
            Assert.Equal(new Position(11, 2), Data.Player.Pos);
            fixture.Walk("d r d3");
            Assert.True(Data.Property.ExitOpen);
            fixture.Walk("u3 l u2");
            Assert.Equal(new Position(11, 1), Data.Player.Pos);
            // Passing the gate took the diamonds and closed the exit again, so the step right that
            // follows does not finish the level.
            Assert.Equal(0, Data.Property.Diamond);
            Assert.False(Data.Property.ExitOpen);
            fixture.Walk("r");
            Assert.False(Data.Finish);
        }

        [Fact]
        public void BombsAndStonesArePickedUpAndPutAndTheHeartOutlivesABlast()
        {
            fixture.Play("level03");
            fixture.Walk("d2 r");
            Assert.Equal(3, Data.Property.Bomb);
            // The bomb is put on the player's cell; two steps away and two seconds of waiting let
            // it go off.
            fixture.Walk("b r2 w4");
            Assert.Equal(2, Data.Property.Bomb);
            // Concatenated, the result is empty only if all three cells are empty.
            Assert.Equal("", fixture.At(1, 2) + fixture.At(2, 3) + fixture.At(3, 4));

            fixture.Walk("d2");
            Assert.Equal(3, Data.Property.Stone);
            // A stone put down falls once the player has stepped off it.
            fixture.Walk("u s r w");
            Assert.Equal(2, Data.Property.Stone);
            Assert.Equal("stone", fixture.At(4, 5));

            fixture.Walk("d4 r7");
            Assert.True(Data.Property.Immortality);
            // A bomb on the player's own cell, then three seconds for the blast.
            fixture.Walk("b w6");
            Assert.False(Data.Player.IsDeath);
            Assert.Equal("player", fixture.At(12, 8));
            // The blast cleared the neighbouring cells while the player stayed put.
            Assert.Equal("", fixture.At(11, 8) + fixture.At(13, 7));
        }

        [Fact]
        public void TheBikeRidesOnAndTheArrowsTurnTheKeysRound()
        {
            using (fixture.RestoreAfter())
            {
                // level10 is a full-version level, which Play does not start in trial.
                fixture.SetTrial(false);
                fixture.Play("level10");
                fixture.Walk("d r12 u r");
                Assert.True(Data.Property.Bike);
                // Only one Left is given; the position reached during the 1.5 s wait is the bike's
                // doing.
                fixture.Walk("d l w3");
                Assert.Equal(new Position(10, 2), Data.Player.Pos);

                // Through the teleport, then onto the arrows.
                fixture.Play("level10");
                fixture.Walk("d r7 u r r w");
                Assert.Equal(new Position(14, 4), Data.Player.Pos);
                fixture.Walk("d l4");
                Assert.True(Data.Property.Arrows);
                fixture.Walk("l u");
                // With the arrows, this Left and Up end at (11,6).
                Assert.Equal(new Position(11, 6), Data.Player.Pos);
            }
        }

        [Fact]
        public void ShiftPushesABoulderWithoutAStepAndTakesADiamondFromItsPlace()
        {
            fixture.Play("level01");
            fixture.Walk("d4 u4 r3 d4 l L");
            Assert.Equal(new Position(3, 5), Data.Player.Pos);
            Assert.Equal("boulder", fixture.At(1, 5));
            // The route has 17 turns but counts 16 moves: the Shift push is not a step.
            Assert.Equal(16, Data.Moves);
            fixture.Walk("u U");
            Assert.Equal(new Position(3, 4), Data.Player.Pos);
            // U takes the diamond above without moving: the player stays at (3,4).
            Assert.Equal(1, Data.Property.Diamond);
        }

        [Fact]
        public void PPausesThePlayAndPOrAnyOtherKeyGoesOn()
        {
            fixture.Play("level01");
            fixture.Press(k => k.Pause = true);
            TimeSpan paused = Data.Time;
            fixture.Hold(2);
            // While paused the level clock does not advance.
            Assert.Equal(paused, Data.Time);
            fixture.Press(k => k.Pause = true);
            fixture.Hold(1);
            // At least, since frame timing may add a little over the held second.
            Assert.True(Data.Time >= paused + TimeSpan.FromSeconds(1));

            fixture.Press(k => k.Pause = true);
            paused = Data.Time;
            fixture.Hold(1);
            Assert.Equal(paused, Data.Time);
            // The key that ends the pause also plays.
            fixture.Walk("d");
            Assert.Equal(1, Data.Moves);
        }

        [Fact]
        public void LevelTextsShowAtTheStartOnTheirCellsAndOnTime()
        {
            fixture.Play("level02");
            Assert.True(Data.CurrentText.Pause);
            fixture.Hold(1);
            // The pausing text also holds the clock.
            Assert.True(Data.Time.TotalSeconds < 0.1);
            // A key ends the pausing text; the door text shows while the player is on its cells.
            fixture.Walk("r");
            Assert.Null(Data.CurrentText);
            Assert.Equal(new Position(2, 1), Data.Player.Pos);
            fixture.Walk("r2 d w");
            Assert.StartsWith("The wooden door", Data.CurrentText.Text);
            fixture.Walk("d w");
            Assert.StartsWith("The wooden door", Data.CurrentText.Text);
            fixture.Walk("l w");
            Assert.Null(Data.CurrentText);

            // The hint at 40 s, gone 6 s later.
            fixture.Hold(36);
            // The turns before took 4.5 s (r, r2 d w, d w, l w) and the held second did not count,
            // so 36 more reach 40.5 s, just past the 40 s hint.
            Assert.StartsWith("Hold Shift", Data.CurrentText.Text);
            fixture.Hold(6);
            // At 46.5 s the hint is over.
            Assert.Null(Data.CurrentText);
        }

        [Fact]
        public void TheInGameMenuResumesLoadsRestartsAndExits()
        {
            fixture.Play("level01");
            fixture.Walk("d");
            fixture.Press(k => k.Exit = true);
            Assert.True(Data.Forms.FormShowed);
            // The level stands still under the menu; Esc resumes, but not in its first 0.3 s.
            fixture.Press(k => k.Exit = true);
            // Pressed right after opening, Esc does not close the menu.
            Assert.True(Data.Forms.FormShowed);
            fixture.Hold(1);
            // One second under the menu left the player where d put it.
            Assert.Equal(new Position(1, 2), Data.Player.Pos);
            fixture.Press(k => k.Exit = true);
            Assert.False(Data.Forms.FormShowed);

            fixture.Press(k => k.Exit = true);
            // Save at (1,2) with 1 move.
            fixture.Choose(1);
            fixture.Walk("d2");
            fixture.Press(k => k.Exit = true);
            // Index 2, Load, brings back the saved position and moves.
            fixture.Choose(2);
            Assert.Equal(new Position(1, 2), Data.Player.Pos);
            Assert.Equal(1, Data.Moves);
            Assert.True(fixture.Manager.Sources.IsUserLoaded);

            fixture.Press(k => k.Exit = true);
            // Index 4, Restart mission, goes back to (1,1) with 0 moves and clears the loaded
            // flag.
            fixture.Choose(4);
            Assert.Equal(new Position(1, 1), Data.Player.Pos);
            Assert.Equal(0, Data.Moves);
            Assert.False(fixture.Manager.Sources.IsUserLoaded);

            fixture.Press(k => k.Exit = true);
            // Index 5, Exit, leaves for the level list.
            fixture.Choose(5);
            Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);
        }

        [Fact]
        public void TheMenusSettingsKeepOkRevertCancelAndResetDefault()
        {
            GameSettings settings = fixture.Manager.Sources.Settings;
            fixture.Play("level01");
            fixture.Press(k => k.Exit = true);
            // Index 3 of the in-game menu opens Settings.
            fixture.Choose(3);
            // From OK: up to "Joystick side", Right flips it at once.
            fixture.Press(k => k.Arrow = MoveKey.Up);
            fixture.Press(k => k.Arrow = MoveKey.Right);
            Assert.False(settings.JoistickIsRight);
            // Down to OK, Right to Cancel: the change is undone, back in the menu.
            fixture.Press(k => k.Arrow = MoveKey.Down);
            fixture.Press(k => k.Arrow = MoveKey.Right);
            fixture.Press(k => k.Enter = true);
            // Cancel puts back the value changed in the form and returns to the menu.
            Assert.True(settings.JoistickIsRight);
            Assert.True(Data.Forms.FormShowed);

            // OK keeps it and stores the settings.
            fixture.Choose(3);
            fixture.Press(k => k.Arrow = MoveKey.Up);
            fixture.Press(k => k.Arrow = MoveKey.Right);
            fixture.Press(k => k.Arrow = MoveKey.Down);
            fixture.Press(k => k.Enter = true);
            // A fresh GameSettings filled from storage shows what OK saved.
            var stored = new GameSettings();
            fixture.Manager.Sources.Scores.LoadSettings(stored);
            Assert.False(stored.JoistickIsRight);

            // Default, under OK, puts the defaults back; OK stores them.
            fixture.Choose(3);
            fixture.Press(k => k.Arrow = MoveKey.Down);
            fixture.Press(k => k.Enter = true);
            // Default restores the defaults at once, before OK.
            Assert.True(settings.JoistickIsRight);
            fixture.Press(k => k.Arrow = MoveKey.Up);
            fixture.Press(k => k.Enter = true);
            fixture.Manager.Sources.Scores.LoadSettings(stored);
            Assert.True(stored.JoistickIsRight);
            // Esc closes the in-game menu that Settings returned to.
            fixture.Press(k => k.Exit = true);
            Assert.False(Data.Forms.FormShowed);
        }

        [Fact]
        public void APinchZoomsTheLevelBetweenItsBounds()
        {
            GameSettings settings = fixture.Manager.Sources.Settings;
            // Kept to restore at the end, since the settings object is shared.
            float scale = settings.Scale;
            fixture.Play("level01");
            Pinch(2);
            // Doubled, capped at 2, compared to three decimals.
            Assert.Equal(Math.Min(scale * 2, 2), settings.Scale, 3);
            Pinch(2);
            Assert.Equal(2, settings.Scale);
            Pinch(0.1f);
            // The lower bound is 0.4.
            Assert.Equal(0.4f, settings.Scale);
            // Not while a key is held.
            Pinch(2, new KeysState { Arrow = MoveKey.Down });
            Assert.Equal(0.4f, settings.Scale);
            settings.Scale = scale;
        }

        /// <summary>
        /// The start gives a pinch as its zoom factor, the ratio of the fingers' distances.
        /// </summary>
        private void Pinch(float factor, KeysState keys = null)
        {
            var touch = new TouchData();
            // Vector2(float) puts the factor in both X and Y.
            touch.Touchs.Add(new OneTouch { Gesture = GestType.Pinch, Position = new Vector2(factor) });
            fixture.Step(keys, touch);
        }

        [Fact]
        public void TheTouchJoystickMovesAndItsBombMenuAndSaveButtonsWork()
        {
            SourcesData sources = fixture.Manager.Sources;
            // The joystick and buttons are only drawn and tapped when touch controls are shown.
            Assert.True(sources.Settings.ShowTouchControls);
            fixture.Play("level03");
            fixture.Hold(0.5);
            // The joystick in the bottom right corner: a finger below its middle steers down, one
            // right of it steers right.
            float size = Math.Min(sources.ScreenWidth, sources.ScreenHeight) / 2 * sources.Settings.JoystickScale;
            // The joystick's centre, 6 pixels in from the right and bottom edges.
            var middle = new Vector2(sources.ScreenWidth - 6 - size / 2, sources.ScreenHeight - 6 - size / 2);
            foreach (var finger in new[] { new Vector2(0, 0.4f), new Vector2(0, 0.4f), new Vector2(0.4f, 0) })
            {
                Touch(middle + finger * size);
                fixture.Hold(0.375);
            }
            // Two steps down and one right from (1,1).
            Assert.Equal(new Position(2, 3), Data.Player.Pos);
            Assert.Equal(3, Data.Property.Bomb);

            // With bombs in stock a bomb button stands over the shift button, bottom left.
            float button = sources.DataTextures[DataTexture.JoystickCenter].Rect.Height * size / sources.DataTextures[DataTexture.JoystickBack].Rect.Height * 1.2f;
            // Half a button in from the left, 1.6 buttons above the bottom: the bomb button above
            // shift.
            Touch(new Vector2(6 + button / 2, sources.ScreenHeight - 6 - button * 1.6f));
            Assert.Equal(2, Data.Property.Bomb);
            Assert.Equal("player,bomb", fixture.At(2, 3));

            // MENU in the top right corner, SAVE in the top left one.
            Touch(new Vector2(sources.ScreenWidth - 10, 10));
            Assert.True(Data.Forms.FormShowed);
            // Half a second passes the time in which Esc does not close the menu.
            fixture.Hold(0.5);
            fixture.Press(k => k.Exit = true);
            Touch(new Vector2(10, 10));
            // The tap only raises the flag; the save itself is done in MissionGame.Update, which
            // HostStep runs.
            Assert.True(sources.QuickSavePressed);
            fixture.HostStep();
            Assert.True(Data.Saved);
        }

        private void Touch(Vector2 point)
        {
            var touch = new TouchData();
            // MultiTouchs rather than Touchs: a held finger, not a gesture, for one 1/8 s frame.
            touch.MultiTouchs.Add(new MultiTouch { Position = point });
            fixture.Step(null, touch, 0.125);
        }

        [Fact]
        public void TheGravitySwitchSendsTheItemsUp()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                // Touched, the switch turns the items' gravity: the diamonds leave their cups
                // upwards.
                fixture.Play("level06");
                // Touching the switch, then four turns of waiting for the items to rise.
                fixture.Walk("d r10 d r w4");
                Assert.Equal(Position.Up, Data.Level.GravityForItems);
                Assert.Equal("", fixture.At(3, 3) + fixture.At(3, 4) + fixture.At(8, 3) + fixture.At(8, 4));
                // A diamond has risen up to row 1.
                Assert.Equal("diamond", fixture.At(3, 1));
            }
        }

        [Fact]
        public void PlayerGravityDropsThePlayerOffTheLadders()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                fixture.Play("level07");
                fixture.Walk("d2 w2");
                // The player drops off the ladder to (1,3) during the wait.
                Assert.Equal(new Position(1, 3), Data.Player.Pos);
                fixture.Walk("r w2");
                Assert.Equal(new Position(2, 3), Data.Player.Pos);
                fixture.Walk("r2");
                Assert.Equal(1, Data.Property.Diamond);
            }
        }

        [Fact]
        public void TheDetonatorSetsOffTheChargeOnceTheProtegeIsPushedAway()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                fixture.Play("level09");
                // Shift with Left pushes the protege out of the way onto (8,2).
                fixture.Walk("d r7 u r2 d L");
                Assert.Equal("protege", fixture.At(8, 2));
                fixture.Walk("u l5 w2");
                Assert.False(Data.Player.IsDeath);
                // The charge went off and cleared both cells, with the player unharmed.
                Assert.Equal("", fixture.At(10, 3) + fixture.At(11, 3));
            }
        }

        [Fact]
        public void BrutesHuntKeepToTheirWaysAndOnlyKillersKill()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                // The hunter comes up to the player from its pen, and both die.
                fixture.Play("level09");
                fixture.Walk("d r6 d3 w2");
                // The hunter reaches the player from its pen and kills.
                Assert.True(Data.Player.IsDeath);

                // The pacer keeps to its row; the mole goes through the ground; the grazer does no
                // harm.
                fixture.Play("level05");
                // The pacer is the first reference in cell (5,3) at the start of level05.
                SpriteItem pacer = (SpriteItem)Data.Map.Cells[5, 3].References[0];
                for (int i = 0; i < 10; i++)
                {
                    fixture.Walk("w");
                    // Checked after each half-second wait: it stays on row 3.
                    Assert.Equal(3, pacer.Pos.Y);
                }
                fixture.Play("level08");
                fixture.Walk("d6 r w12");
                Assert.False(Data.Player.IsDeath);
                // The mole has moved into a cell with ground.
                Assert.Contains(Data.Sprites, f => f.Item.Id == "brute-m" && fixture.At(f.Pos.X, f.Pos.Y).Contains("ground"));
            }
        }

        [Fact]
        public void SlimeGrowsShutInToDiamondsAndMossHardensAndSetsOffTnt()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                fixture.Play("level08");
                // Forty seconds for the slime to grow shut and the moss to harden.
                fixture.Hold(40);
                for (int x = 3; x <= 7; x++)
                    for (int y = 3; y <= 5; y++)
                        Assert.Equal("diamond", fixture.At(x, y));
                Assert.Equal("wall", fixture.At(10, 6));
                // The TNT was set off and no moss is left.
                Assert.DoesNotContain(Data.Sprites, f => f.Item.Id == "tnt" || f.Item.Id == "moss");
            }
        }

        [Fact]
        public void TntFallsOnImpactAndItsBlastSetsOffTheGemBugThatLeavesDiamonds()
        {
            fixture.Play("level04");
            fixture.Walk("r12 d u l2 d w2 R");
            // The Shift push at the end leaves the TNT at (13,2).
            Assert.Equal("tnt", fixture.At(13, 2));
            // Three seconds let the TNT fall, blow up and set off the gem bug.
            fixture.Walk("w6");
            Assert.DoesNotContain(Data.Sprites, f => f.Item.Id == "tnt" || f.Item.Id == "brute-g");
            Assert.Equal("diamond", fixture.At(12, 6));
        }

        [Fact]
        public void ItemsTurnIntoOthersByTimeByActionAndWhenFallingThrough()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                // A boulder let down falls through a converter as a diamond; the egg hatches after
                // 5 s; the fading bricks are gone once their animation has run.
                fixture.Play("level10");
                // The two turns and eight waiting turns take 6 s, past the egg's 5 s.
                fixture.Walk("d r3 w8");
                // The boulder came out of the converter as a diamond.
                Assert.Equal("diamond", fixture.At(3, 7));
                Assert.Equal("brute-e", fixture.At(11, 6));
                // The fading bricks' cells are empty.
                Assert.Equal("", fixture.At(9, 3) + fixture.At(10, 3) + fixture.At(11, 3));
            }
        }

        [Fact]
        public void TheTimeLimitBeepsItsLastSecondsAndKills()
        {
            fixture.Play("level05");
            // The countdown beeps use this sound.
            SoundData countdown = fixture.Manager.Sources.Sounds["countdown"];
            var sound = countdown.Sound;
            // A beep would need the sound: without it the first beep throws.
            countdown.Sound = null;
            try
            {
                // The menu shows 00:11 up to 35 s; the next frame, at 00:10, beeps.
                fixture.Hold(34.75);
                // Holding 0.375 s crosses 35 s, where the first beep throws and shows the
                // countdown has begun.
                Assert.Throws<NullReferenceException>(() => fixture.Hold(0.375));
            }
            finally
            {
                // Put back before the limit is reached, so the level can run to its end.
                countdown.Sound = sound;
            }
            // The limit is 45 s.
            fixture.Hold(9.75);
            // The time already run plus 9.75 s stays under 45 s, and the player lives.
            Assert.False(Data.Player.IsDeath);
            fixture.Hold(0.5);
            // The next half second passes 45 s, and the player dies.
            Assert.True(Data.Player.IsDeath);
        }
    }
}
