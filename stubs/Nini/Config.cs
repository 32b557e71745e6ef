// Stand-in for the Nini configuration library (Nini.Config), which no registry here serves;
// written from the project's calls. A config source holds named configs (sections) of string keys
// and values; XmlConfigSource really reads and writes Nini's XML file:
//   <Nini>
//     <Section Name="MainConfig">
//       <Key Name="ProductFeedback" Value="True" />
//     </Section>
//   </Nini>
// With AutoSave on, every Set saves the source to its file.
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Nini.Config
{
    /// <summary>
    /// Nini's IConfig also has Get, GetInt, GetKeys, Remove and more; this stub keeps only these
    /// members.
    /// </summary>
    public interface IConfig
    {
        string Name { get; }

        string GetString(string key, string defaultValue);

        bool GetBoolean(string key, bool defaultValue);

        void Set(string key, object value);
    }

    public class ConfigCollection : IEnumerable
    {
        private readonly List<IConfig> _configs = new();

        public IConfig? this[string name] => _configs.FirstOrDefault(c => c.Name == name);

        internal void Add(IConfig config)
        {
            if (this[config.Name] != null)
            {
                throw new ArgumentException($"A config named {config.Name} already exists");
            }

            _configs.Add(config);
        }

        public IEnumerator GetEnumerator() => _configs.GetEnumerator();
    }

    public class ConfigBase : IConfig
    {
        private readonly ConfigSourceBase _source;

        // Keys keep the order they were first set in, so a saved file lists them in that order.
        internal readonly List<KeyValuePair<string, string>> Keys = new();

        public ConfigBase(string name, ConfigSourceBase source)
        {
            Name = name;
            _source = source;
        }

        public string Name { get; }

        private string? Get(string key)
        {
            var index = Keys.FindIndex(k => k.Key == key);
            return index < 0 ? null : Keys[index].Value;
        }

        public string GetString(string key, string defaultValue) => Get(key) ?? defaultValue;

        public bool GetBoolean(string key, bool defaultValue)
        {
            var text = Get(key);
            if (text == null)
            {
                return defaultValue;
            }

            return bool.TryParse(text.Trim(), out var value)
                ? value
                : throw new ArgumentException($"Value of {key} is not a boolean: {text}");
        }

        public void Set(string key, object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            var index = Keys.FindIndex(k => k.Key == key);
            if (index < 0)
            {
                Keys.Add(new KeyValuePair<string, string>(key, text));
            }
            else
            {
                Keys[index] = new KeyValuePair<string, string>(key, text);
            }

            if (_source.AutoSave)
            {
                _source.Save();
            }
        }
    }

    public abstract class ConfigSourceBase
    {
        public ConfigCollection Configs { get; } = new();

        public bool AutoSave { get; set; }

        public IConfig AddConfig(string name)
        {
            var config = new ConfigBase(name, this);
            Configs.Add(config);
            return config;
        }

        public abstract void Save();
    }

    public class XmlConfigSource : ConfigSourceBase
    {
        private string? _savePath;

        /// <summary>An empty source; it has no file until Save(path) names one.</summary>
        public XmlConfigSource()
        {
        }

        /// <summary>Loads the file; a file that is not well-formed XML throws XmlException.</summary>
        public XmlConfigSource(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            if (document.DocumentElement?.Name != "Nini")
            {
                throw new ArgumentException("Did not find the root <Nini> element");
            }

            foreach (var section in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Section"))
            {
                var config = (ConfigBase)AddConfig(section.GetAttribute("Name"));
                foreach (var key in section.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Key"))
                {
                    config.Keys.Add(new KeyValuePair<string, string>(key.GetAttribute("Name"), key.GetAttribute("Value")));
                }
            }

            _savePath = path;
        }

        public override void Save()
        {
            if (_savePath == null)
            {
                throw new InvalidOperationException("The source has no file to save to; call Save(path) first");
            }

            var document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            var root = document.AppendChild(document.CreateElement("Nini"))!;
            foreach (ConfigBase config in Configs)
            {
                var section = document.CreateElement("Section");
                section.SetAttribute("Name", config.Name);
                foreach (var pair in config.Keys)
                {
                    var key = document.CreateElement("Key");
                    key.SetAttribute("Name", pair.Key);
                    key.SetAttribute("Value", pair.Value);
                    section.AppendChild(key);
                }

                root.AppendChild(section);
            }

            document.Save(_savePath);
        }

        public void Save(string path)
        {
            _savePath = path;
            Save();
        }
    }
}
