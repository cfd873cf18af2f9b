using System.Collections.Generic;
using System.Linq;
using MissionLib;
using Xunit;

namespace Mission.Tests
{
    /// <summary>
    /// The rules the play jobs rest on, in the shipped levels.
    /// </summary>
    [Collection("game")]
    public class RulesTests
    {
        private readonly GameFixture fixture;

        public RulesTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        private GameData Data
        {
            get { return fixture.Data; }
        }

        [Fact]
        public void BouldersRollOffBricksAndCrushABruteBelow()
        {
            // Dug free beside its brick, a boulder rolls off and falls; its neighbour stays.
            fixture.Play("level03");
            fixture.Walk("r2 d2 l w4");
            Assert.Equal("boulder", fixture.At(3, 3));
            Assert.Equal("boulder", fixture.At(5, 1));

            // Pushed down the hole onto the crawler's round: the crawler is crushed and blows up.
            fixture.Play("level04");
            fixture.Walk("r4 d u l2 d w R w6");
            Assert.DoesNotContain(Data.Sprites, f => f.Item.Id == "brute-c");
        }

        [Fact]
        public void WallFollowersKeepTheirWallBesideThem()
        {
            fixture.Play("level04");
            Sprite crawler = Data.Sprites.First(f => f.Item.Id == "brute-c");
            Sprite gemBug = Data.Sprites.First(f => f.Item.Id == "brute-g");
            var crawled = new HashSet<Position>();
            var bugged = new HashSet<Position>();
            for (int i = 0; i < 24; i++)
            {
                fixture.Walk("w");
                crawled.Add(crawler.Pos);
                bugged.Add(gemBug.Pos);
            }
            // Each goes round and round its two bricks, the crawler with them on its left, the gem
            // bug with them on its right: ten cells, never into the holes in the ceilings.
            Assert.Equal(10, crawled.Count);
            Assert.All(crawled, p => Assert.True(p.X >= 3 && p.X <= 6 && p.Y >= 4 && p.Y <= 6));
            Assert.Equal(10, bugged.Count);
            Assert.All(bugged, p => Assert.True(p.X >= 12 && p.X <= 15 && p.Y >= 4 && p.Y <= 6));
        }

        [Fact]
        public void TheExitStaysShutBelowTheNeededDiamondsAndALoadCostsTheNoLoadBonus()
        {
            fixture.Play("level01");
            fixture.Run(() => fixture.Manager.Sources.Scores.SaveGame(true));
            fixture.Run(() => fixture.Manager.Sources.Scores.LoadGame(true));
            fixture.Walk("d2 r2 u r3 r4 d3 d");
            Assert.Equal(2, Data.Property.Diamond);
            Assert.Equal(new Position(10, 5), Data.Player.Pos);
            Assert.False(Data.Finish);

            fixture.Walk("l r d");
            Assert.True(Data.Finish);
            Assert.Equal((int)(90 - Data.Time.TotalSeconds) + 100 - Data.Moves, new ScoreTable(Data).Score);
            // The score table's Exit goes back to the level list.
            fixture.Choose(0);
            Assert.Equal(GameType.LevelsMenu, fixture.Manager.Current);
        }

        [Fact]
        public void BombsInABlastGoOffInTurnAfterTheirOwnFuse()
        {
            fixture.Play("level03");
            fixture.Walk("d2 r d2 r5 b l5");
            Assert.Equal("", fixture.At(7, 4));
            Assert.Equal("bomb", fixture.At(8, 6));
            fixture.Walk("w4");
            Assert.DoesNotContain("bomb", fixture.At(8, 6));
            Assert.Equal("bomb", fixture.At(9, 6));
            fixture.Walk("w8");
            Assert.DoesNotContain(Data.Sprites, f => f.Item.Id == "bomb");
            Assert.Equal("armor", fixture.At(10, 5));
        }

        [Fact]
        public void AProtegeCaughtInABlastFailsTheMission()
        {
            using (fixture.RestoreAfter())
            {
                fixture.SetTrial(false);
                fixture.Play("level09");
                fixture.Walk("r3 r w2");
                Assert.True(Data.Player.IsDeath);
                Assert.DoesNotContain(Data.Sprites, f => f.Item.Id == "protege");
            }
        }

        [Fact]
        public void APausingTextLeftShowingDoesNotHoldTheNextLevel()
        {
            fixture.Play("level02");
            Assert.True(Data.CurrentText.Pause);
            fixture.Play("level03");
            Assert.Null(Data.CurrentText);
            fixture.Walk("r");
            Assert.Equal(new Position(2, 1), Data.Player.Pos);
        }
    }
}
