// Stands in for Windows' System.Speech, which Mono lacks: espeak-ng speaks the text in a child process.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer : IDisposable
    {
        private Process speaking;

        public void SpeakAsync(string textToSpeak)
        {
            var start = new ProcessStartInfo("espeak-ng", "\"" + textToSpeak.Replace("\"", "") + "\"") { UseShellExecute = false };
            speaking = Process.Start(start);
        }

        // Ends the process that is still speaking, so a new word cuts off the old one.
        public void SpeakAsyncCancelAll()
        {
            if (speaking != null && !speaking.HasExited) speaking.Kill();
        }

        public void Dispose()
        {
            SpeakAsyncCancelAll();
        }
    }
}
