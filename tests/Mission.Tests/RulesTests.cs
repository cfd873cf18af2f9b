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

        /// <summary>
        /// Brutes of the level's own items, each walled in: a tunnel that carries brutes, a digger
        /// that moves on ground only, and a border ring that would kill a brute entering it. A
        /// teleport whose far side is ground sits by the player.
        /// </summary>
        private const string BruteLevel = @"<level id=""T1"" width=""9"" height=""5"" diamonds=""1"" moves=""100"" time=""90"" armor=""ring"">
  <items>
    <item id=""ring"" name=""Ring"" visible=""0""><graphic texture=""items"" index=""armor""><stay/></graphic><properties>
      <p id=""Hard_Explode"" value=""0""/><p id=""EffectOnBrute_Enter"" value=""1""/>
      <p id=""EffectOnBrute_Enter_DestroyBrute"" value=""1""/><p id=""EffectOnBrute_Enter_DestroyBrute_Immediately"" value=""1""/></properties></item>
    <item id=""digger"" name=""Digger"" visible=""0""><graphic texture=""items"" index=""brute-m""><stay/></graphic><properties>
      <p id=""Brute"" value=""1""/><p id=""Brute_MoveOnOthers"" value=""1""/><p id=""Brute_MoveOnOthers_Items"" value=""ground""/></properties></item>
    <item id=""tunnel"" name=""Tunnel"" visible=""0""><graphic texture=""items"" index=""teleport""><stay/></graphic><properties>
      <p id=""EffectOnBrute_Enter"" value=""1""/><p id=""EffectOnBrute_Enter_Transport"" value=""1""/></properties></item>
  </items>
  <data>player,teleport,7*ground,9*wall,digger,NULL,wall,brute-h,tunnel,ground,tunnel,NULL,wall,9*wall,7*ground,teleport,ground</data>
</level>";

        [Fact]
        public void BrutesRideTunnelsKeepToTheirGroundAndStayOffTheBorder()
        {
            fixture.PlayText(BruteLevel);
            // The teleport's landing cell holds ground, so the player stays.
            fixture.Walk("r");
            Assert.Equal(new Position(1, 1), Data.Player.Pos);
            Assert.Equal("ground", fixture.At(9, 5));

            // The pacer goes in at one tunnel and out past the other.
            Assert.Contains(Enumerable.Range(0, 80).Select(f => { fixture.Hold(0.125); return fixture.At(8, 3); }), f => f == "brute-h");
            // The digger neither steps into the empty cell nor dies at the ring.
            fixture.Hold(6);
            Assert.Equal("digger", fixture.At(1, 3));
            Assert.Equal("", fixture.At(2, 3));
        }

        [Fact]
        public void ARedefinedItemKeepsItsFlipAndAngleAndAScaledActionRunsItsLength()
        {
            fixture.PlayText(@"<level id=""T2"" width=""3"" height=""1"" diamonds=""1"" moves=""100"" time=""90"">
  <items>
    <item id=""mirror"" name=""Mirror"" visible=""0""><graphic texture=""items"" index=""wall""><stay effect=""H"" angle=""90""/></graphic></item>
    <item id=""mirror""><graphic><stay count=""1""/>
      <action duration=""1""><scaling from=""1"" to=""2"" duration=""1""/></action></graphic></item>
  </items>
  <data>player,ground,mirror</data>
</level>");
            TextureAnimationData stay = fixture.Manager.Sources.Items["mirror"].Graphic.Stay;
            Assert.Equal(Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally, stay.Effect);
            Assert.Equal(Microsoft.Xna.Framework.MathHelper.PiOver2, stay.Angle, 4);

            SpriteAnimation move = Data.Sprites.Single(f => f.Item.Id == "mirror").Move;
            fixture.Run(() => move.StartAction());
            fixture.Hold(0.5);
            Assert.Equal(SpriteAnimation.ActionState.InAction, move.Action);
            fixture.Run(() => move.StartActionReverse());
            fixture.Hold(0.5);
            Assert.Equal(SpriteAnimation.ActionState.InActionReverse, move.Action);
        }
    }
}
