using System;
using MissionLib;
using Xunit;

namespace Mission.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheGameStartsOnTheMainMenuWithEveryContentTableLoaded()
        {
            fixture.Run(() => fixture.Game.RunOneFrame());
            SourcesData sources = fixture.Manager.Sources;
            Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
            Assert.Equal(Enum.GetValues<DataTexture>().Length, sources.DataTextures.Count);
            Assert.Equal(Enum.GetValues<FontType>().Length, sources.Fonts.Count);
            Assert.True(sources.Sounds.ContainsKey("menu") && sources.Sounds.ContainsKey("menu-click") && sources.Sounds.ContainsKey("countdown"));
            Assert.True(sources.Items.ContainsKey("diamond") && sources.Items.ContainsKey("boulder"));
            Assert.NotEmpty(sources.Levels);
            Assert.NotNull(sources.LevelsPreviews);
        }

        [Theory]
        [InlineData(0, GameType.LevelsMenu)]
        [InlineData(1, GameType.SettimgsGame)]
        [InlineData(3, GameType.Controls)]
        [InlineData(4, GameType.Items)]
        [InlineData(5, GameType.Scores)]
        [InlineData(6, GameType.Credits)]
        public void EachMainMenuButtonOpensItsScreenAndEscComesBack(int rightPresses, GameType screen)
        {
            fixture.ToMainMenu();
            // Left from anywhere ends on the first button, Play.
            for (int i = 0; i < 8; i++)
            {
                fixture.Press(k => k.Arrow = MoveKey.Left);
            }
            for (int i = 0; i < rightPresses; i++)
            {
                fixture.Press(k => k.Arrow = MoveKey.Right);
            }
            fixture.Press(k => k.Enter = true);
            Assert.Equal(screen, fixture.Manager.Current);

            fixture.Press(k => k.Exit = true);
            Assert.Equal(GameType.MainMenu, fixture.Manager.Current);
        }
    }
}
