/*
 * Checks DataEncoder's text form of LevelUserData records, with level, score and stars joined by
 * commas and records joined by semicolons, and how MergeData folds decoded remote records into a
 * local dictionary.
 */
using System.Collections.Generic;
using MissionLib;
using MissionLib.Levels;
using Xunit;

namespace Mission.Tests
{
    public class DataEncoderTests
    {
        [Fact]
        public void DecodeReadsRecordsAndRejectsMalformedOnes()
        {
            List<LevelUserData> list = DataEncoder.DecodeData("L01,120,2;L02,40,0");
            Assert.Equal(2, list.Count);
            Assert.Equal("L02", list[1].LevelUuid);
            Assert.Equal(120, list[0].Score);
            Assert.Equal(2, list[0].Stars);
            Assert.Equal("L01,120,2;L02,40,0", DataEncoder.EncodeData(list));

            // Empty text and a non-numeric score both decode to null, not to an empty list.
            Assert.Null(DataEncoder.DecodeData(""));
            Assert.Null(DataEncoder.DecodeData("L01,12x,2"));
        }

        [Fact]
        public void MergeTakesHigherRemoteScoresWithTheirStarsAndSkipsEmptyOnes()
        {
            var local = new Dictionary<string, LevelUserData>
            {
                { "L01", new LevelUserData { LevelUuid = "L01", Score = 100, Stars = 1 } },
                { "L02", new LevelUserData { LevelUuid = "L02", Score = 300, Stars = 2 } },
            };
            // Remote L01 at 150 beats local 100 and brings its 3 stars; remote L02 at 200 loses to
            // local 300; L03 with score 0 is dropped; L04 is new and is added.
            DataEncoder.MergeData(ref local, DataEncoder.DecodeData("L01,150,3;L02,200,1;L03,0,1;L04,50,2"));

            Assert.Equal(150, local["L01"].Score);
            Assert.Equal(3, local["L01"].Stars);
            Assert.Equal(300, local["L02"].Score);
            Assert.Equal(2, local["L02"].Stars);
            Assert.False(local.ContainsKey("L03"));
            Assert.Equal(50, local["L04"].Score);
        }
    }
}
