/*
 * Starts a Windows Forms word game, or runs a headless check selected by a command-line switch.
 * Each check writes a JSON result beside the executable and sets the exit code to 0 on pass and 1
 * on failure. The word bank comes from a data folder and must hold exactly 1000 entries. Player
 * progress is read from and saved to a save folder as JSON. Property classes mirror the JSON
 * shapes, and small field-only classes hold game objects.
 */
using System;
using System.Drawing;
using System.IO;
using System.Speech.Synthesis;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Ixderen.WordBlaster
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Switches are matched case-insensitively. When both "--self-test" and
            // "--interaction-self-test" are given, only this check runs, because it returns before
            // the other is tested.
            if (Array.Exists(args, value => value.Equals("--self-test", StringComparison.OrdinalIgnoreCase)))
            {
                RunSelfTest();
                return;
            }

            // EnableVisualStyles must run before any native window is created.
            Application.EnableVisualStyles();
            // Like EnableVisualStyles, this has to run before any window exists, which is why the
            // interaction check builds its form only after these two calls.
            Application.SetCompatibleTextRenderingDefault(false);

            if (Array.Exists(args, value => value.Equals("--interaction-self-test", StringComparison.OrdinalIgnoreCase)))
            {
                RunInteractionSelfTest();
                return;
            }

            bool gameplayPreview = Array.Exists(args,
                value => value.Equals("--gameplay-preview", StringComparison.OrdinalIgnoreCase));
            var form = new BlasterForm();
            if (gameplayPreview)
            {
                // Hooking Shown makes the preview start only once the form is first displayed, not
                // while it is being constructed.
                form.Shown += (sender, eventArgs) => form.StartGameplayPreview();
            }
            // Blocks until the main form closes.
            Application.Run(form);
        }

        private static void RunSelfTest()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string output = Path.Combine(basePath, "self-test-result.json");
            SelfTestResult result = new SelfTestResult();
            try
            {
                WordBankPayload payload = WordBankLoader.Load(basePath);
                // One bad entry fails the whole check. A passing entry needs a non-blank word and
                // meaning, the status "dual_verified" and both round flags true. A list that is
                // not 1000 long never reaches this test, because Load throws first and the catch
                // below records the exception.
                result.passed = payload != null && payload.words != null && payload.words.Count == 1000
                    && payload.words.TrueForAll(word =>
                        !string.IsNullOrWhiteSpace(word.word) && !string.IsNullOrWhiteSpace(word.meaning)
                        && word.verification_status == "dual_verified"
                        && word.round_1_passed && word.round_2_passed);
                // Reports 0 instead of throwing when the payload or its list is null.
                result.word_count = payload == null || payload.words == null ? 0 : payload.words.Count;
                result.message = result.passed ? "Word bank and dual-verification flags loaded successfully." : "Word-bank validation failed.";
            }
            catch (Exception ex)
            {
                result.passed = false;
                result.message = ex.ToString();
            }
            // UTF8Encoding(false) writes the file without a byte-order mark. The file is written
            // on both the pass path and the exception path.
            File.WriteAllText(output, new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
            Environment.ExitCode = result.passed ? 0 : 1;
        }

        private static void RunInteractionSelfTest()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string output = Path.Combine(basePath, "interaction-test-result.json");
            InteractionTestResult result;
            try
            {
                // The form is built and disposed here but never passed to Application.Run, so the
                // check runs without a message loop.
                using (BlasterForm form = new BlasterForm())
                {
                    result = form.RunInteractionSelfTest();
                }
            }
            catch (Exception ex)
            {
                // On an exception only passed and message are set, and every other flag keeps its
                // default of false or 0.
                result = new InteractionTestResult { passed = false, message = ex.ToString() };
            }
            File.WriteAllText(output, new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
            Environment.ExitCode = result.passed ? 0 : 1;
        }
    }

    /// <summary>
    /// JavaScriptSerializer binds JSON keys to these property names, so renaming a property changes
    /// which key it reads and writes.
    /// </summary>
    public sealed class WordBankPayload
    {
        public int schema_version { get; set; }
        public string title { get; set; }
        public string selection_method { get; set; }
        public int count { get; set; }
        public System.Collections.Generic.List<WordEntry> words { get; set; }
    }

    public sealed class WordEntry
    {
        public int rank { get; set; }
        public string word_id { get; set; }
        public int source_sequence { get; set; }
        public string word { get; set; }
        public string meaning { get; set; }
        public string meaning_full { get; set; }
        public string ipa_us { get; set; }
        public string ipa_uk { get; set; }
        public string priority { get; set; }
        public double zipf_frequency { get; set; }
        public string frequency_band { get; set; }
        public string verification_status { get; set; }
        public bool round_1_passed { get; set; }
        public bool round_2_passed { get; set; }
    }

    /// <summary>
    /// Per-word counters, stored as the values of PlayerProgress.words.
    /// </summary>
    public sealed class WordProgress
    {
        public int seen { get; set; }
        public int correct { get; set; }
        public int wrong { get; set; }
        public int best_combo { get; set; }
    }

    public sealed class PlayerProgress
    {
        public PlayerProgress()
        {
            // A fresh player starts with speech on. Because the serializer sets properties after
            // the constructor runs, a saved file that lacks this key also keeps it on.
            speech_enabled = true;
            words = new System.Collections.Generic.Dictionary<string, WordProgress>(StringComparer.OrdinalIgnoreCase);
        }

        public int total_questions { get; set; }
        public int total_correct { get; set; }
        public int best_combo { get; set; }
        public int total_score { get; set; }
        public bool speech_enabled { get; set; }
        public System.Collections.Generic.Dictionary<string, WordProgress> words { get; set; }
    }

    public sealed class SelfTestResult
    {
        public bool passed { get; set; }
        public int word_count { get; set; }
        public string message { get; set; }
    }

    public sealed class InteractionTestResult
    {
        public bool passed { get; set; }
        public string tested_word { get; set; }
        public int enemy_count { get; set; }
        public bool correct_enemy_matches_meaning { get; set; }
        public bool wrong_hit_recorded { get; set; }
        public bool correct_hit_recorded { get; set; }
        public bool shield_penalty_applied { get; set; }
        public bool score_and_combo_advanced { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Plain mutable holders with public fields and no behaviour of their own.
    /// </summary>
    internal sealed class Laser
    {
        public PointF Position;
        public PointF Velocity;
        public float Life;
    }

    internal sealed class EnemyDrone
    {
        public PointF Position;
        public SizeF Size;
        public string Text;
        public bool IsCorrect;
        public bool Disabled;
        public float Phase;
        public float Speed;
        public int Number;
    }

    internal sealed class Spark
    {
        public PointF Position;
        public PointF Velocity;
        public float Life;
        public float Size;
        public Color Color;
    }

    internal static class WordBankLoader
    {
        public static WordBankPayload Load(string basePath)
        {
            // The path is resolved against the given base directory, not the current working
            // directory.
            string path = Path.Combine(basePath, "data", "gaokao_core_1000.json");
            if (!File.Exists(path))
            {
                // A missing file raises an exception instead of returning null, so callers must
                // catch it, as the self-test does.
                throw new FileNotFoundException("找不到高考核心1000词数据。", path);
            }
            string json = File.ReadAllText(path, Encoding.UTF8);
            // Raising MaxJsonLength stops the serializer's default size limit from rejecting a
            // large word file.
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            WordBankPayload payload = serializer.Deserialize<WordBankPayload>(json);
            // The list length must be exactly 1000, so 999 or 1001 entries both throw. The
            // payload's own count property is not checked.
            if (payload == null || payload.words == null || payload.words.Count != 1000)
            {
                throw new InvalidDataException("高考词库数据不完整。");
            }
            return payload;
        }
    }

    internal static class ProgressStore
    {
        public static PlayerProgress Load(string basePath)
        {
            string path = Path.Combine(basePath, "save", "progress.json");
            // A missing save file is treated as a new player with default settings.
            if (!File.Exists(path)) return new PlayerProgress();
            try
            {
                string json = File.ReadAllText(path, Encoding.UTF8);
                JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                PlayerProgress progress = serializer.Deserialize<PlayerProgress>(json);
                if (progress == null) progress = new PlayerProgress();
                // Deserialization builds its own dictionary, which compares keys with case, unlike
                // the constructor's, so the words are copied into a case-insensitive one.
                var saved = progress.words;
                progress.words = new System.Collections.Generic.Dictionary<string, WordProgress>(
                    System.StringComparer.OrdinalIgnoreCase);
                if (saved != null)
                    foreach (var pair in saved) progress.words[pair.Key] = pair.Value;
                return progress;
            }
            catch
            {
                // Any read or parse failure silently yields fresh progress, so the next Save
                // replaces the unreadable file.
                return new PlayerProgress();
            }
        }

        public static void Save(string basePath, PlayerProgress progress)
        {
            string folder = Path.Combine(basePath, "save");
            // CreateDirectory does nothing when the folder already exists, so Save works on first
            // run and later runs alike.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "progress.json");
            JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            string json = serializer.Serialize(progress);
            // The whole file is rewritten each time. Write errors are not caught here and reach
            // the caller.
            File.WriteAllText(path, json, new UTF8Encoding(false));
        }
    }
}
