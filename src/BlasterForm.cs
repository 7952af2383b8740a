/*
 * Runs a vocabulary shooter in a Windows Forms window: a word from the loaded bank is shown above
 * four drones carrying meanings, and shooting the drone with that word's meaning scores, while a
 * wrong drone costs shield. A 16 ms timer drives Step, which moves drones, lasers and sparks,
 * turns laser contacts into Hit calls and repaints. OnPaint draws the play field during a round
 * and the lifetime totals between rounds. Mouse and keys move the ship, fire through Fire, start
 * rounds and toggle speech. Hit and NextQuestion update both the round's score, combo and shield
 * and the PlayerProgress that OnFormClosed saves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Speech.Synthesis;
using System.Windows.Forms;

namespace Ixderen.WordBlaster
{
    internal sealed class BlasterForm : Form
    {
        /// <summary>
        /// Four wrong hits take a full shield of 100 down to 0 and end the round.
        /// </summary>
        internal const int ShieldPenalty = 25;
        /// <summary>
        /// Height of the ship's tip: lasers start here, and the ship's triangle reaches 40 pixels
        /// below it.
        /// </summary>
        private const float ShipY = 580;

        /// <summary>
        /// Centres text both ways in its rectangle; used for drone labels and DrawLine bands.
        /// </summary>
        private static readonly StringFormat Centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        /// <summary>
        /// Folder that the word bank and save are read from and the save is written back to.
        /// </summary>
        private readonly string basePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly WordBankPayload bank;
        private readonly Random random = new Random();
        /// <summary>
        /// Ticks about sixty times a second, and each tick is one Step, so the speeds and lifetimes
        /// below are counted per tick.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 16 };
        private readonly SpeechSynthesizer speech = new SpeechSynthesizer();
        private readonly Font largeFont = new Font("Microsoft YaHei", 36, FontStyle.Bold);
        private readonly Font textFont = new Font("Microsoft YaHei", 14);
        private readonly List<Laser> lasers = new List<Laser>();
        private readonly List<Spark> sparks = new List<Spark>();
        /// <summary>
        /// These internal fields are read by the tests and the self-test, which also call Hit
        /// directly.
        /// </summary>
        internal readonly List<EnemyDrone> drones = new List<EnemyDrone>();
        internal PlayerProgress progress;
        /// <summary>
        /// Null until the first round starts; OnPaint checks this to hide the round score on the
        /// opening screen.
        /// </summary>
        internal WordEntry current;
        internal bool playing;
        internal int score, combo, shield;
        /// <summary>
        /// Set by the mouse or the arrow keys; starts in the middle of the 960-pixel client area.
        /// </summary>
        private float shipX = 480;

        public BlasterForm()
        {
            bank = WordBankLoader.Load(basePath);
            progress = ProgressStore.Load(basePath);
            Text = "单词爆破 - 高考核心1000词";
            ClientSize = new Size(960, 640);
            BackColor = Color.MidnightBlue;
            // Double buffering keeps the full repaint on every tick from flickering.
            DoubleBuffered = true;
            timer.Tick += (sender, eventArgs) => Step();
            timer.Start();
        }

        /// <summary>
        /// Starts a round without any input, putting a question and drones in place for the tests.
        /// </summary>
        internal void StartGameplayPreview()
        {
            StartRound();
        }

        // Fresh progress with speech off keeps the player's save and the speakers out of the test.
        internal InteractionTestResult RunInteractionSelfTest()
        {
            progress = new PlayerProgress { speech_enabled = false };
            StartRound();
            var result = new InteractionTestResult { tested_word = current.word, enemy_count = drones.Count };
            List<EnemyDrone> right = drones.FindAll(drone => drone.IsCorrect);
            result.correct_enemy_matches_meaning = right.Count == 1 && right[0].Text == current.meaning;
            WordProgress record = progress.words[current.word];
            EnemyDrone wrong = drones.Find(drone => !drone.IsCorrect);
            int before = shield;
            // The wrong hit comes first because a right hit moves on to a new question; record
            // still points at the first word's entry, so both checks read the same record.
            Hit(wrong);
            result.wrong_hit_recorded = record.wrong == 1 && wrong.Disabled;
            result.shield_penalty_applied = shield == before - ShieldPenalty;
            before = score;
            Hit(right[0]);
            result.correct_hit_recorded = record.correct == 1 && progress.total_correct == 1;
            // The wrong hit reset combo to 0, so the right hit makes it 1 and adds 10 to score.
            result.score_and_combo_advanced = score > before && combo == 1;
            result.passed = result.enemy_count == 4 && result.correct_enemy_matches_meaning && result.wrong_hit_recorded
                && result.shield_penalty_applied && result.correct_hit_recorded && result.score_and_combo_advanced;
            result.message = result.passed ? "Question and hits work as in play." : "Interaction self-test failed.";
            return result;
        }

        /// <summary>
        /// Resets only the round's counters; progress totals carry across rounds.
        /// </summary>
        private void StartRound()
        {
            playing = true;
            score = 0;
            combo = 0;
            shield = 100;
            NextQuestion();
        }

        private void NextQuestion()
        {
            // Each question counts toward total_questions and the word's seen count, and creates
            // the word's record on first use, which Hit relies on.
            current = bank.words[random.Next(bank.words.Count)];
            progress.total_questions++;
            if (!progress.words.ContainsKey(current.word)) progress.words[current.word] = new WordProgress();
            progress.words[current.word].seen++;
            // Other words can share a meaning, so only texts not yet on a drone are taken.
            var texts = new List<string> { current.meaning };
            // Needs at least four distinct meanings in the bank, or this loop never ends.
            while (texts.Count < 4)
            {
                string meaning = bank.words[random.Next(bank.words.Count)].meaning;
                if (!texts.Contains(meaning)) texts.Add(meaning);
            }
            // Moves the right meaning from slot 0 to a random slot: with correctIndex 2, [m, a, b,
            // c] becomes [b, a, m, c].
            int correctIndex = random.Next(4);
            texts[0] = texts[correctIndex];
            texts[correctIndex] = current.meaning;
            drones.Clear();
            for (int i = 0; i < 4; i++)
            {
                // Numbers 1 to 4 match the number keys; centres sit 240 pixels apart at x 120,
                // 360, 600 and 840, and Phase 0 to 6 with Speed 0.03 to 0.07 vary the bobbing.
                drones.Add(new EnemyDrone { Number = i + 1, Text = texts[i], IsCorrect = i == correctIndex, Size = new SizeF(200, 60),
                    Position = new PointF(240 * i + 120, 240), Phase = random.Next(7), Speed = 0.03f + random.Next(5) / 100f });
            }
            if (progress.speech_enabled)
            {
                // Cancelling first stops the previous word, so only the new one is heard.
                speech.SpeakAsyncCancelAll();
                speech.SpeakAsync(current.word);
            }
        }

        internal void Hit(EnemyDrone drone)
        {
            // NextQuestion has already created this record for current.
            WordProgress record = progress.words[current.word];
            Burst(drone.Position, drone.IsCorrect ? Color.Gold : Color.OrangeRed);
            if (drone.IsCorrect)
            {
                combo++;
                // Each right hit in a row is worth ten more than the one before.
                score += 10 * combo;
                // The same points go to the lifetime total_score; a third right hit in a row adds
                // 30 to both.
                progress.total_score += 10 * combo;
                progress.total_correct++;
                progress.best_combo = Math.Max(progress.best_combo, combo);
                record.correct++;
                record.best_combo = Math.Max(record.best_combo, combo);
                // A right hit replaces the question and all four drones at once.
                NextQuestion();
                return;
            }
            // A disabled drone stays on screen in grey, but lasers no longer hit it.
            drone.Disabled = true;
            // Shield stops at 0, and the round ends only when it gets there.
            shield = Math.Max(0, shield - ShieldPenalty);
            combo = 0;
            record.wrong++;
            if (shield > 0) return;
            playing = false;
            // With no drones left, the end screen has nothing to hit.
            drones.Clear();
        }

        private void Burst(PointF position, Color color)
        {
            // Each spark's speed components range from -5 to 5 pixels per tick.
            for (int i = 0; i < 24; i++)
            {
                var velocity = new PointF(random.Next(-50, 51) / 10f, random.Next(-50, 51) / 10f);
                sparks.Add(new Spark { Position = position, Velocity = velocity, Life = 1, Size = 4, Color = color });
            }
        }

        private void Fire(PointF target)
        {
            // Key presses reach here outside a round too, so firing is refused then.
            if (!playing) return;
            var start = new PointF(shipX, ShipY);
            float dx = target.X - start.X, dy = target.Y - start.Y;
            // Unit direction times 16 pixels per tick; the floor of 1 avoids dividing by zero when
            // the target is the ship's own point.
            float length = Math.Max(1, (float)Math.Sqrt(dx * dx + dy * dy));
            // Sixty ticks of life give up to 960 pixels of travel.
            lasers.Add(new Laser { Position = start, Velocity = new PointF(dx / length * 16, dy / length * 16), Life = 60 });
        }

        /// <summary>
        /// A drone's Position is its centre, so the box is offset by half its size.
        /// </summary>
        private static RectangleF DroneBounds(EnemyDrone drone)
        {
            return new RectangleF(drone.Position.X - drone.Size.Width / 2, drone.Position.Y - drone.Size.Height / 2,
                drone.Size.Width, drone.Size.Height);
        }

        private void Step()
        {
            foreach (EnemyDrone drone in drones)
            {
                // Each tick moves a drone by the sine of its phase, so it swings down and up by
                // about 2/Speed pixels, roughly 67 at Speed 0.03.
                drone.Phase += drone.Speed;
                drone.Position.Y += (float)Math.Sin(drone.Phase);
            }
            foreach (Laser laser in lasers)
            {
                laser.Position.X += laser.Velocity.X;
                laser.Position.Y += laser.Velocity.Y;
                laser.Life--;
                // A laser hits the first enabled drone whose box holds its centre.
                EnemyDrone target = drones.Find(drone => !drone.Disabled && DroneBounds(drone).Contains(laser.Position));
                if (target == null) continue;
                // Zero life removes the laser in the RemoveAll below.
                laser.Life = 0;
                // Hit can replace or clear drones during this loop; only lasers is being
                // enumerated, and later lasers test against the new drones.
                Hit(target);
            }
            lasers.RemoveAll(laser => laser.Life <= 0);
            foreach (Spark spark in sparks)
            {
                spark.Position.X += spark.Velocity.X;
                spark.Position.Y += spark.Velocity.Y;
                // Sparks fade out over about 34 ticks, and Life also sets their alpha in OnPaint.
                spark.Life -= 0.03f;
            }
            sparks.RemoveAll(spark => spark.Life <= 0);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The ship follows the mouse even between rounds.
            shipX = e.X;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click fires at the cursor during a round and starts a new round otherwise.
            if (playing) Fire(e.Location);
            else StartRound();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !playing) StartRound();
            else if (e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D4)
            {
                // KeyCode minus D0 gives 1 to 4, matching a drone's Number; Fire itself refuses
                // outside a round.
                EnemyDrone drone = drones.Find(candidate => candidate.Number == e.KeyCode - Keys.D0);
                if (drone != null) Fire(drone.Position);
            }
            else if (e.KeyCode == Keys.Space) Fire(new PointF(shipX, 0));
            else if (e.KeyCode == Keys.Left) shipX = Math.Max(0, shipX - 24);
            else if (e.KeyCode == Keys.Right) shipX = Math.Min(960, shipX + 24);
            else if (e.KeyCode == Keys.S) progress.speech_enabled = !progress.speech_enabled;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            foreach (Spark spark in sparks)
            {
                // Life runs from 1 down toward 0, so alpha fades from 255.
                using (var brush = new SolidBrush(Color.FromArgb((int)(spark.Life * 255), spark.Color)))
                {
                    g.FillEllipse(brush, spark.Position.X, spark.Position.Y, spark.Size, spark.Size);
                }
            }
            // Between rounds this shows lifetime totals and, once a round has been played, that
            // round's score.
            if (!playing)
            {
                DrawLine(g, "单词爆破", largeFont, Brushes.Cyan, 150);
                DrawLine(g, string.Format("总分 {0}   最高连击 {1}   答题 {2}   答对 {3}", progress.total_score,
                    progress.best_combo, progress.total_questions, progress.total_correct), textFont, Brushes.White, 270);
                if (current != null) DrawLine(g, "本轮得分 " + score, textFont, Brushes.Gold, 320);
                DrawLine(g, "按 Enter 或单击鼠标开始", textFont, Brushes.LightGray, 400);
                return;
            }
            g.DrawString(string.Format("得分 {0}   连击 {1}   护盾 {2}   语音 {3}（S 切换）", score, combo, shield,
                progress.speech_enabled ? "开" : "关"), textFont, Brushes.LightGray, 10, 10);
            DrawLine(g, current.word, largeFont, Brushes.White, 90);
            foreach (EnemyDrone drone in drones)
            {
                RectangleF bounds = DroneBounds(drone);
                g.FillRectangle(drone.Disabled ? Brushes.DimGray : Brushes.SteelBlue, bounds);
                g.DrawString(drone.Number + ". " + drone.Text, textFont, Brushes.White, bounds, Centered);
            }
            foreach (Laser laser in lasers)
            {
                g.FillEllipse(Brushes.Lime, laser.Position.X - 3, laser.Position.Y - 3, 6, 6);
            }
            // Tip at ShipY, base 40 pixels lower and 40 wide.
            g.FillPolygon(Brushes.Cyan, new[] { new PointF(shipX, ShipY), new PointF(shipX - 20, ShipY + 40), new PointF(shipX + 20, ShipY + 40) });
        }

        private void DrawLine(Graphics g, string text, Font font, Brush brush, float centerY)
        {
            // Centres the text in an 80-pixel band across the full width, around centerY.
            g.DrawString(text, font, brush, new RectangleF(0, centerY - 40, ClientSize.Width, 80), Centered);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Progress is written back only when the form closes.
            ProgressStore.Save(basePath, progress);
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopping the timer and speech here ends the ticks and any speaking process along
                // with the form.
                timer.Dispose();
                speech.Dispose();
                largeFont.Dispose();
                textFont.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
