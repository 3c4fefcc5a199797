// Stand-in for the phone's native dialogs (alerts, action sheets, prompts, picker lists) that Xamarin.Forms asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RalteLix.StandIn.Host
{
    /// <summary>One open native dialog: it shows on top of the page until one of its buttons is tapped.</summary>
    public sealed class HostDialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>A prompt's text field (null when the dialog has none).</summary>
        public string Placeholder { get; set; }
        public bool HasEntry { get; set; }
        public string EntryText { get; set; }
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();
        /// <summary>What hardware back does: cancel.</summary>
        public Action Cancel { get; set; }
    }

    /// <summary>Listens to Xamarin.Forms' dialog requests (Page.DisplayAlert, DisplayActionSheet, DisplayPromptAsync).</summary>
    public sealed class HostDialogs : IDisposable
    {
        private const string AlertSignal = "Xamarin.SendAlert";
        private const string ActionSheetSignal = "Xamarin.ShowActionSheet";
        private const string PromptSignal = "Xamarin.SendPrompt";

        private readonly List<HostDialog> open = new List<HostDialog>();

        public HostDialogs()
        {
            // The sending page is ignored here, so a request from any page opens a dialog. The
            // Android platform handles only pages that belong to its own activity.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, AlertSignal, (_, a) => OnAlert(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, ActionSheetSignal, (_, a) => OnActionSheet(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, PromptSignal, (_, a) => OnPrompt(a));
        }

        /// <summary>The dialog on top, or null.</summary>
        public HostDialog Top => open.Count == 0 ? null : open[open.Count - 1];

        /// <summary>
        /// Nothing is drawn here: the dialog is only added to the list. Its awaiting task stays
        /// unanswered until a button action or Cancel is invoked, whereas on the phone the user
        /// sees the dialog and taps it.
        /// </summary>
        public void Show(HostDialog dialog) => open.Add(dialog);

        public void Close(HostDialog dialog) => open.Remove(dialog);

        private void OnAlert(AlertArguments a)
        {
            var d = new HostDialog { Kind = "Alert", Title = a.Title, Message = a.Message };
            if (a.Cancel != null) d.Buttons.Add(Button(d, a.Cancel, () => a.SetResult(false)));
            if (a.Accept != null) d.Buttons.Add(Button(d, a.Accept, () => a.SetResult(true)));
            d.Cancel = () => { Close(d); a.SetResult(false); };
            Show(d);
        }

        private void OnActionSheet(ActionSheetArguments a)
        {
            var d = new HostDialog { Kind = "Action sheet", Title = a.Title };
            if (a.Destruction != null) d.Buttons.Add(Button(d, a.Destruction, () => a.SetResult(a.Destruction)));
            foreach (var b in a.Buttons ?? Enumerable.Empty<string>())
            {
                var text = b;
                d.Buttons.Add(Button(d, text, () => a.SetResult(text)));
            }
            if (a.Cancel != null) d.Buttons.Add(Button(d, a.Cancel, () => a.SetResult(a.Cancel)));
            d.Cancel = () => { Close(d); a.SetResult(a.Cancel); };
            Show(d);
        }

        private void OnPrompt(PromptArguments a)
        {
            var d = new HostDialog
            {
                Kind = "Prompt", Title = a.Title, Message = a.Message,
                HasEntry = true, Placeholder = a.Placeholder, EntryText = a.InitialValue ?? ""
            };
            if (a.Cancel != null) d.Buttons.Add(Button(d, a.Cancel, () => a.SetResult(null)));
            if (a.Accept != null) d.Buttons.Add(Button(d, a.Accept, () => a.SetResult(d.EntryText)));
            d.Cancel = () => { Close(d); a.SetResult(null); };
            Show(d);
        }

        private KeyValuePair<string, Action> Button(HostDialog d, string text, Action result) =>
            new KeyValuePair<string, Action>(text, () => { Close(d); result(); });

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, AlertSignal);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, ActionSheetSignal);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, PromptSignal);
        }
    }
}
