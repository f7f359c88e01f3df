/*
 * Reads a fragment XML file and follows the first child of each element down from the root,
 * stopping at an element whose first child is missing or is named add. Each element name and its
 * slash-joined path so far are stored at the same index, so getElement(i) and getPath(i) describe
 * one level, with index 0 the root. getXPath must run before getFragmentNodes, because path stays
 * empty until findXPath fills it.
 */
using System.Xml;

namespace UpdateDotNetConfig
{
    class Fragment
    {
        public string getElement(int index)
        {
            return (string)elements[index];
        }

        public string getPath(int index)
        {
            return (string)paths[index];
        }

        public int getPathCount()
        {
            return paths.Count;
        }

        private XmlDocument fragmentXML = new XmlDocument();
        private string path = "";
        private System.Collections.ArrayList elements = new System.Collections.ArrayList();
        private System.Collections.ArrayList paths = new System.Collections.ArrayList();

        public Fragment(string filepath)
        {
            fragmentXML.XmlResolver = null;
            fragmentXML.Load(filepath);
        }

        public string getXPath()
        {
            findXPath();
            return path;
        }

        public void findXPath()
        {
            path = "";

            XmlElement root = fragmentXML.DocumentElement;
            findChildren(root);
        }

        public XmlNodeList getFragmentNodes()
        {
            XmlNodeList xlist = fragmentXML.SelectNodes(path);
            return xlist.Item(0).ChildNodes;
        }

        /// <summary>
        /// For a fragment configuration/system.data/DbProviderFactories/add, the recorded paths are
        /// configuration, configuration/system.data and
        /// configuration/system.data/DbProviderFactories, and the last one is kept in path.
        /// </summary>
        private void findChildren(XmlElement element)
        {
            path += element.Name;
            elements.Add(element.Name);
            paths.Add(path);

            XmlNodeList children = element.ChildNodes;
            XmlNode firstChild = children.Item(0);

            if (firstChild == null || firstChild.Name == "add") 
                return;

            path += "/";
            findChildren((XmlElement)children.Item(0));
        }
    }
}
