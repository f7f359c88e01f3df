using System;
using System.Xml;

namespace UpdateDotNetConfig
{
    /// <summary>
    /// This class applies changes to all machine.config files containing
    /// .NET Framework major version 2 or later.
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// Finds all machine.config files corresponding to .NET
        /// framework version 2 or later and applies changes.
        /// </summary>
        /// <param name="fragmentsPath">The path to the fragments.</param>
        public void ProcessFragments(String fragmentsPath, string action)
        {
            // The parameterless constructor loads no file; only FindMachineConfig is used from
            // this instance.
            Configurations configurations = new Configurations();

            //Find machine.configs
            System.Collections.ArrayList configs = configurations.FindMachineConfig();

            //Get fragments
            string[] fragmentFiles = System.IO.Directory.GetFiles(fragmentsPath);

            // Process each fragment
            foreach (string fragmentFile in fragmentFiles)
            {
                if (fragmentFile == null)
                    return;

                Fragment fragment = new Fragment(fragmentFile);
                // getXPath must run before getFragmentNodes, which selects nodes with the path it
                // computes.
                string xpath = fragment.getXPath();
                XmlNodeList nodes = fragment.getFragmentNodes();

                // Add fragment to each machine.config
                foreach (XmlNode fragmentNode in nodes)
                {
                    XmlAttributeCollection attributes = fragmentNode.Attributes;
                    // Every fragment entry must have a name attribute, because nameAttribute.Value
                    // is read unconditionally below.
                    XmlAttribute nameAttribute = (XmlAttribute)attributes.GetNamedItem("name");
                    // Each config is reloaded and saved once per fragment entry, so earlier edits
                    // are on disk before the next load.
                    foreach (Object oConfig in configs)
                    {
                        //Get configuration file
                        Configuration configuration = new Configuration((string)oConfig);

                        String parentPath = null;
                        // For add, each missing level of the fragment path is created under the
                        // level above it. The loop starts at 1 because the root element is assumed
                        // present. Going in order guarantees each parent exists before its child
                        // is created.
                        for (int i = 1; action == "add" && i < fragment.getPathCount(); i++)
                        {
                            parentPath = fragment.getPath(i);
                            if (!configuration.DoesPathExist(parentPath))
                            {
                                configuration.CreateElement(fragment.getElement(i), fragment.getElement(i - 1), fragment.getPath(i - 1));
                            }
                        }


                        //Check if fragment already exists
                        bool fragmentExists = configuration.findEntry(xpath, nameAttribute.Value);

                        // Add applies only when no entry of that name exists, remove and replace
                        // only when one does, so repeating a run gives the same result.
                        if (action == "add" && !fragmentExists)
                        {
                            //Add fragment to config file
                            configuration.AddNode(xpath, fragmentNode);
                        }
                        else if (action == "remove" && fragmentExists)
                            configuration.RemoveNode(xpath, fragmentNode);
                        else if (action == "replace" && fragmentExists)
                            configuration.ReplaceNode(xpath, fragmentNode);

                        //Save configuration
                        configuration.Save();
                    }
                }
            }
        }
    }
}
