/*
 * Reads an XML configuration file into a tree of sections. Load parses the file and makes a root
 * section named after the document element with an empty path. Read then walks the child elements
 * recursively: a "section" element becomes a subsection, and every other element becomes a
 * parameter. Subsections and parameters are kept in dictionaries keyed by name. A repeated section
 * name replaces the earlier subsection whole. A repeated parameter name reuses the existing
 * parameter, so the last value wins and its attributes merge, with later attributes winning by
 * name.
 */
using System.Collections.Generic;
using System.Xml;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A named section of the configuration: its parameters, its subsections and, for a stored
    /// content, its data.
    /// </summary>
    public class ConfigurationSection
    {
        /// <summary>
        /// Keyed by the subsection's Name; SetSubsection overwrites an entry with the same name
        /// instead of throwing.
        /// </summary>
        private readonly Dictionary<string, ConfigurationSection> _subsections = new Dictionary<string, ConfigurationSection>();
        private readonly ConfigurationParametersDictionary _parameters = new ConfigurationParametersDictionary();

        public ConfigurationSection(string name, string path, ConfigurationSection parent)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        /// <summary>
        /// Load never sets this, so sections read from a file keep it null unless a caller assigns
        /// it.
        /// </summary>
        public ConfigurationData ConfigurationData { get; set; }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's changes alter this
        /// section.
        /// </summary>
        public Dictionary<string, ConfigurationSection> GetSubsections()
        {
            return _subsections;
        }

        public ConfigurationSection GetSubsection(string name)
        {
            ConfigurationSection section;
            // A missing name gives null; a null name makes TryGetValue throw
            // ArgumentNullException.
            return _subsections.TryGetValue(name, out section) ? section : null;
        }

        public void SetSubsection(ConfigurationSection section)
        {
            _subsections[section.Name] = section;
        }

        public ConfigurationParametersDictionary GetParameters()
        {
            return _parameters;
        }

        public ConfigurationParameter GetParameter(string name)
        {
            ConfigurationParameter parameter;
            return _parameters.TryGetValue(name, out parameter) ? parameter : null;
        }

        public void SetParameterValue(string name, string value)
        {
            // When the parameter already exists, only its Value changes and its earlier attributes
            // stay.
            GetOrAddParameter(name).Value = value;
        }

        public void SetParameterAttributeValue(string name, string attributeName, string value)
        {
            // If no parameter has this name, one is created first with a null Value.
            GetOrAddParameter(name).Attributes[attributeName] = new ConfigurationAttribute(attributeName, value);
        }

        public void DeleteParameter(string name)
        {
            // Removing a name that is not present does nothing and raises no error.
            _parameters.Remove(name);
        }

        private ConfigurationParameter GetOrAddParameter(string name)
        {
            // Creation goes through here, so both setters share one parameter object per name.
            ConfigurationParameter parameter = GetParameter(name);
            if (parameter == null)
            {
                parameter = new ConfigurationParameter(name);
                _parameters[name] = parameter;
            }
            return parameter;
        }

        /// <summary>
        /// Reads a configuration file: a "section" element is a subsection named by its "name" attribute;
        /// any other element is a parameter named by its "name" attribute, with the element's text as value
        /// and every other attribute as a parameter attribute.
        /// </summary>
        internal static ConfigurationSection Load(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // A missing file or malformed XML throws from XmlDocument.Load, and nothing here
            // catches it.
            document.Load(fileName);
            // The empty root path makes first-level paths start with "/".
            ConfigurationSection root = new ConfigurationSection(document.DocumentElement.Name, "", null);
            Read(root, document.DocumentElement);
            return root;
        }

        private static void Read(ConfigurationSection section, XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                // Comments, whitespace and text nodes are not elements, so they are skipped.
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }

                // GetAttribute returns an empty string when the attribute is absent, so an unnamed
                // element is keyed by that empty string.
                string name = child.GetAttribute("name");
                if (child.Name == "section")
                {
                    // Paths chain from the parent, so a "Labels" section under the root gets
                    // "/Labels", and an "Inner" section inside it gets "/Labels/Inner".
                    ConfigurationSection subsection = new ConfigurationSection(name, section.Path + "/" + name, section);
                    section.SetSubsection(subsection);
                    Read(subsection, child);
                    continue;
                }

                // InnerText joins the text of every descendant, so text in child elements of a
                // parameter becomes part of its value.
                section.SetParameterValue(name, child.InnerText);
                foreach (XmlAttribute attribute in child.Attributes)
                {
                    // The "name" attribute identifies the parameter, so it is not stored again as
                    // one of its attributes.
                    if (attribute.Name != "name")
                    {
                        section.SetParameterAttributeValue(name, attribute.Name, attribute.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The parameters of a section, by name.
    /// </summary>
    public class ConfigurationParametersDictionary : Dictionary<string, ConfigurationParameter>
    {
    }

    /// <summary>
    /// A named value of a section, with named attributes.
    /// </summary>
    public class ConfigurationParameter
    {
        /// <summary>
        /// Keyed by attribute name; SetParameterAttributeValue replaces an entry with the same
        /// name.
        /// </summary>
        internal readonly Dictionary<string, ConfigurationAttribute> Attributes = new Dictionary<string, ConfigurationAttribute>();

        internal ConfigurationParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Value { get; internal set; }

        public ConfigurationAttribute GetAttribute(string name)
        {
            ConfigurationAttribute attribute;
            return Attributes.TryGetValue(name, out attribute) ? attribute : null;
        }

        public string GetAttributeValue(string name)
        {
            ConfigurationAttribute attribute = GetAttribute(name);
            // Returns null both when the attribute is missing and when its stored value is null.
            return attribute == null ? null : attribute.Value;
        }
    }

    /// <summary>
    /// A named attribute of a parameter.
    /// </summary>
    public class ConfigurationAttribute
    {
        public ConfigurationAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
