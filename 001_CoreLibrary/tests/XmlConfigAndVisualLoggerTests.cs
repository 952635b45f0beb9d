/*
 * XmlConfigTests derive from XmlConfig to call ReadSettingNode and WriteSettingNode on a temporary
 * file. They show that a missing setting reads as null, a new name is appended as a setting with
 * serializeAs String, and an existing name is updated in place. VisualLoggerTests point
 * VisualLogger at a RichTextBox and check the colour of each level, the wiping of a full box, and
 * which messages reach log.txt. They also check that nothing is drawn before the form has a
 * handle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CoreLibrary.Tests
{
    public class XmlConfigTests : XmlConfig
    {
        [Fact]
        public void AbsentSettingIsNullThenAppendedThenUpdated()
        {
            string path = Path.GetTempFileName();
            // A setting is a setting element named by its name attribute, with the text in a value
            // child.
            File.WriteAllText(path, "<configuration><app><setting name=\"A\" serializeAs=\"String\"><value>1</value></setting></app></configuration>");
            Assert.Equal("1", ReadSettingNode(path, "/configuration/app", "A"));
            Assert.Null(ReadSettingNode(path, "/configuration/app", "B"));

            WriteSettingNode(path, "/configuration/app", "B", "two");
            Assert.Equal("two", ReadSettingNode(path, "/configuration/app", "B"));
            Assert.Equal("String", System.Xml.Linq.XDocument.Load(path).Root.Element("app").Elements("setting").Last().Attribute("serializeAs").Value);

            WriteSettingNode(path, "/configuration/app", "A", "3");
            Assert.Equal("3", ReadSettingNode(path, "/configuration/app", "A"));
            // One match only: the second write to A replaced its value and added no element.
            Assert.Single(new System.Text.RegularExpressions.Regex("name=\"A\"").Matches(File.ReadAllText(path)));
        }
    }

    public class VisualLoggerTests
    {
        private static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"); }
        }

        [Fact]
        public void EachLevelGetsItsColourAndTheBoxIsWipedAt5000Lines()
        {
            using (var form = new Form())
            {
                var box = new RichTextBox();
                form.Controls.Add(box);
                // Reading Handle creates it; without a handle VisualLogger leaves the box alone.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                VisualLogger.InvokeForm = form;
                VisualLogger.RichBox = box;

                // 4999 newlines plus "old" make 5000 lines, so the next message clears the box and
                // leaves only itself.
                box.Text = new string('\n', 4999) + "old";
                VisualLogger.LogInfo("info line");
                Assert.Equal("info line\n", box.Text.Replace("\r", ""));

                // With false, the message stays out of log.txt, as the check on the warning shows.
                VisualLogger.LogMsg("warn line", LogLevel.Warning, false);
                VisualLogger.LogError("error line", false);
                VisualLogger.LogMsg("normal line", LogLevel.Normal, false);
                Assert.Equal(Color.Blue, ColourOf(box, "info line"));
                Assert.Equal(Color.DarkGoldenrod, ColourOf(box, "warn line"));
                Assert.Equal(Color.Red, ColourOf(box, "error line"));
                Assert.Equal(Color.Black, ColourOf(box, "normal line"));
                Assert.Contains("info line", File.ReadAllText(LogFile));
                Assert.DoesNotContain("warn line", File.ReadAllText(LogFile));
            }
        }

        [Fact]
        public void WithoutAFormHandleOnlyTheFileIsWritten()
        {
            var box = new RichTextBox();
            // A new form whose handle was never created, so only the file is written.
            VisualLogger.InvokeForm = new Form();
            VisualLogger.RichBox = box;
            VisualLogger.LogException(new InvalidOperationException("no handle yet"), "source-x");
            Assert.Equal("", box.Text);
            Assert.Contains("source-x System.InvalidOperationException: no handle yet", File.ReadAllText(LogFile));
        }

        private static Color ColourOf(RichTextBox box, string text)
        {
            // Selects the first occurrence of the text and reads the colour there.
            box.Select(box.Text.IndexOf(text), text.Length);
            return box.SelectionColor;
        }
    }
}
