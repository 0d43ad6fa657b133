using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Burn;
using Installer.BLL;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Runs Business in this process under the stand-in Burn engine, as Burn.exe does, and drives
    /// its wizard on the wizard's own thread.
    /// </summary>
    public sealed class WizardHost : IDisposable
    {
        public static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;

        // Mono's System.Web takes over the configuration system once it is used (WebServices
        // encodes with it); each run gets back the one that holds the host section.
        private static readonly FieldInfo ConfigSystemField = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly object ConfigSystem = ConfigurationManager.GetSection("wix.bootstrapper/host") != null ? ConfigSystemField.GetValue(null) : null;
        public readonly StandInEngine Engine;
        public readonly Business Business;
        public readonly TaskCompletionSource<int> ExitCode = new TaskCompletionSource<int>();
        public readonly StringWriter Log = new StringWriter();

        /// <summary>
        /// Starts the application; with a wizard, waits until its window is up.
        /// </summary>
        public WizardHost(string statePath, bool wizard, params string[] args)
        {
            Console.SetOut(TextWriter.Synchronized(Log));
            ConfigSystemField.SetValue(null, ConfigSystem);
            ProductsHelper.ProductNamesFromArguments = new List<string>();
            Engine = new StandInEngine(Path.Combine(Directory, "bundle.xml"), statePath) { Exit = code => ExitCode.TrySetResult(code) };
            Business = (Business)Engine.Start(StandInEngine.CreateCommand(args), Directory);
            if (wizard)
            {
                Until(() => Business.mainForm != null && Business.mainForm.IsHandleCreated && Business.mainForm.Visible);
                Idle();
            }
        }

        /// <summary>
        /// Closes a wizard that a failed test left open, so the next one can start.
        /// </summary>
        public void Dispose()
        {
            if (!ExitCode.Task.IsCompleted && Business.mainForm != null && Business.mainForm.IsHandleCreated)
            {
                Ui(() => Business.mainForm.Close());
            }

            ExitCode.Task.Wait(TimeSpan.FromSeconds(30));
        }

        public static Dictionary<string, string> ReadState(string path) =>
            XDocument.Load(path).Root.Elements("Package").ToDictionary(p => (string)p.Attribute("Id"), p => (string)p.Attribute("State"));

        /// <summary>
        /// Waits for an open window with this title, runs beforeClose on it while it is open (on its
        /// thread) and closes it with the given result.
        /// </summary>
        public static void CloseWindow(string title, DialogResult result, Action<Form> beforeClose = null)
        {
            Form form = null;
            Until(() => (form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Text == title)) != null);
            form.Invoke((Action)(() => { beforeClose?.Invoke(form); form.DialogResult = result; form.Close(); }));
        }

        public static string WriteState(params string[] presentPackageIds)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<State>" + string.Concat(presentPackageIds.Select(id => "<Package Id=\"" + id + "\" State=\"Present\" />")) + "</State>");
            return path;
        }

        public static void Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting.");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits until the engine has raised every callback queued so far, and the wizard has
        /// handled what they sent to its thread.
        /// </summary>
        public void Idle()
        {
            Engine.WaitUntilIdle();
            Ui(() => { });
        }

        public void Ui(Action action) => Business.mainForm.Invoke(action);

        public T Ui<T>(Func<T> function) => (T)Business.mainForm.Invoke(function);

        public void Next()
        {
            Ui(() => Business.DoNext());
            Idle();
        }

        public void Back()
        {
            Ui(() => Business.DoBack());
            Idle();
        }

        /// <summary>
        /// From Welcome, agrees to the licence and waits for the detected products.
        /// </summary>
        public void ToProductSelection()
        {
            Next();
            Ui(() => Page<UIL.LicenseAgreement>().Agreed = true);
            Next();
            Until(() => Ui(() => Page<UIL.ProductSelection>().GridHasProducts));
        }

        public T Page<T>() where T : Control => Ui(() => Business.CurrentUserControl as T);

        public void Check(params int[] rows) => Ui(() =>
        {
            var grid = Business.CurrentUserControl.Controls.OfType<CheckedListBox>().Single();
            foreach (var row in rows)
            {
                grid.SetItemChecked(row, true);
            }
        });

        /// <summary>
        /// Closes the wizard with Finish and waits for the engine's exit code.
        /// </summary>
        public int Finish()
        {
            Ui(() => Business.DoNext());
            Assert.True(ExitCode.Task.Wait(TimeSpan.FromSeconds(30)));
            return ExitCode.Task.Result;
        }
    }
}
