// Stand-in for the host till program's dialogs (the host is not rebuilt): each prompt is written to
// the output and answered from a queue of answers that the script or the test gives beforehand.
using System.Collections.Generic;
using System.IO;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    public sealed class ScriptedViewManager : IViewManager
    {
        private readonly TextWriter _output;

        public ScriptedViewManager(TextWriter output) => _output = output;

        /// <summary>Answers in the order the prompts come: typed text, or yes/no/ok/cancel.</summary>
        public Queue<string> Answers { get; } = new Queue<string>();

        public List<string> Shown { get; } = new List<string>();

        private string Ask(string prompt)
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() : "";
            Show($"{prompt} -> \"{answer}\"");
            return answer;
        }

        private void Show(string text)
        {
            Shown.Add(text);
            _output.WriteLine("Screen: " + text);
        }

        public string ShowKeyboard(string title, string editedValue = "", bool isNumPadKeyboard = false, int maxLenght = 255,
            bool isPasswordKeyboard = false, bool showSwitchKeyboardButton = false) => Ask($"[keyboard] {title}");

        public bool ShowYesNoPopup(string title, string message) => Ask($"[yes/no] {title}: {message}") == "yes";

        public bool ShowOkCancelPopup(string title, string message) => Ask($"[ok/cancel] {title}: {message}") == "ok";

        public void ShowOkPopup(string title, string message) => Show($"[ok] {title}: {message}");

        public void ChangeProgressBarMessage(string message) => Show($"[progress] {message}");
    }
}
