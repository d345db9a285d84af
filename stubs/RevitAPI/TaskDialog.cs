// Stand-in for the host's (Revit's) API: the task dialog. Nobody sits at this host: a dialog
// prints its title and texts to the console and returns the dialog's default answer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons { Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003 }

    public enum TaskDialogIcon { TaskDialogIconWarning, TaskDialogIconError }

    public partial class TaskDialog
    {
        private readonly SortedDictionary<TaskDialogCommandLinkId, string> commandLinks = new SortedDictionary<TaskDialogCommandLinkId, string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        /// <summary>
        /// Show prints Title as it stands whatever this is set to; in Revit this flag decides
        /// whether the title gets a prefix.
        /// </summary>
        public bool TitleAutoPrefix { get; set; } = true;
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public string FooterText { get; set; }
        /// <summary>
        /// Never printed or used in this stub; in Revit it sets the icon shown in the dialog.
        /// </summary>
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
            => commandLinks[id] = supportingContent == null ? mainContent : mainContent + " (" + supportingContent + ")";

        /// <summary>Prints the dialog and returns its default answer: the DefaultButton when set, else
        /// the first command link, else the first common button (Close when there is none).</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + Title);
            foreach (string text in new[] { MainInstruction, MainContent, ExpandedContent, FooterText }.Where(t => !string.IsNullOrEmpty(t)))
                Console.WriteLine("    " + text);
            foreach (var link in commandLinks)
                Console.WriteLine("    [" + link.Key + "] " + link.Value);
            TaskDialogResult answer = DefaultButton != TaskDialogResult.None ? DefaultButton
                : commandLinks.Count > 0 ? (TaskDialogResult)commandLinks.Keys.First()
                : FirstButton(CommonButtons);
            Console.WriteLine("    -> " + answer);
            return answer;
        }

        private static TaskDialogResult FirstButton(TaskDialogCommonButtons buttons)
        {
            if (buttons.HasFlag(TaskDialogCommonButtons.Ok)) return TaskDialogResult.Ok;
            if (buttons.HasFlag(TaskDialogCommonButtons.Yes)) return TaskDialogResult.Yes;
            if (buttons.HasFlag(TaskDialogCommonButtons.No)) return TaskDialogResult.No;
            if (buttons.HasFlag(TaskDialogCommonButtons.Retry)) return TaskDialogResult.Retry;
            if (buttons.HasFlag(TaskDialogCommonButtons.Cancel)) return TaskDialogResult.Cancel;
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
            => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }
}
