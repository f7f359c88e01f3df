using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace UpdateDotNetConfig
{
    /// <summary>
    /// Represents the .NET Framwework configuration files.
    /// </summary>
    internal class Configurations
    {
        private XmlDocument xmlDoc;
        private string machineConfig = null;

        /// <summary>
        /// Creates a new instance of the Configurations class.
        /// </summary>
        public Configurations()
        {
        }

        /// <summary>
        /// Creates a new instance of the Configurations class and loads an XML file.
        /// </summary>
        /// <param name="machineConfig">The machine.config file to load.</param>
        public Configurations(string machineConfig)
        {
            xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(machineConfig);
        }

        /// <summary>
        /// Determines whether a certain entry is available.
        /// </summary>
        /// <param name="xpath">The XPath to the element.</param>
        /// <param name="name">The name of the element</param>
        public bool findEntry(string xpath, string name)
        {
            return true;
        }

        public ArrayList FindMachineConfig()
        {
            ArrayList files = new ArrayList();
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenMachineConfiguration();
            String currentMachineConfigPath = config.FilePath;
            // Only the file name of the running runtime's machine config is kept, so the same name
            // is looked for under every version directory.
            String machineConfigFileName = Path.GetFileName(currentMachineConfigPath);

            const string KeyDotNetFramework =
                @"SOFTWARE\Microsoft\.NETFramework";

            const string ValueInstallRoot = "InstallRoot";

            // Open the registry key.
            Microsoft.Win32.RegistryKey rkFrameworkPath =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    KeyDotNetFramework,
                    false);

            // Make sure that the key was opened.
            if (rkFrameworkPath != null)
            {
                // Retrieve the install path of the framework.
                string installRoot = (string)rkFrameworkPath.GetValue(
                     ValueInstallRoot);

                // InstallRoot names a Framework directory; its parent holds the sibling
                // directories matched by Framework*, such as Framework and Framework64.
                string parentDir = GetParentDirectory(installRoot);

                const string FrameworkPattern = "Framework*";
                string[] possibleFrameworks =
                    Directory.GetDirectories(parentDir, FrameworkPattern);

                foreach (string frameworkDir in possibleFrameworks)
                {
                    // subdirs will probably be v1.2.30703, v1.0.30000, v2.0.50727
                    string[] possibleVersions = Directory.GetDirectories(frameworkDir);

                    foreach (string versionDir in possibleVersions)
                    {
                        // Names that do not match vN.N. give -1 and are skipped.
                        int majorVersion = GetMajorVersion(versionDir);

                        // we're only interested in .NET Framework 2.0 and above.
                        if (majorVersion >= 2)
                        {
                            const string ConfigDir = "CONFIG";
                            // For example, ...\Framework64\v4.0.30319 with file name
                            // machine.config gives
                            // ...\Framework64\v4.0.30319\CONFIG\machine.config.
                            machineConfig = Path.Combine(Path.Combine(versionDir, ConfigDir), machineConfigFileName);
                            if (File.Exists(machineConfig))
                            {
                                files.Add(machineConfig);
                            }
                        }

                    }
                }
            }
            return files;
        }

        private string GetParentDirectory(string dir)
        {
            // The trailing separator is stripped first, because GetDirectoryName of "a\b\" returns
            // "a\b" rather than "a". Precondition: dir must not be empty.
            char lastChar = dir[dir.Length - 1];
            if (lastChar == Path.DirectorySeparatorChar ||
                lastChar == Path.AltDirectorySeparatorChar)
            {
                dir = dir.Substring(0, dir.Length - 1);
            }

            return Path.GetDirectoryName(dir);
        }

        private int GetMajorVersion(string versionDir)
        {
            string version = Path.GetFileName(versionDir);

            // Matches names like v2.0.50727 (major 2) or v4.0.30319 (major 4); "v4.0" has no
            // second dot and does not match.
            const string VersionPattern = @"^v(\d+)\.\d+\.";
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex(VersionPattern);

            System.Text.RegularExpressions.Match match =
                regex.Match(version);

            if (!match.Success || match.Groups.Count < 2)
                return -1;

            System.Text.RegularExpressions.Group firstPart = match.Groups[1];
            // The group holds only digits, so Parse can fail only when the number exceeds the int
            // range.
            return int.Parse(firstPart.ToString());
        }

    }
}
