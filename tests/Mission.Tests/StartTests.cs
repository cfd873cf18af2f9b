/*
 * Checks that one frame of a fresh game lands on the main menu with every content table filled.
 */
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
            // One texture per DataTexture value, and one font per FontType value.
            Assert.Equal(Enum.GetValues<DataTexture>().Length, sources.DataTextures.Count);
            Assert.Equal(Enum.GetValues<FontType>().Length, sources.Fonts.Count);
            // Only a few named sounds and items are checked, as samples of their tables.
            Assert.True(sources.Sounds.ContainsKey("menu") && sources.Sounds.ContainsKey("menu-click") && sources.Sounds.ContainsKey("countdown"));
            Assert.True(sources.Items.ContainsKey("diamond") && sources.Items.ContainsKey("boulder"));
            Assert.NotEmpty(sources.Levels);
            Assert.NotNull(sources.LevelsPreviews);
        }
    }
}
