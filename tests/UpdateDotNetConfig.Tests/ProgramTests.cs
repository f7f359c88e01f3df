/*
 * Builds a throwaway .NET framework tree and a file-based Mono registry under a random temp
 * folder, writes XML fragment files, runs UpdateDotNetConfig.exe under mono, and then reads the
 * machine.config files back with XPath. xUnit makes a new instance for each test, so the
 * constructor gives every test fresh files and Dispose removes them. The program finds the
 * framework folders only through the registry folder passed in MONO_REGISTRY_PATH. The action
 * tests check which versions change and how entries are matched by name; the other tests check
 * help output and command-line errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace UpdateDotNetConfig.Tests
{
    /// <summary>
    /// Runs the built program under Mono on a framework tree and registry of its own.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The baseline config has Odbc and OleDb providers. Some tests compare files against this
        /// exact text to prove a file was not rewritten at all.
        /// </summary>
        private const string Config =
            "<configuration><system.data><DbProviderFactories><!-- providers -->" +
            "<add name=\"Odbc\" invariant=\"System.Data.Odbc\" />" +
            "<add name=\"OleDb\" invariant=\"System.Data.OleDb\" />" +
            "</DbProviderFactories></system.data></configuration>";

        /// <summary>
        /// Index 0 (v1.1) is expected to stay unchanged, while indices 1 to 3 are the versions 2.0
        /// and later, including the Framework64 copy.
        /// </summary>
        private static readonly string[] Versions =
        {
            "Framework/v1.1.4322", "Framework/v2.0.50727", "Framework/v4.0.30319", "Framework64/v4.0.30319"
        };

        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string fragments;

        public ProgramTests()
        {
            foreach (string version in Versions)
            {
                // CreateDirectory also creates the missing Framework or Framework64 parent folder.
                Directory.CreateDirectory(Path.Combine(root, version, "CONFIG"));
                File.WriteAllText(MachineConfig(version), Config);
            }
            // a version folder without a machine.config, as v3.0 has
            Directory.CreateDirectory(Path.Combine(root, "Framework/v3.0"));
            // The folders and values.xml follow Mono's file-based registry layout, so the program
            // reads InstallRoot as the Framework folder with a trailing slash.
            string key = Path.Combine(root, "registry/LocalMachine/software/microsoft/.netframework");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"InstallRoot\" type=\"string\">" + Path.Combine(root, "Framework") + "/</value></values>");
            fragments = Path.Combine(root, "fragments");
            Directory.CreateDirectory(fragments);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string MachineConfig(string version)
        {
            return Path.Combine(root, version, "CONFIG/machine.config");
        }

        /// <summary>
        /// Wraps the entries in elements named by the path. For example, "a/b" with "&lt;x/&gt;"
        /// gives "&lt;a&gt;&lt;b&gt;&lt;x/&gt;&lt;/b&gt;&lt;/a&gt;". LINQ Reverse returns a new
        /// sequence, so names keeps its order for the opening tags.
        /// </summary>
        private void WriteFragment(string file, string xpath, string entries)
        {
            string[] names = xpath.Split('/');
            File.WriteAllText(Path.Combine(fragments, file),
                "<" + string.Join("><", names) + ">" + entries + "</" + string.Join("></", names.Reverse()) + ">");
        }

        private int Run(string arguments, out string output)
        {
            // The exe path is quoted so that a base directory containing spaces stays one
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateDotNetConfig.exe") + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full pipe. Standard error is not captured.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void Run(string action)
        {
            string output;
            Assert.Equal(0, Run("-fragments \"" + fragments + "\" -action " + action, out output));
        }

        /// <summary>
        /// The file is loaded again on every call, so it shows what the child process wrote to
        /// disk.
        /// </summary>
        private XmlNodeList Select(string version, string xpath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(MachineConfig(version));
            return document.SelectNodes(xpath);
        }

        [Fact]
        public void AddPutsEachEntryOnceInEveryConfigOfVersion2AndLater()
        {
            WriteFragment("modules.xml", "configuration/system.web/httpModules", "<add name=\"Module\" type=\"M\" />");
            WriteFragment("providers.xml", "configuration/system.data/DbProviderFactories",
                "<add name=\"Odbc\" invariant=\"System.Data.Odbc\" /><add name=\"SQLite\" invariant=\"S\" />");

            Run("add");

            // Starts at 1 to skip v1.1.
            for (int i = 1; i < Versions.Length; i++)
            {
                Assert.Equal(1, Select(Versions[i], "configuration/system.web/httpModules/add[@name='Module']").Count);
                // Odbc is both in Config and in the fragment, so a count of 1 shows the add did
                // not duplicate it.
                Assert.Equal(1, Select(Versions[i], "//add[@name='Odbc']").Count);
                Assert.Equal(1, Select(Versions[i], "//add[@name='SQLite']").Count);
            }
            Assert.Equal(Config, File.ReadAllText(MachineConfig(Versions[0])));
        }

        [Fact]
        public void RemoveTakesOutOnlyTheNamedEntries()
        {
            // The fragment entry has only a name, so removal matches by name alone and leaves
            // OleDb in place.
            WriteFragment("providers.xml", "configuration/system.data/DbProviderFactories", "<add name=\"Odbc\" />");

            Run("remove");

            Assert.Equal(0, Select(Versions[2], "//add[@name='Odbc']").Count);
            Assert.Equal(1, Select(Versions[2], "//add[@name='OleDb']").Count);
        }

        [Fact]
        public void ReplaceChangesTheNamedEntryOnlyWhereItStands()
        {
            // The Framework64 config has no providers section, and the last assert checks that
            // replace did not create one there.
            File.WriteAllText(MachineConfig(Versions[3]), "<configuration />");
            WriteFragment("providers.xml", "configuration/system.data/DbProviderFactories",
                "<add name=\"Odbc\" invariant=\"Changed\" />");

            Run("replace");

            Assert.Equal("Changed", Select(Versions[2], "//add[@name='Odbc']/@invariant").Item(0).Value);
            Assert.Equal(1, Select(Versions[2], "//add[@name='OleDb']").Count);
            Assert.Equal(0, Select(Versions[3], "configuration/*").Count);
        }

        [Fact]
        public void HelpListsTheOptions()
        {
            string output;
            Assert.Equal(0, Run("-help", out output));
            Assert.Contains("UpdateDotNetConfig", output);
            Assert.Contains("Specifies fragments location", output);
            Assert.Contains("Specifies the action [add, remove, replace]", output);
        }

        [Fact]
        public void CommandLineErrorsChangeNothing()
        {
            // Each run below fails differently: the required action is missing, the fragments
            // location is empty, or an unknown option is given. The final check shows that none of
            // them touched a config.
            WriteFragment("providers.xml", "configuration/system.data/DbProviderFactories", "<add name=\"SQLite\" />");
            string output;

            // -1, as the system reports it
            Assert.Equal(255, Run("-fragments \"" + fragments + "\"", out output));
            Assert.Contains("'action'", output);
            Assert.Equal(255, Run("-fragments \"\" -action add", out output));
            Assert.Contains("The location of fragments must not be empty.", output);
            // The unknown-option error quotes the argument as typed, leading dash included.
            Assert.Equal(255, Run("-fragments \"" + fragments + "\" -action add -force", out output));
            Assert.Contains("-force", output);
            Assert.Equal(Config, File.ReadAllText(MachineConfig(Versions[2])));
        }
    }
}
