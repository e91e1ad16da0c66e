/*
 * Wraps one XmlDocument for building and reading the messages exchanged with the web service. To
 * build one, callers call CreateXml, add elements with AddtoXml and take the text with GetXml. To
 * read one, they call LoadXml with a reply and query it by XPath through LoadFromXml, GetSubXml
 * and CheckNode.
 */
using System;
using System.Xml;

namespace LanvaVex
{
    class XmlManager
    {
        private XmlDocument m_xmlDoc;

        public XmlManager()
        {
            m_xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in loaded text are not fetched.
            m_xmlDoc.XmlResolver = null;
        }

        public void LoadXml(string xmlstring)
        {
            m_xmlDoc.LoadXml(xmlstring);
        }

        public void CreateXml()
        {
            // Create the xml document container
            XmlDeclaration xmldecl;
            //Sezioni xmlstring
            XmlElement root;

            xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            root = m_xmlDoc.CreateElement("root");

            // DocumentElement is still null here, so InsertBefore appends the declaration and the
            // root element follows it.
            m_xmlDoc.InsertBefore(xmldecl, m_xmlDoc.DocumentElement);
            m_xmlDoc.AppendChild(root);
        }

        public string GetXml()
        {
            return m_xmlDoc.OuterXml;
        }

        /// <summary>
        /// Adds element new_node under basepath, first creating any missing ancestors. For basepath
        /// /root/a/b with only /root present, the loop calls AddtoXml("/root","a","") and then
        /// AddtoXml("/root/a","b",""). A new_node such as x/y nests y inside x. The text is set
        /// only when value is non-empty.
        /// </summary>
        public void AddtoXml(string basepath, string new_node, string value)
        {
            if (!CheckNode(basepath))
            {
                string curBasePath = "";
                string lastPath = "/";

                string[] aBasePath = basepath.Split('/');

                foreach (string path in aBasePath)
                {
                    if (path != "")
                    {
                        lastPath = curBasePath;
                        curBasePath = curBasePath + "/" + path;
                        if (!CheckNode(curBasePath))
                        {
                            AddtoXml(lastPath, path, "");
                        }
                    }
                }
            }

            XmlElement root = m_xmlDoc.DocumentElement;
            string[] nodelist = new_node.Split('/');
            string curNode = "";
            XmlElement elem = null;
            foreach (string n in nodelist)
            {
                if (n != "")
                {
                    elem = m_xmlDoc.CreateElement(n);
                    root.SelectSingleNode(basepath + curNode).AppendChild(elem);
                    curNode = curNode + "/" + n;
                }
            }

            if (value != "")
            {
                // The text node starts out holding the node name, and setting Value replaces it,
                // so only value reaches the document.
                XmlText text1 = m_xmlDoc.CreateTextNode(new_node);
                text1.Value = value;
                elem.AppendChild(text1);
            }
        }

        public string GetSubXml(string node, string Attribute, string AttributeValue)
        {
            // Picks a quote the value does not contain, so 300 gives [@c='300'] and a value with
            // an apostrophe is wrapped in double quotes.
            string quote = AttributeValue.Contains("'") ? "\"" : "'";
            string xpath = string.Format("{0}[@{1}={3}{2}{3}]", node, Attribute, AttributeValue, quote);
            XmlNode retval = m_xmlDoc.SelectSingleNode(xpath);

            if (retval == null)
            {
                return "";
            }
            else
            {
                return retval.OuterXml;
            }
        }
        /// <summary>
        /// Any failure, such as a missing node, an index past the end or a bad XPath, yields an
        /// empty string.
        /// </summary>
        public string LoadFromXml(string Nodo, int index)
        {
            try
            {
                return m_xmlDoc.SelectNodes(Nodo)[index].InnerText;
            }
            catch
            {
                return "";
            }
        }
        public bool CheckNode(string Nodo)
        {
            if (m_xmlDoc.SelectSingleNode(Nodo) == null)
            {
                return false; // il Nodo non c'è
            }
            else
            {
                return true; // il Nodo esiste
            }
        }
    }
}
