using System;
using System.IO;
using Xunit;

namespace Ixderen.WordBlaster.Tests
{
    public class WordBlasterTests
    {
        [Fact]
        public void SavedProgressLoadsBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var progress = new PlayerProgress { total_score = 120, speech_enabled = false };
            progress.words["apple"] = new WordProgress { wrong = 2 };
            ProgressStore.Save(folder, progress);
            PlayerProgress loaded = ProgressStore.Load(folder);
            Assert.Equal(120, loaded.total_score);
            Assert.False(loaded.speech_enabled);
            Assert.Equal(2, loaded.words["apple"].wrong);
        }

        [Fact]
        public void MissingOrUnreadableSaveGivesFreshProgress()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.True(ProgressStore.Load(folder).speech_enabled);
            Directory.CreateDirectory(Path.Combine(folder, "save"));
            File.WriteAllText(Path.Combine(folder, "save", "progress.json"), "[1, 2");
            Assert.True(ProgressStore.Load(folder).speech_enabled);
        }
    }
}
