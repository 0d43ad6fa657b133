// Stand-in for WiX's Burn engine, the installer's host. It implements BootstrapperCore's
// IBootstrapperEngine over a bundle definition file (variables, and packages with their state),
// runs Detect, Plan and Apply on its own thread raising the application's callbacks in Burn's
// order, and keeps the package states an Apply leaves in a state file. It installs nothing: an
// executed package only changes its recorded state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class StandInEngine : IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INSTALLUSEREXIT = unchecked((int)0x80070642);
        private const int E_FILENOTFOUND = unchecked((int)0x80070002);

        public class BundlePackage
        {
            public string Id;
            public string ProductCode;
            public string Payload;
            public string InstallCondition;
            public bool RestartRequired;
            public PackageState State;
            public RequestState Requested;
            public ActionState Execute;
        }

        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> downloadSources = new Dictionary<string, string>();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly string definitionDirectory;
        private readonly string statePath;
        private int pending;
        private IBootstrapperApplication application;

        public List<BundlePackage> Packages { get; } = new List<BundlePackage>();

        /// <summary>
        /// Called with the exit code once Quit has raised Shutdown.
        /// </summary>
        public Action<int> Exit { get; set; } = Environment.Exit;

        public StandInEngine(string definitionPath, string statePath)
        {
            definitionDirectory = Path.GetDirectoryName(Path.GetFullPath(definitionPath));
            this.statePath = statePath;
            var bundle = XDocument.Load(definitionPath).Root;
            foreach (var variable in bundle.Elements("Variable"))
            {
                var value = (string)variable.Attribute("Value") ?? string.Empty;
                switch ((string)variable.Attribute("Type"))
                {
                    case "numeric":
                        variables[(string)variable.Attribute("Name")] = long.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "version":
                        variables[(string)variable.Attribute("Name")] = new Version(value);
                        break;
                    case "path":
                        variables[(string)variable.Attribute("Name")] = Path.GetFullPath(Path.Combine(definitionDirectory, value));
                        break;
                    default:
                        variables[(string)variable.Attribute("Name")] = value;
                        break;
                }
            }

            var states = File.Exists(statePath)
                ? XDocument.Load(statePath).Root.Elements("Package").ToDictionary(p => (string)p.Attribute("Id"), p => (string)p.Attribute("State"))
                : new Dictionary<string, string>();
            foreach (var package in bundle.Elements("Package"))
            {
                var id = (string)package.Attribute("Id");
                Packages.Add(new BundlePackage
                {
                    Id = id,
                    ProductCode = (string)package.Attribute("ProductCode"),
                    Payload = Path.Combine(definitionDirectory, (string)package.Attribute("Payload")),
                    InstallCondition = (string)package.Attribute("InstallCondition"),
                    RestartRequired = (bool?)package.Attribute("RestartRequired") ?? false,
                    State = (PackageState)Enum.Parse(typeof(PackageState), states.TryGetValue(id, out var state) ? state : (string)package.Attribute("State") ?? "Absent")
                });
            }

            new Thread(() =>
            {
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    work();
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true, Name = "Burn engine" }.Start();
        }

        /// <summary>
        /// Builds the command from Burn's own switches; every other argument is the application's
        /// command line.
        /// </summary>
        public static Command CreateCommand(string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var passed = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                var name = arg.Length > 1 && (arg[0] == '/' || arg[0] == '-') ? arg.Substring(1).ToLowerInvariant() : null;
                switch (name)
                {
                    case "?": case "h": case "help": action = LaunchAction.Help; break;
                    case "uninstall": action = LaunchAction.Uninstall; break;
                    case "modify": action = LaunchAction.Modify; break;
                    case "repair": action = LaunchAction.Repair; break;
                    case "layout": action = LaunchAction.Layout; break;
                    case "q": case "quiet": case "s": case "silent": display = Display.None; break;
                    case "passive": display = Display.Passive; break;
                    case "norestart": break;
                    case "l": case "log": i++; break;
                    default: passed.Add(arg.IndexOfAny(new[] { ' ', '\t' }) >= 0 ? "\"" + arg + "\"" : arg); break;
                }
            }

            object command = new Command();
            void Set(string field, object value) => typeof(Command).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, value);
            Set("action", action);
            Set("display", display);
            Set("restart", Restart.Prompt);
            Set("wzCommandLine", string.Join(" ", passed));
            return (Command)command;
        }

        /// <summary>
        /// Writes BootstrapperApplicationData.xml beside the application, creates it through
        /// BootstrapperApplicationFactory and raises Startup.
        /// </summary>
        public IBootstrapperApplication Start(Command command, string applicationDirectory)
        {
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            new XDocument(new XElement(ns + "BootstrapperApplicationData",
                Packages.Select(p => new XElement(ns + "WixPackageProperties", new XAttribute("Package", p.Id), new XAttribute("ProductCode", p.ProductCode ?? string.Empty)))))
                .Save(Path.Combine(applicationDirectory, "BootstrapperApplicationData.xml"));
            application = new BootstrapperApplicationFactory().Create(this, ref command);
            application.OnStartup();
            return application;
        }

        /// <summary>
        /// Blocks until the engine thread has done all the work queued so far.
        /// </summary>
        public void WaitUntilIdle()
        {
            while (Volatile.Read(ref pending) > 0)
            {
                Thread.Sleep(20);
            }
        }

        private void Enqueue(Action work)
        {
            Interlocked.Increment(ref pending);
            queue.Add(work);
        }

        public void Detect(IntPtr hwndParent)
        {
            Enqueue(() =>
            {
                application.OnDetectBegin(Packages.Any(p => p.State == PackageState.Present), Packages.Count);
                foreach (var package in Packages)
                {
                    application.OnDetectPackageBegin(package.Id);
                    application.OnDetectPackageComplete(package.Id, S_OK, package.State);
                }

                application.OnDetectComplete(S_OK);
            });
        }

        public void Plan(LaunchAction action)
        {
            Enqueue(() =>
            {
                application.OnPlanBegin(Packages.Count);
                foreach (var package in Packages)
                {
                    var requested = action == LaunchAction.Uninstall ? RequestState.Absent
                        : package.InstallCondition == null || Evaluate(package.InstallCondition) ? RequestState.Present : RequestState.Absent;
                    application.OnPlanPackageBegin(package.Id, ref requested);
                    package.Requested = requested;
                    package.Execute = requested == RequestState.Present && package.State != PackageState.Present ? ActionState.Install
                        : requested == RequestState.Absent && package.State == PackageState.Present ? ActionState.Uninstall : ActionState.None;
                    application.OnPlanPackageComplete(package.Id, S_OK, package.State, requested, package.Execute, ActionState.None);
                }

                application.OnPlanComplete(S_OK);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            Enqueue(() =>
            {
                var restart = ApplyRestart.None;
                application.OnApplyBegin();
                var status = Cache(Packages.Where(p => p.Execute == ActionState.Install).ToList());
                if (status == S_OK)
                {
                    var executing = Packages.Where(p => p.Execute != ActionState.None).ToList();
                    application.OnExecuteBegin(executing.Count);
                    for (int i = 0; i < executing.Count; i++)
                    {
                        var package = executing[i];
                        application.OnExecutePackageBegin(package.Id, true);
                        application.OnExecuteProgress(package.Id, 100, 100 * (i + 1) / executing.Count);
                        package.State = package.Execute == ActionState.Uninstall ? PackageState.Absent : PackageState.Present;
                        var packageRestart = package.RestartRequired && package.Execute == ActionState.Install ? ApplyRestart.RestartRequired : ApplyRestart.None;
                        restart = packageRestart == ApplyRestart.RestartRequired ? packageRestart : restart;
                        application.OnExecutePackageComplete(package.Id, S_OK, packageRestart, 0);
                    }

                    application.OnExecuteComplete(S_OK);
                    new XDocument(new XElement("State", Packages.Select(p => new XElement("Package", new XAttribute("Id", p.Id), new XAttribute("State", p.State))))).Save(statePath);
                }

                application.OnApplyComplete(status, restart);
            });
        }

        /// <summary>
        /// A payload that is not found locally is resolved through ResolveSource; only a local
        /// file the application points to can satisfy it here.
        /// </summary>
        private int Cache(List<BundlePackage> packages)
        {
            application.OnCacheBegin();
            var status = S_OK;
            for (int i = 0; i < packages.Count && status == S_OK; i++)
            {
                var package = packages[i];
                application.OnCacheAcquireBegin(package.Id, package.Id, CacheOperation.Copy, package.Payload);
                application.OnCacheAcquireProgress(package.Id, package.Id, 0, 1, 100 * i / packages.Count);
                if (!File.Exists(package.Payload))
                {
                    downloadSources.TryGetValue(package.Id, out var url);
                    var result = application.OnResolveSource(package.Id, package.Id, package.Payload, url);
                    // Only Abort and Cancel from ResolveSource are told apart. A Download answer,
                    // which makes Burn fetch the payload from the download source URL, is not
                    // acted on in this stub. So the package fails with E_FILENOTFOUND unless
                    // SetLocalSource has pointed it at an existing file.
                    status = result == Result.Abort || result == Result.Cancel ? E_INSTALLUSEREXIT : File.Exists(package.Payload) ? S_OK : E_FILENOTFOUND;
                }

                application.OnCacheAcquireComplete(package.Id, package.Id, status, 0);
                if (status == S_OK)
                {
                    application.OnCacheVerifyBegin(package.Id, package.Id);
                    application.OnCacheVerifyComplete(package.Id, package.Id, S_OK, 0);
                }
            }

            application.OnCacheComplete(status);
            return status;
        }

        public void Quit(int dwExitCode)
        {
            var result = application.OnShutdown();
            Log(LogLevel.Standard, "Shutdown: " + result + ", exit code " + dwExitCode);
            Exit(dwExitCode);
        }

        public void Log(LogLevel level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }

        public void GetPackageCount(out int pcPackages) => pcPackages = Packages.Count;

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!variables.TryGetValue(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }

            var text = value.ToString();
            if (wzValue == IntPtr.Zero || text.Length + 1 > pcchValue)
            {
                pcchValue = text.Length + 1;
                return E_MOREDATA;
            }

            var bytes = Encoding.Unicode.GetBytes(text + "\0");
            Marshal.Copy(bytes, 0, wzValue, bytes.Length);
            pcchValue = text.Length;
            return S_OK;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            if (!variables.TryGetValue(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }

            if (value is long number)
            {
                pllValue = number;
                return S_OK;
            }

            return long.TryParse(value.ToString(), out pllValue) ? S_OK : unchecked((int)0x8007000D);
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            if (!variables.TryGetValue(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }

            var version = value as Version ?? new Version(value.ToString());
            pqwValue = ((long)version.Major << 48) | ((long)version.Minor << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
            return S_OK;
        }

        public void SetVariableNumeric(string wzVariable, long llValue) => variables[wzVariable] = llValue;
        public void SetVariableString(string wzVariable, IntPtr wzValue) => variables[wzVariable] = Marshal.PtrToStringUni(wzValue);

        public void SetVariableVersion(string wzVariable, long qwValue) =>
            variables[wzVariable] = new Version((int)(qwValue >> 48), (int)((qwValue >> 32) & 0xFFFF), (int)((qwValue >> 16) & 0xFFFF), (int)(qwValue & 0xFFFF));

        /// <summary>
        /// Replaces each [Variable] with its value; a missing variable gives an empty string.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            var text = Regex.Replace(wzIn, @"\[(\w+)\]", m => variables.TryGetValue(m.Groups[1].Value, out var value) ? value.ToString() : string.Empty);
            wzOut.Clear().Append(text);
            pcchOut = text.Length;
            return S_OK;
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            var text = Regex.Replace(wzIn, @"[\[\]{}]", m => "[\\" + m.Value + "]");
            wzOut.Clear().Append(text);
            pcchOut = text.Length;
            return S_OK;
        }

        public void EvaluateCondition(string wzCondition, out bool pf) => pf = Evaluate(wzCondition);

        /// <summary>
        /// A variable alone (set and not 0), or a variable compared with a number or a quoted
        /// string.
        /// </summary>
        private bool Evaluate(string condition)
        {
            // This stub accepts only a single variable, either alone or in one comparison, and
            // anything else throws. Burn's condition language also takes AND, OR, NOT and
            // parentheses.
            var match = Regex.Match(condition, @"^\s*(\w+)\s*(?:(>=|<=|<>|=|<|>)\s*(""[^""]*""|[\d.]+))?\s*$");
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported condition: " + condition);
            }

            variables.TryGetValue(match.Groups[1].Value, out var value);
            if (!match.Groups[2].Success)
            {
                return value != null && value.ToString() != "0" && value.ToString() != string.Empty;
            }

            var operand = match.Groups[3].Value;
            int comparison;
            if (operand.StartsWith("\""))
            {
                // Quoted strings compare here ignoring case. With Burn's = operator, strings
                // compare case-sensitively unless the operator is prefixed with ~.
                comparison = string.Compare(value?.ToString() ?? string.Empty, operand.Trim('"'), StringComparison.OrdinalIgnoreCase);
            }
            else if (value is Version version)
            {
                comparison = version.CompareTo(new Version(operand));
            }
            else
            {
                comparison = (value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture)).CompareTo(long.Parse(operand, CultureInfo.InvariantCulture));
            }

            switch (match.Groups[2].Value)
            {
                case ">=": return comparison >= 0;
                case "<=": return comparison <= 0;
                case "<>": return comparison != 0;
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                default: return comparison == 0;
            }
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) =>
            downloadSources[wzPackageOrContainerId] = wzUrl;

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) =>
            Packages.Where(p => p.Id == wzPackageOrContainerId).ToList().ForEach(p => p.Payload = wzPath);

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => pnResult = 0;
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => pnResult = 0;
        /// <summary>
        /// The update is ignored in this stub, whereas Burn records it as the bundle's update
        /// source.
        /// </summary>
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { }
        public void CloseSplashScreen() { }
        /// <summary>
        /// Reports success without starting any process, whereas Burn launches its elevated
        /// companion process for per-machine work.
        /// </summary>
        public int Elevate(IntPtr hwndParent) => S_OK;
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { }
    }
}
