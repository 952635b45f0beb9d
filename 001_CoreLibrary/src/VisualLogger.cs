/*
 * Shows log messages in a RichTextBox, coloured by level, and also passes them to the file logger.
 * The host sets InvokeForm and RichBox, and each on-screen write runs on the form's UI thread
 * through Invoke. File logging still happens when no form is ready.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CoreLibrary
{
    public static class VisualLogger
    {
        private static Form g_InvokeForm;
        public static Form InvokeForm
        {
            get { return g_InvokeForm; }
            set { g_InvokeForm = value; }
        }
        private static RichTextBox g_RichBox;
        public static RichTextBox RichBox
        {
            get { return g_RichBox; }
            set { g_RichBox = value; }
        }
        public static void LogInfo(string msg, bool fileLog = true)
        {
            LogMsg(msg, LogLevel.Info, fileLog);
        }
        public static void LogError(string msg, bool fileLog = true)
        {
            LogMsg(msg, LogLevel.Error, fileLog);
        }
        /// <summary>
        /// Logger.TransformException turns the exception and source into text, which is logged at
        /// Error level.
        /// </summary>
        public static void LogException(Exception ex, string source = "", bool fileLog = true)
        {
            string error = Logger.TransformException(ex, source);
            LogMsg(error, LogLevel.Error, fileLog);
        }
        public static void LogMsg(string msg, LogLevel level, bool fileLog = true)
        {
            Color color = Color.Black;
            // Info is blue, Warning dark goldenrod and Error red; Normal has no case and stays
            // black.
            switch (level)
            {
                case LogLevel.Info:
                    color = Color.Blue;
                    break;
                case LogLevel.Warning:
                    color = Color.DarkGoldenrod;
                    break;
                case LogLevel.Error:
                    color = Color.Red;
                    break;
            }

            // Writes appear only once the form has a handle and is not disposed; Invoke blocks
            // until the UI thread runs the update.
            if (InvokeForm != null && InvokeForm.IsHandleCreated && !InvokeForm.IsDisposed)
            {
                InvokeForm.Invoke(new MethodInvoker(() =>
                {
                    // At 5000 lines or more the box is cleared before the new line is added, which
                    // caps its size.
                    if (RichBox.Lines.Length >= 5000)
                    {
                        RichBox.Clear();
                    }

                    AppendText(RichBox, msg + Environment.NewLine, color);
                    RichBox.SelectionStart = RichBox.Text.Length;
                    RichBox.ScrollToCaret();
                    InvokeForm.Refresh();
                }));
            }

            if (fileLog)
                Logger.LogMsg(msg);
        }

        /// <summary>
        /// Puts an empty selection at the end so the colour applies only to the appended text, then
        /// restores ForeColor for later text.
        /// </summary>
        public static void AppendText(RichTextBox box, string text, Color color)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }
    }
}
