// STAND-IN for the Burn engine (the host program that loads a bootstrapper application). It is
// a plain in-process engine that does the host's part and installs nothing: it keeps the
// variables, formats "[Name]" references, evaluates conditions of the form "[NOT ]Name", maps the
// process command line to an action and display, and raises the detect, plan and apply events in
// order on its own thread. Packages and features are read from BootstrapperApplicationData.xml
// beside the application, when there is one, and are all detected absent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public class BootstrapperCommand : IBootstrapperCommand
    {
        public BootstrapperCommand(LaunchAction action, Display display, string commandLine, string layoutDirectory = null)
        {
            Action = action;
            Display = display;
            CommandLine = commandLine;
            LayoutDirectory = layoutDirectory;
        }

        public LaunchAction Action { get; }
        public Display Display { get; }
        public string CommandLine { get; }
        public string LayoutDirectory { get; }

        /// <summary>
        /// Burn's switches become the action and display; every other argument is passed on in
        /// CommandLine. A layout goes to the application's folder unless /layout names one.
        /// </summary>
        public static BootstrapperCommand FromArguments(IEnumerable<string> args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            string layoutDirectory = null;
            var rest = new List<string>();
            var list = args.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                string arg = list[i];
                string name = arg.Length > 1 && (arg[0] == '/' || arg[0] == '-') ? arg.Substring(1).ToLowerInvariant() : null;
                switch (name)
                {
                    case "q":
                    case "quiet":
                    case "s":
                    case "silent":
                        display = Display.None;
                        break;
                    case "passive":
                        display = Display.Passive;
                        break;
                    case "uninstall":
                        action = LaunchAction.Uninstall;
                        break;
                    case "modify":
                        action = LaunchAction.Modify;
                        break;
                    case "repair":
                        action = LaunchAction.Repair;
                        break;
                    case "help":
                    case "?":
                        action = LaunchAction.Help;
                        break;
                    case "layout":
                        action = LaunchAction.Layout;
                        layoutDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        if (i + 1 < list.Count && !list[i + 1].StartsWith("/") && !list[i + 1].StartsWith("-") && !list[i + 1].Contains("="))
                        {
                            layoutDirectory = Path.GetFullPath(list[++i]);
                        }
                        break;
                    default:
                        rest.Add(arg.Contains(" ") ? "\"" + arg + "\"" : arg);
                        break;
                }
            }
            return new BootstrapperCommand(action, display, string.Join(" ", rest), layoutDirectory);
        }

        /// <summary>
        /// Splits a command line the way Windows does: on white space, with double quotes
        /// grouping and being removed.
        /// </summary>
        public static string[] ParseCommandLineToArgs(string commandLine)
        {
            var args = new List<string>();
            if (string.IsNullOrEmpty(commandLine))
            {
                return args.ToArray();
            }
            var current = new StringBuilder();
            bool inQuotes = false, hasArg = false;
            foreach (char c in commandLine)
            {
                // A backslash before a quote has no special meaning here, unlike
                // CommandLineToArgvW, where \" gives a literal quote and runs of backslashes
                // before a quote are halved.
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasArg = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasArg)
                    {
                        args.Add(current.ToString());
                    }
                    current.Clear();
                    hasArg = false;
                }
                else
                {
                    current.Append(c);
                    hasArg = true;
                }
            }
            if (hasArg)
            {
                args.Add(current.ToString());
            }
            return args.ToArray();
        }
    }

    public static class ManagedBootstrapperApplication
    {
        /// <summary>
        /// Hosts the application for this process: builds the command from the process's
        /// arguments and an engine over it, hands both to the application and runs it. The exit
        /// code is the one the application gave to Quit.
        /// </summary>
        public static void Run(BootstrapperApplication application)
        {
            var command = BootstrapperCommand.FromArguments(Environment.GetCommandLineArgs().Skip(1));
            using (var engine = new Engine(application, command, AppDomain.CurrentDomain.BaseDirectory))
            {
                application.Create(engine, command);
                application.RunApplication();
                engine.WaitForQuit();
                Environment.ExitCode = engine.ExitCode;
            }
        }
    }

    public sealed class Engine : IEngine, IDisposable
    {
        private readonly BootstrapperApplication _application;
        private readonly IBootstrapperCommand _command;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> _features = new List<KeyValuePair<string, string>>();
        private readonly List<string> _packages = new List<string>();
        private readonly List<string> _plannedPackages = new List<string>();
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private readonly object _logLock = new object();
        private LaunchAction _plannedAction;

        public Engine(BootstrapperApplication application, IBootstrapperCommand command, string baFolder)
        {
            _application = application;
            _command = command;
            baFolder = baFolder.TrimEnd(Path.DirectorySeparatorChar);
            string name = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "Bundle");
            _variables["WixBundleName"] = name;
            _variables["WixBundleProviderKey"] = name;
            _variables["WixExtractedTempFolder"] = baFolder;
            _variables["WixBundleSourceProcessFolder"] = baFolder;
            _variables["WixBundleOriginalSourceFolder"] = baFolder;
            _variables["WixBundleLog"] = Path.Combine(Path.GetTempPath(), name + ".log");
            ReadPackages(Path.Combine(baFolder, "BootstrapperApplicationData.xml"));
            _thread = new Thread(() =>
            {
                foreach (var work in _work.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true, Name = "Engine" };
            _thread.Start();
        }

        public int ExitCode { get; private set; }

        private void ReadPackages(string dataFile)
        {
            if (!File.Exists(dataFile))
            {
                return;
            }
            XElement root = XDocument.Load(dataFile).Root;
            _packages.AddRange(root.Elements().Where(e => e.Name.LocalName == "WixPackageProperties").Select(e => (string)e.Attribute("Package")));
            _features.AddRange(root.Elements().Where(e => e.Name.LocalName == "WixPackageFeatureInfo")
                .Select(e => new KeyValuePair<string, string>((string)e.Attribute("Package"), (string)e.Attribute("Feature"))));
        }

        public bool ContainsVariable(string name)
        {
            lock (_variables) return _variables.ContainsKey(name);
        }

        public string GetVariableString(string name)
        {
            lock (_variables)
            {
                if (!_variables.TryGetValue(name, out string value))
                {
                    throw new KeyNotFoundException("Variable not found: " + name);
                }
                return value;
            }
        }

        public void SetVariableString(string name, string value, bool formatted)
        {
            lock (_variables) _variables[name] = formatted ? FormatString(value) : value;
        }

        public string FormatString(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return format;
            }
            return Regex.Replace(format, @"\[([A-Za-z_][A-Za-z0-9_.]*)\]", m => ContainsVariable(m.Groups[1].Value) ? GetVariableString(m.Groups[1].Value) : string.Empty);
        }

        /// <summary>
        /// Supports the form the layout file uses: a variable name (true when set, non-empty and
        /// not "0"), optionally preceded by NOT.
        /// </summary>
        public bool EvaluateCondition(string condition)
        {
            // Only a bare variable name, with or without NOT, is understood, and anything else
            // throws ArgumentException. Burn's condition syntax also allows AND, OR, comparisons
            // and version literals.
            Match term = Regex.Match(condition, "^(NOT )?([A-Za-z_][A-Za-z0-9_.]*)$");
            if (!term.Success)
            {
                throw new ArgumentException("Unsupported condition: " + condition);
            }
            string name = term.Groups[2].Value;
            bool set = ContainsVariable(name) && GetVariableString(name) != string.Empty && GetVariableString(name) != "0";
            return term.Groups[1].Success ? !set : set;
        }

        public void Log(LogLevel level, string message)
        {
            lock (_logLock)
            {
                File.AppendAllText(GetVariableString("WixBundleLog"), $"[{DateTime.Now:HH:mm:ss.fff}] {level}: {message}{Environment.NewLine}");
            }
        }

        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password)
        {
            // The source is only logged and never used, unlike the real engine, which downloads
            // the payload from this URL when it needs it.
            Log(LogLevel.Standard, $"Download source of {packageOrContainerId}/{payloadId} set to {url}");
        }

        public void Detect()
        {
            _work.Add(() =>
            {
                // Detection here is fixed: the bundle is reported not installed, every package and
                // feature absent, and the status 0, whatever is on the machine. The real engine
                // reports their actual states.
                _application.OnDetectBegin(new DetectBeginEventArgs(false, _packages.Count));
                foreach (string package in _packages)
                {
                    foreach (var feature in _features.Where(f => f.Key == package))
                    {
                        _application.OnDetectMsiFeature(new DetectMsiFeatureEventArgs(feature.Value, FeatureState.Absent));
                    }
                    _application.OnDetectPackageComplete(new DetectPackageCompleteEventArgs(package, PackageState.Absent));
                }
                _application.OnDetectComplete(new DetectCompleteEventArgs(0));
            });
        }

        public void Plan(LaunchAction action)
        {
            _work.Add(() =>
            {
                _plannedAction = action;
                _plannedPackages.Clear();
                foreach (string package in _packages)
                {
                    // Every package is requested Present for any action but Uninstall, including
                    // Repair and Modify, whereas the real engine chooses states by action. A
                    // handler's change to State only matters when it sets None, which leaves the
                    // package out of the apply step.
                    var args = new PlanPackageBeginEventArgs(package, action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present);
                    _application.OnPlanPackageBegin(args);
                    if (args.State != RequestState.None)
                    {
                        _plannedPackages.Add(package);
                    }
                    foreach (var feature in _features.Where(f => f.Key == package))
                    {
                        // The feature state a handler writes back is never read, unlike in the
                        // real engine, which plans the feature with it.
                        _application.OnPlanMsiFeature(new PlanMsiFeatureEventArgs(feature.Value, action == LaunchAction.Uninstall ? FeatureState.Absent : FeatureState.Local));
                    }
                }
                _application.OnPlanComplete(new PlanCompleteEventArgs(0));
            });
        }

        /// <summary>
        /// Asks the application for the source of each planned package that is not beside the
        /// bundle, unless uninstalling, then completes; nothing is installed.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            _work.Add(() =>
            {
                if (_plannedAction != LaunchAction.Uninstall)
                {
                    foreach (string package in _plannedPackages)
                    {
                        string localSource = Path.Combine(GetVariableString("WixBundleSourceProcessFolder"), package);
                        if (!File.Exists(localSource))
                        {
                            // The payload id passed is the package id, and the Result the handler
                            // sets is not read, whereas the real engine retries, downloads or
                            // fails according to that Result. Nothing is downloaded or installed
                            // here.
                            _application.OnResolveSource(new ResolveSourceEventArgs(package, package));
                        }
                    }
                }
                _application.OnApplyComplete(new ApplyCompleteEventArgs(0));
            });
        }

        public void Quit(int exitCode)
        {
            ExitCode = exitCode;
            _work.CompleteAdding();
        }

        internal void WaitForQuit()
        {
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }

        /// <summary>
        /// Ends the engine thread once its queued work is done.
        /// </summary>
        public void Dispose()
        {
            if (!_work.IsAddingCompleted)
            {
                _work.CompleteAdding();
            }
            WaitForQuit();
        }
    }
}
