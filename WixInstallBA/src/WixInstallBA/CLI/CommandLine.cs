/*
 * Reads the bootstrapper command line from a stored command. It finds options by name prefix,
 * takes the text after '=', copies name=value arguments into layout properties or engine
 * variables, and rebuilds the command without the culture option. Setup stores the engine, model
 * and command. IsDebuggerRequested and AreAllCompanionFeaturesRequested store the command
 * themselves, so they work before Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WixInstallBA.CLI;
using WixInstallBA.InstallStates;
using WixInstallBA.Models.FeatureModels;
using WixToolset.BootstrapperApplicationApi;
using static WixToolset.BootstrapperApplicationApi.BootstrapperCommand;

namespace WixInstallBA.CLI
{
    public static class CommandLine
    {
        //Only cmdline options recognized by a BA that are not standard wixstdba should be included here.
        public enum Option
        {
            LaunchDebugger,
            BeBundleCulture,
            InstallFolder,
            ExportFeaturesProperties,
            ImportFeaturesProperties,
            AutoExit,
            DownloadAllCompanionFeatures
        }
        private static IEngine s_engine;
        private static SetupModel s_setupModel;
        private static IBootstrapperCommand s_command;

        public static void Setup(IEngine engine, SetupModel setupModel, IBootstrapperCommand command)
        {
            s_engine = engine;
            s_setupModel = setupModel;
            s_command = command;
        }
        /// <summary>
        /// Picks the first argument that starts with the option name, ignoring case. Because this
        /// is a prefix match, an argument AutoExitDelay=3 would also match AutoExit.
        /// </summary>
        private static string GetCommandArgument(Option option)
        {//Example : RemoveAll -or- /BeBundleCulture=en-us
            return ParseCommandLineToArgs(s_command.CommandLine).FirstOrDefault(arg => arg.StartsWith(option.ToString(), System.StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Returns the text after the first '=': AutoExit=5 gives "5" and AutoExit= gives an empty
        /// string. An argument without '=', or no match, gives null.
        /// </summary>
        public static string GetCommandArgumentValue(Option option)
        {//Example /BeBundleCulture=en-us would return en-us
            var argument = GetCommandArgument(option);
            if (argument is not null && argument.Contains('='))
                return argument.Substring(argument.IndexOf('=') + 1);
            return null;
        }

        public static bool HasCommandArguments()
        {
            var args = ParseCommandLineToArgs(s_command.CommandLine);
            return args is not null && args.Length > 0;
        }
        /// <summary>
        /// Handles only name=value arguments; bare switches and arguments starting with '=' are
        /// skipped. The split is at the first '=', so A=b=c gives name A and value b=c.
        /// </summary>
        public static void ParseCommandLineArguments(ref List<string> cmdLinePropList, LayoutSettings layoutSettings)
        {
            var args = ParseCommandLineToArgs(s_command.CommandLine);
            foreach (var arg in args)
            {
                var separtorIndex = arg.IndexOf('=');
                if (separtorIndex > 0)
                {
                    // support StdBA style args with name=value
                    var argName = arg.Substring(0, separtorIndex);
                    var argValue = arg.Substring(separtorIndex + 1, arg.Length - separtorIndex - 1);
                    // The pair is logged before empty names or values are dropped.
                    s_engine.Log(LogLevel.Standard, $"CommandLineArgs: Name={argName},Value={argValue}");
                    if (string.IsNullOrEmpty(argName) || string.IsNullOrEmpty(argValue))
                        continue; // skip these names
                    else if (s_setupModel.FillTestDllAndConfigFilePaths(argName, argValue))
                    {
                        // do nothing
                        // they are set
                    }
                    else
                    {
                        // Every layout property whose Id matches, ignoring case, takes the value
                        // and has its Id added to cmdLinePropList. An unmatched name becomes an
                        // engine variable instead.
                        var keyWasInProperties = false;
                        if (layoutSettings.Properties is not null)
                        {
                            foreach (var property in layoutSettings.Properties)
                            {
                                if (string.Equals(property.Id, argName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    property.Value = argValue;
                                    keyWasInProperties = true;
                                    cmdLinePropList.Add(property.Id);
                                }
                            }
                        }

                        if (!keyWasInProperties)
                            s_engine.SetVariableString(argName, argValue, false);
                    }
                }
            }
        }
        /// <summary>
        /// Drops each argument beginning with BeBundleCulture, in any case, and rejoins the rest
        /// with single spaces. Without arguments it returns an empty string.
        /// </summary>
        public static string GetCommandWithoutLanguage()
        {
            if (!HasCommandArguments()) return string.Empty;
            var oldCommands = ParseCommandLineToArgs(s_command.CommandLine);
            s_engine.Log(LogLevel.Standard, $"GetCommandWithoutLanguage: Previous set of commands {string.Join(" ", oldCommands.ToArray())}");
            var newCommands = new List<string>();
            Array.ForEach(oldCommands, c =>
            {
                if (!c.StartsWith(Option.BeBundleCulture.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    newCommands.Add(c);
            });
            var newCommand = string.Join(" ", newCommands.ToArray());
            s_engine.Log(LogLevel.Standard, $"GetCommandWithoutLanguage: New set of commands {newCommand}");
            return newCommand;
        }
        public static LaunchAction GetLaunchAction() => s_command.Action;
        /// <summary>
        /// Stores the given command first so this can run before Setup; only the exact value 1
        /// requests the debugger.
        /// </summary>
        public static bool IsDebuggerRequested(IBootstrapperCommand command)
        {
            s_command = command;
            return GetCommandArgumentValue(Option.LaunchDebugger) == "1";
        }
        /// <summary>
        /// Returns null when AutoExit is absent or has no value; a non-numeric value makes
        /// int.Parse throw.
        /// </summary>
        public static int? GetAutoExitValue()
        {
            var exitDelay = GetCommandArgumentValue(Option.AutoExit);
            return string.IsNullOrEmpty(exitDelay) ? default(int?) : int.Parse(exitDelay);
        }
        /// <summary>
        /// Stores the command, then checks for the exact value 1, the same way IsDebuggerRequested
        /// does.
        /// </summary>
        public static bool AreAllCompanionFeaturesRequested(IBootstrapperCommand command)
        {
            s_command = command;
            return GetCommandArgumentValue(Option.DownloadAllCompanionFeatures) == "1";
        }
    }
}
