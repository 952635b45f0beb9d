/*
 * Example desktop program: it opens a window with a read-only text box, points VisualLogger at it,
 * then on a background thread runs four steps against one URL (a GET, a file download, a form POST
 * and a settings-file round trip). Each step's result or exception is logged to the box. One
 * cookie container is shared by reference across the network calls, so cookies from one call can
 * travel with the later ones.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CoreLibrary;

namespace CoreLibrary.Example
{
    /// <summary>
    /// Settings file of the example, read and written through XmlConfig.
    /// </summary>
    class ExampleConfig : XmlConfig
    {
        const string Root = "/configuration/settings";
        public static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.config");

        public static string Read(string name)
        {
            return ReadSettingNode(FilePath, Root, name);
        }

        public static void Write(string name, string value)
        {
            // A first Write has no file yet, so one holding the empty settings element under Root
            // is created for WriteSettingNode to add to.
            if (!File.Exists(FilePath))
                File.WriteAllText(FilePath, "<configuration><settings /></configuration>");
            WriteSettingNode(FilePath, Root, name, value);
        }
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8000/";
            var form = new Form { Text = "CoreLibrary example: " + url, Width = 800, Height = 500 };
            var box = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
            form.Controls.Add(box);
            VisualLogger.InvokeForm = form;
            VisualLogger.RichBox = box;
            // Run starts only once the form is shown, so the form already has a handle;
            // VisualLogger writes nothing to the box before that.
            form.Shown += (s, e) => new Thread(() => Run(url)) { IsBackground = true }.Start();
            Application.Run(form);
        }

        /// <summary>
        /// A step that throws is logged under its name and does not stop the steps after it.
        /// </summary>
        static void Step(string name, Func<string> action)
        {
            try
            {
                VisualLogger.LogInfo(name + ": " + action());
            }
            catch (Exception ex)
            {
                VisualLogger.LogException(ex, name);
            }
        }

        static void Run(string url)
        {
            CookieContainer cookies = null;
            Step("HttpGet", () => NetworkTools.HttpGet(url, ref cookies).Length + " characters");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download.bin");
            Step("DownloadFile", () =>
            {
                NetworkTools.DownloadFile(url, file, cookies);
                return new FileInfo(file).Length + " bytes saved to " + file;
            });
            Step("HttpPost", () => NetworkTools.HttpPost(url, "name=example&value=1", ref cookies));
            Step("XmlConfig", () =>
            {
                ExampleConfig.Write("LastUrl", url);
                return "LastUrl = " + ExampleConfig.Read("LastUrl");
            });
            VisualLogger.LogMsg("Done.", LogLevel.Normal);
        }
    }
}
