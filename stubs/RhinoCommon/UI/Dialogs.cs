// Stand-in for RhinoCommon (the CAD host's API): message boxes, text dialogs, the status bar and the main window.
// Nobody answers here: a message is written to the console and its default answer returned. Plain replacement,
// see README.
using System;

namespace Rhino.UI
{
    /// <summary>Buttons of a message box.</summary>
    public enum ShowMessageButton
    {
        /// <summary>OK.</summary>
        OK = 0,
        /// <summary>Yes and No.</summary>
        YesNo = 4,
    }

    /// <summary>Icons of a message box.</summary>
    public enum ShowMessageIcon
    {
        /// <summary>No icon.</summary>
        None = 0,
        /// <summary>Error.</summary>
        Error = 0x10,
        /// <summary>Question.</summary>
        Question = 0x20,
        /// <summary>Warning.</summary>
        Warning = 0x30,
    }

    /// <summary>The button a message box answers with by default.</summary>
    public enum ShowMessageDefaultButton
    {
        /// <summary>The first button.</summary>
        Button1 = 0,
        /// <summary>The second button.</summary>
        Button2 = 0x100,
    }

    /// <summary>Options of a message box.</summary>
    [Flags]
    public enum ShowMessageOptions
    {
        /// <summary>None.</summary>
        None = 0,
        /// <summary>Keep on top.</summary>
        TopMost = 0x40000,
    }

    /// <summary>Modality of a message box.</summary>
    public enum ShowMessageMode
    {
        /// <summary>Modal to the application.</summary>
        ApplicationModal = 0,
    }

    /// <summary>Answers of a message box.</summary>
    public enum ShowMessageResult
    {
        /// <summary>No answer.</summary>
        None = 0,
        /// <summary>OK.</summary>
        OK = 1,
        /// <summary>Yes.</summary>
        Yes = 6,
        /// <summary>No.</summary>
        No = 7,
    }

    /// <summary>Cursor shapes.</summary>
    public enum CursorStyle
    {
        /// <summary>The default arrow.</summary>
        Default = 0,
        /// <summary>A pointing hand.</summary>
        PointingHand = 3,
        /// <summary>A rotating arrow.</summary>
        Rotating = 6,
    }

    /// <summary>Dialogs of the host: written to the console, answered with their default button.</summary>
    public static class Dialogs
    {
        /// <summary>Shows a message with an OK button.</summary>
        public static ShowMessageResult ShowMessage(string message, string title) =>
            ShowMessage(null, message, title, ShowMessageButton.OK, ShowMessageIcon.None, ShowMessageDefaultButton.Button1,
                ShowMessageOptions.None, ShowMessageMode.ApplicationModal);

        /// <summary>Shows a message with buttons and an icon.</summary>
        public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
            ShowMessage(null, message, title, buttons, icon, ShowMessageDefaultButton.Button1, ShowMessageOptions.None,
                ShowMessageMode.ApplicationModal);

        /// <summary>Shows a message; returns the default button's answer (Yes/No: Button1 is Yes).</summary>
        public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons,
            ShowMessageIcon icon, ShowMessageDefaultButton defaultButton, ShowMessageOptions options, ShowMessageMode mode)
        {
            var answer = buttons != ShowMessageButton.YesNo ? ShowMessageResult.OK
                : defaultButton == ShowMessageDefaultButton.Button1 ? ShowMessageResult.Yes : ShowMessageResult.No;
            Console.WriteLine($"[{title}] {message} -> {answer}");
            return answer;
        }

        /// <summary>Shows a text in a dialog.</summary>
        public static void ShowTextDialog(string message, string title) => Console.WriteLine($"[{title}]{Environment.NewLine}{message}");
    }

    /// <summary>Progress meter of the status bar (nothing is shown).</summary>
    public static class StatusBar
    {
        /// <summary>Shows a progress meter.</summary>
        public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete) => 1;

        /// <summary>Moves the progress meter.</summary>
        public static int UpdateProgressMeter(int position, bool absolute) => 1;

        /// <summary>Hides the progress meter.</summary>
        public static void HideProgressMeter()
        {
        }
    }

    /// <summary>The host's Eto application.</summary>
    public static class RhinoEtoApp
    {
        /// <summary>The main window, null unless the host sets one.</summary>
        public static Eto.Forms.Window MainWindow { get; set; }
    }

    /// <summary>Eto helpers of the host.</summary>
    public static class EtoExtensions
    {
        /// <summary>Shows a dialog modal to the document's window and returns its result.</summary>
        public static T ShowSemiModal<T>(this Eto.Forms.Dialog<T> dialog, RhinoDoc document, Eto.Forms.Window parent) => dialog.ShowModal(parent);
    }
}
