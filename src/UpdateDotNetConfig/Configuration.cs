using System.Xml;

namespace UpdateDotNetConfig
{
    /// <summary>
    /// Represents the .NET Framwework configuration files.
    /// </summary>
    class Configuration
    {
        /// <summary>
        /// Set only by the path constructor; every other member requires an instance built that
        /// way.
        /// </summary>
        private  XmlDocument xmlDoc;

        /// <summary>
        /// Save writes back to this same path, overwriting the file that was loaded.
        /// </summary>
        private string machineConfig;

        /// <summary>
        /// Creates a new instance of the Configurations class.
        /// </summary>
        public Configuration()
        {
        }

        /// <summary>
        /// Creates a new instance of the Configurations class and loads an XML file.
        /// </summary>
        /// <param name="machineConfig">The machine.config file to load.</param>
        public Configuration(string machineConfig)
        {
            xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            this.machineConfig = machineConfig;
            xmlDoc.Load(machineConfig);
        }

        /// <summary>
        /// Determines whether a certain entry is available.
        /// </summary>
        /// <param name="xpath">The XPath to the element.</param>
        /// <param name="name">The name of the element </param>
        public bool findEntry(string xpath, string name)
        {
            XmlNodeList list = xmlDoc.SelectNodes(xpath);
            XmlNodeList childNodes;

            // Only the first node matched by the XPath is searched; with no match the entry counts
            // as absent.
            if (list.Count > 0)
                childNodes = list.Item(0).ChildNodes;
            else
                return false;

            foreach (XmlNode element in childNodes)
            {
                XmlAttributeCollection attributes = element.Attributes;
                // Comment and text children have null Attributes, hence the null test in the loop
                // condition.
                for (int nextAttribI = 0; attributes != null && nextAttribI < attributes.Count; nextAttribI++)
                {
                    // Matches on the name attribute alone, by exact case-sensitive comparison;
                    // other attributes are ignored.
                    if (attributes[nextAttribI].Name == "name")
                    {
                        if (attributes[nextAttribI].Value == name)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void CreateElement(string elementToCreate, string parentElement, string parentXPath)
        {
            XmlNodeList nodeList; //to hold the xpath location
            XmlNode root; //we want to first put the node into the xml document

            //Get the parent XPath of parent element.
            nodeList = xmlDoc.SelectNodes(parentXPath);
            // Precondition: parentXPath must match at least one node, otherwise root is null when
            // appending. Only the first match receives the new element.
            root = nodeList.Item(0);

            XmlNode element = xmlDoc.CreateNode(XmlNodeType.Element, elementToCreate, "");
            //create the element

            root.AppendChild(element);
            //add this element 

        }

        public bool DoesPathExist(string xpath)
        {
            XmlNodeList xlist = xmlDoc.SelectNodes(xpath);

            if (xlist.Count > 0)
                return true;
            else
                return false;
        }

        public void AddNode(string xpath, XmlNode insertNode)
        {
            XmlNodeList xlist = xmlDoc.SelectNodes(xpath);
            XmlNode parent = xlist.Item(0);

            // ImportNode is needed because the node belongs to another XmlDocument; with deep set
            // to false it copies the element and its attributes but none of its child nodes.
            parent.AppendChild(xmlDoc.ImportNode(insertNode, false));
        }

        public void RemoveNode(string xpath, XmlNode node)
        {
            // Precondition: an entry with the node's name must exist, as checked by findEntry,
            // since findNode returns null otherwise.
            XmlNode entry = findNode(xpath, node);
            entry.ParentNode.RemoveChild(entry);
        }

        public void ReplaceNode(string xpath, XmlNode node)
        {
            XmlNode entry = findNode(xpath, node);
            entry.ParentNode.ReplaceChild(xmlDoc.ImportNode(node, false), entry);
        }

        /// <summary>
        /// Finds the entry under the XPath whose name is that of the given node.
        /// </summary>
        private XmlNode findNode(string xpath, XmlNode node)
        {
            // The given node must carry a name attribute; its value is the lookup key.
            string name = node.Attributes["name"].Value;
            // As in findEntry, only children of the first XPath match are searched, and the first
            // child with that name is returned.
            foreach (XmlNode element in xmlDoc.SelectNodes(xpath).Item(0).ChildNodes)
            {
                if (element.Attributes != null && element.Attributes["name"] != null && element.Attributes["name"].Value == name)
                    return element;
            }
            return null;
        }

        public void Save()
        {
            xmlDoc.Save(machineConfig);
        }
    }
}
