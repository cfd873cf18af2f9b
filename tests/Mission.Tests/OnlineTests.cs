/*
 * Drives score submission, a level's leaderboard and account synchronization through the running
 * game, with GameFixture.Online seeding the loopback score server, sending web requests to it and
 * feeding console lines to the game's name, sync-code and password prompts. Each test runs inside
 * Online's callback, so local scores start out null and are put back afterwards. Assertions read
 * ScoresManager's state and messages and whether the message dialog is up, and some check the
 * console text that Online returns. The "game" collection makes these tests share one fixture and
 * run one at a time against the same GameManager.
 */
using MissionLib;
using Mission.Stubs;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// Submit, a level's leaderboard and synchronization through the real game, its console
    /// prompts and the score server stand-in on loopback (GameFixture.Online).
    /// </summary>
    [Collection("game")]
    public class OnlineTests
    {
        /// <summary>
        /// One fixture serves the whole collection, so each test navigates from wherever the
        /// previous one left the game; the helpers start from ToMainMenu for that reason.
        /// </summary>
        private readonly GameFixture fixture;
        /// <summary>
        /// Taken once: Online sets LevelScores on this same manager object and restores it there,
        /// so the reference stays valid across tests.
        /// </summary>
        private readonly ScoresManager scores;

        public OnlineTests(GameFixture fixture)
        {
            this.fixture = fixture;
            scores = fixture.Manager.Sources.Scores;
        }

        /// <summary>
        /// The dialog that reports a submit or sync result; tests close it with Enter before going
        /// on.
        /// </summary>
        private bool DialogShowed
        {
            get { return fixture.Manager.Sources.MessageDialog.Showed; }
        }

        [Fact]
        public void SubmitInTheLevelListStoresTheServersStarsThenSpaceOpensTheLeaderboard()
        {
            string printed = fixture.Online("Bob\n", () =>
            {
                // A local score of 50 for L05 gives the level list something to submit; it sits
                // between the two server scores for that level.
                fixture.Run(() => scores.ChangeScore("L05", 50));
                // Index 4 is the fifth tile, L05.
                fixture.OpenLevelList(4);

                fixture.Press(k => k.Space = true);
                // Dave's 80 is above, Alice's 40 below: the middle third.
                Assert.Equal(SubmitState.SendingOk, scores.Submiting);
                // The stars stored locally are the ones the server answered, not a local count.
                Assert.Equal(2, scores.LevelScores["L05"].Stars);
                Assert.True(DialogShowed);

                // Enter closes the result dialog and leaves the game on the level list.
                fixture.Press(k => k.Enter = true);
                Assert.False(DialogShowed);
                Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);

                // The Submit button is gone: Space now hands the level's board to the browser.
                fixture.Press(k => k.Space = true);
                // Marketplace.LastShown records what would have gone to the browser: the
                // leaderboard address for L05.
                Assert.Equal("browser: http://scores.example/score-phone?level=L05", Marketplace.LastShown);
            });
            // The header and the name prompt are printed on consecutive lines, which shows the
            // nick was read from the console input given to Online.
            Assert.Contains("Submit score" + System.Environment.NewLine + "Enter your name", printed);
        }

        [Fact]
        public void SubmitOnTheScoreTableOfAFinishedLevelAndItsOkLeavesTheTableWithoutSubmit()
        {
            fixture.Online("Carol\n", () =>
            {
                // Index 0 is L01, the level the route below finishes.
                fixture.OpenLevelList(0);
                fixture.Press(k => k.Enter = true);
                Assert.Equal(GameType.MainGame, fixture.Manager.Current);

                // L01: two diamonds on the way, one taken from beside its boulder, the third before the exit.
                foreach (MoveKey arrow in new[] { MoveKey.Down, MoveKey.Down, MoveKey.Right, MoveKey.Right, MoveKey.Up, MoveKey.Right, MoveKey.Right })
                    fixture.Walk(arrow);
                // Shift with Right takes the diamond beside the boulder without the player moving
                // into its cell.
                fixture.Walk(MoveKey.Right, true);
                foreach (MoveKey arrow in new[] { MoveKey.Down, MoveKey.Left, MoveKey.Down, MoveKey.Down, MoveKey.Right, MoveKey.Right, MoveKey.Right, MoveKey.Right, MoveKey.Right, MoveKey.Down, MoveKey.Right })
                    fixture.Walk(arrow);
                Assert.True(fixture.Manager.Sources.GameData.Finish);

                // Submit has the focus.
                fixture.Press(k => k.Enter = true);
                Assert.Equal(SubmitState.SendingOk, scores.Submiting);
                // The server was seeded with scores for L04 and L05 only, and the stars it returns
                // for L01 here are 3.
                Assert.Equal(3, scores.LevelScores["L01"].Stars);
                Assert.True(DialogShowed);

                fixture.Press(k => k.Enter = true);
                Assert.False(DialogShowed);
                Assert.Equal("L01", fixture.Manager.Sources.GameData.Level.Uuid);
                // Both fields are private, so they are read through GameFixture.Field's
                // reflection.
                object table = GameFixture.Field(GameFixture.Field(fixture.Manager, "mainGame"), "scoreTable");
                // After a successful submit the score table no longer offers the Submit button.
                Assert.Null(((ScoreTable)table).btnSubmit);
            });
        }

        /// <summary>
        /// Eight Lefts reach the first main menu item, five Rights the sixth; its text screen has
        /// the syncMenu link, which opens the synchronize screen, whose sync link starts the
        /// console prompts for sync code and password.
        /// </summary>
        private void SynchronizeFromTheScoresText()
        {
            fixture.ToMainMenu();
            for (int i = 0; i < 8; i++)
                fixture.Press(k => k.Arrow = MoveKey.Left);
            for (int i = 0; i < 5; i++)
                fixture.Press(k => k.Arrow = MoveKey.Right);
            fixture.Press(k => k.Enter = true);
            fixture.TapTextButton("scores", "syncMenu");
            Assert.Equal(GameType.Synchronize, fixture.Manager.Current);
            fixture.TapTextButton("synchronizeGame", "sync");
        }

        [Fact]
        public void SynchronizeMergesTheAccountsScoresWithTheirStarsAndKeepsThem()
        {
            // Console lines answer the sync-code prompt, then the password prompt.
            fixture.Online("demo-code\ndemo-pass\n", () =>
            {
                fixture.Run(() =>
                {
                    // L01 exists only locally and must survive the merge.
                    scores.ChangeScore("L01", 120);
                    // Below the account's 90 for L04, so the merge should take the higher score.
                    scores.ChangeScore("L04", 50);
                });
                SynchronizeFromTheScoresText();
                Assert.Equal(SyncState.PasswordOk, scores.SynchronizationState);
                Assert.True(DialogShowed);
                fixture.Press(k => k.Enter = true);

                // Dropping the in-memory scores and loading from storage shows the merge was
                // saved, not only held in memory.
                fixture.Run(() =>
                {
                    scores.LevelScores = null;
                    scores.LoadLocalScores();
                });
                Assert.Equal(120, scores.LevelScores["L01"].Score);
                Assert.Equal((90, 3), (scores.LevelScores["L04"].Score, scores.LevelScores["L04"].Stars));
                // L05 was not local before; it arrives with the account's 40 and 2 stars.
                Assert.Equal((40, 2), (scores.LevelScores["L05"].Score, scores.LevelScores["L05"].Stars));
            });
        }

        [Fact]
        public void AnAnswerOfZeroToABadHashIsReportedAsNotSavedAndKeepsTheStars()
        {
            fixture.Online("Bob\n", () =>
            {
                fixture.Run(() =>
                {
                    // A local score must exist for SubmitScore to send.
                    scores.ChangeScore("L03", 30);
                    scores.SubmitScore("L03", 30);
                    // What the stand-in answers a request whose hash does not match.
                    fixture.Game.SubmitDownloadStringFinish(false, "0");
                });
                Assert.Equal(SubmitState.SendingError, scores.Submiting);
                Assert.Equal("Your score was not saved, try it again later", scores.SubmitErrorMessage);
                // The failed answer leaves the stars at the 3 held before the submit.
                Assert.Equal(3, scores.LevelScores["L03"].Stars);
            });
        }

        [Fact]
        public void AnUnknownSyncCodeShowsTheServersMessageWithoutAskingThePassword()
        {
            // The one console line answers the sync-code prompt; the server does not know it.
            string printed = fixture.Online("nobody\n", () =>
            {
                SynchronizeFromTheScoresText();
                Assert.Equal(SyncState.DownloadingError, scores.SynchronizationState);
                // The server's own message is shown as it came.
                Assert.Equal("Unknown sync code", scores.SyncErrorMessage);
                Assert.True(DialogShowed);
                fixture.Press(k => k.Enter = true);
            });
            Assert.DoesNotContain("password", printed);
        }

        [Fact]
        public void AWrongPasswordIsAskedAgainAndAnEmptyOneCancelsWithNothingMerged()
        {
            // Sync code, a wrong password, then an empty line that cancels.
            string printed = fixture.Online("demo-code\nwrong\n\n", () =>
            {
                SynchronizeFromTheScoresText();
                Assert.Equal(SyncState.PasswordCancelled, scores.SynchronizationState);
                Assert.True(DialogShowed);
                // Online started with no local scores, so L04 from the account must not have
                // arrived.
                Assert.True(scores.LevelScores == null || !scores.LevelScores.ContainsKey("L04"));
                fixture.Press(k => k.Enter = true);
            });
            // The repeated prompt shows the previous answer in brackets.
            Assert.Contains("Invalid password" + System.Environment.NewLine + "Enter your web password [wrong]", printed);
        }

        [Fact]
        public void AnEmptyNickSendsNothingAndKeepsTheSubmit()
        {
            // A single empty line answers the first name prompt.
            string printed = fixture.Online("\n", () =>
            {
                fixture.Run(() => scores.ChangeScore("L02", 40));
                fixture.OpenLevelList(1);
                fixture.Press(k => k.Space = true);
                // An empty nick sends nothing and raises no dialog.
                Assert.Equal(SubmitState.NickCancelled, scores.Submiting);
                Assert.False(DialogShowed);

                // Still offered: Space asks again (the end of input cancels it too).
                fixture.Press(k => k.Space = true);
                // With nothing submitted, the stars stay 0.
                Assert.Equal(0, scores.LevelScores["L02"].Stars);
            });
            // Split yields one more piece than occurrences, so 3 pieces mean the name prompt was
            // printed twice.
            Assert.Equal(2, printed.Split("Enter your name").Length - 1);
        }
    }
}
