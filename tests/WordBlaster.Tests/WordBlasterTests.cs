/*
 * Checks progress saving and reloading, the fallback to fresh progress on a missing or broken
 * save, and the built exe's two self-test switches run under Mono. Form instances are also driven
 * to check questions, drones and the shield.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Ixderen.WordBlaster.Tests
{
    public class WordBlasterTests
    {
        /// <summary>
        /// Build output folder holding the exe and the data folder that the form and self-tests
        /// read.
        /// </summary>
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        // Runs the built exe with Mono, checks its exit code and returns its result file.
        private static string RunExe(string folder, string argument, string resultFile, int exitCode)
        {
            var start = new ProcessStartInfo("mono", "WordBlaster.exe " + argument) { WorkingDirectory = folder, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(exitCode, process.ExitCode);
            }
            // The result file is read only after the exit code check passes.
            return File.ReadAllText(Path.Combine(folder, resultFile));
        }

        [Fact]
        public void SavedProgressLoadsBack()
        {
            // A new random temp folder keeps this save apart from any other.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var progress = new PlayerProgress { total_score = 120, speech_enabled = false };
            progress.words["apple"] = new WordProgress { wrong = 2 };
            ProgressStore.Save(folder, progress);
            PlayerProgress loaded = ProgressStore.Load(folder);
            Assert.Equal(120, loaded.total_score);
            Assert.False(loaded.speech_enabled);
            // Saved under apple but read as Apple, so the loaded word lookup must ignore case.
            Assert.Equal(2, loaded.words["Apple"].wrong);
        }

        [Fact]
        public void MissingOrUnreadableSaveGivesFreshProgress()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A folder that does not exist gives default progress, where speech is on.
            Assert.True(ProgressStore.Load(folder).speech_enabled);
            Directory.CreateDirectory(Path.Combine(folder, "save"));
            // Truncated JSON in save/progress.json must also give default progress rather than
            // throw.
            File.WriteAllText(Path.Combine(folder, "save", "progress.json"), "[1, 2");
            Assert.True(ProgressStore.Load(folder).speech_enabled);
        }

        [Theory]
        [InlineData("--self-test", "self-test-result.json", "\"passed\":true,\"word_count\":1000")]
        [InlineData("--interaction-self-test", "interaction-test-result.json", "\"passed\":true")]
        public void SelfTestSwitchPasses(string argument, string resultFile, string expected)
        {
            // Both exit code 0 and the expected text must appear.
            Assert.Contains(expected, RunExe(BaseDirectory, argument, resultFile, 0));
        }

        [Fact]
        public void SelfTestFailsWithoutAFullyVerifiedBank()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), bank = Path.Combine("data", "gaokao_core_1000.json");
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            // Only the exe is copied, so the bank is missing at first and the self-test must exit
            // 1 naming FileNotFoundException.
            File.Copy(Path.Combine(BaseDirectory, "WordBlaster.exe"), Path.Combine(folder, "WordBlaster.exe"));
            Assert.Contains("FileNotFoundException", RunExe(folder, "--self-test", "self-test-result.json", 1));
            // Only the first dual_verified becomes unverified, and that one entry must be enough
            // for passed to be false.
            string json = new Regex("dual_verified").Replace(File.ReadAllText(Path.Combine(BaseDirectory, bank)), "unverified", 1);
            File.WriteAllText(Path.Combine(folder, bank), json);
            Assert.Contains("\"passed\":false", RunExe(folder, "--self-test", "self-test-result.json", 1));
        }

        [Fact]
        public void PreviewPutsUpABankWordWithOneRightDrone()
        {
            // The form loads its bank and save from the build folder, as in play.
            using (var form = new BlasterForm())
            {
                form.StartGameplayPreview();
                Assert.Contains(WordBankLoader.Load(BaseDirectory).words, entry => entry.word == form.current.word);
                Assert.Equal(4, form.drones.Count);
                // Exactly one drone is right, and it shows the current word's meaning.
                Assert.Equal(form.current.meaning, Assert.Single(form.drones, drone => drone.IsCorrect).Text);
            }
        }

        [Fact]
        public void WrongHitsUntilTheShieldIsGoneEndTheRound()
        {
            using (var form = new BlasterForm())
            {
                form.StartGameplayPreview();
                // A question has three wrong drones; a right hit brings three more.
                for (int hits = 0; hits < 10 && form.playing; hits++)
                {
                    // Picks an enabled wrong drone, or the right one once all three wrong are
                    // disabled; the fifth hit is the fourth wrong one, and the cap of 10 bounds a
                    // failing run.
                    form.Hit(form.drones.Find(drone => !drone.IsCorrect && !drone.Disabled) ?? form.drones.Find(drone => drone.IsCorrect));
                }
                // Four penalties of 25 bring the shield from 100 to exactly 0.
                Assert.Equal(0, form.shield);
                Assert.False(form.playing);
            }
        }
    }
}
