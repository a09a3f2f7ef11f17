/*
 * Static language state shared by the plug-in: the current plug-in and translation, the data
 * folder that holds .lang files, and the one string dictionary every form reads captions from. A
 * language file is the XML form of a Translator, holding name/text pairs in Sencences. Init copies
 * a file's pairs into the dictionary, and Serialize writes the dictionary back out. Readers return
 * empty results or null instead of throwing when files are missing or unreadable.
 */
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MitaRex.GUI
{
    public static class TranslatorSession
    {
        /// <summary>
        /// Gets the assembly that holds the translated forms.
        /// </summary>
        /// <value>The assembly that holds the translated forms.</value>
        public static Assembly CurrentAssembly
        {
            get
            {
                // Resolved from the type that defines the form base class, so reflection over
                // forms scans that assembly.
                return Assembly.GetAssembly(typeof(S3dFrmLanguage));
            }
        }

        /// <summary>
        /// Gets the location of the currently executing assembly.
        /// </summary>
        /// <value>The location of the currently executing assembly.</value>
        public static string CurrentAssemblyLocation
        {
            get
            {
                if (CurrentAssembly == null)
                    return null;
                return Path.GetDirectoryName(CurrentAssembly.Location);
            }
        }


        /// <summary>
        /// Has to be set before _DATA_PATH, GetFileName or any settings access. S3dFrmLanguage's
        /// plug-in constructor assigns it.
        /// </summary>
        public static PlugIn CurrentPlugin { get; set; }


        public static Translator CurrentTranslation { get; set; }


        /// <summary>
        /// A folder named after the plug-in inside a fixed subfolder of the user's Personal folder,
        /// created on first access. Any failure, including a null CurrentPlugin, yields an empty
        /// string, which makes GetTranslations return an empty array.
        /// </summary>
        public static string _DATA_PATH
        {
            get
            {
                try
                {
                    string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Norviren.net", CurrentPlugin.Name);
                    if (!Directory.Exists(_path))
                        Directory.CreateDirectory(_path);
                    return _path;
                }
                catch { }
                return String.Empty;
            }
        }


        /// <summary>
        /// Loads every *.lang file in the data folder and skips files that fail to parse. The order
        /// follows Directory.GetFiles.
        /// </summary>
        public static Translator[] GetTranslations()
        {
            List<Translator> items = new List<Translator>();
            try
            {
                foreach (var file in Directory.GetFiles(_DATA_PATH, "*.lang"))
                {
                    Translator _translator = GetTranslator(file);
                    if (_translator != null)
                        items.Add(_translator);
                }
            }
            catch { }

            return items.ToArray();
        }


        /// <summary>
        /// Builds "&lt;plug-in name&gt;-&lt;code&gt;.lang", for example "Sieve-EN.lang" for a
        /// plug-in named Sieve.
        /// </summary>
        public static string GetFileName(string Lang)
        {
            return $"{CurrentPlugin.Name}-{Lang}.lang";
        }

        public static Translator GetTranslator(string Filename)
        {
            try
            {
                // A missing file returns null.
                if (File.Exists(Filename))
                {
                    XmlSerializer xmlserializer = new XmlSerializer(typeof(Translator));
                    string f = File.ReadAllText(Filename, Encoding.UTF8);
                    byte[] byteArray = Encoding.UTF8.GetBytes(f);
                    // DTD processing is prohibited and no resolver is set, so a file with a
                    // DOCTYPE fails to load and returns null, like any other read or parse error.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(byteArray), settings))
                    {
                        return xmlserializer.Deserialize(reader) as Translator;
                    }
                }
            }
            catch { return null; }
            return null;
        }

        /// <summary>
        /// Adds or overwrites, so the last value given for a name wins.
        /// </summary>
        public static void AddString(string Name, string Value)
        {
            if (!Language.ContainsKey(Name))
                Language.Add(Name, Value);
            else
                Language[Name] = Value;
        }

        /// <summary>
        /// Returns null for unknown names.
        /// </summary>
        public static string GetTranslation(string Name)
        {
            Language.TryGetValue(Name, out string Value);
            return Value;
        }

        /// <summary>
        /// One dictionary serves all forms. Translator.Init replaces the whole instance, so callers
        /// should read it through this property rather than keep a reference to it.
        /// </summary>
        public static Dictionary<string, string> Language { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// One name/text pair. Name is written as an XML attribute and Text as a child element.
    /// </summary>
    public class TranslateControl
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        public string Text { get; set; }

        public TranslateControl() { }
    }

    public class Translator
    {
        /// <summary>
        /// Returning LangName makes a ComboBox holding Translator objects show the language names.
        /// </summary>
        public override string ToString()
        {
            return LangName;
        }

        public string LangShort { get; set; }
        public string LangName { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor before reading, so a file without LangShort or
        /// LangName keeps EN/English.
        /// </summary>
        public Translator() { this.LangShort = "EN"; this.LangName = "English"; }

        public TranslateControl[] Sencences { get; set; }

        /// <summary>
        /// Replaces the shared dictionary with this translation's pairs. A name repeated in the
        /// file keeps its last text.
        /// </summary>
        public void Init()
        {
            TranslatorSession.Language = new Dictionary<string, string>();
            foreach (TranslateControl tc in Sencences)
            {
                if (!TranslatorSession.Language.ContainsKey(tc.Name))
                    TranslatorSession.Language.Add(tc.Name, tc.Text);
                else
                    TranslatorSession.Language[tc.Name] = tc.Text;
            }
        }

        /// <summary>
        /// Copies the shared dictionary into Sencences and then writes this object as XML,
        /// overwriting Filename.
        /// </summary>
        public void Serialize(string Filename)
        {
            List<TranslateControl> Controls = new List<TranslateControl>();
            foreach (var kv in TranslatorSession.Language)
            {
                Controls.Add(new TranslateControl()
                {
                    Name = kv.Key,
                    Text = kv.Value
                });
            }
            this.Sencences = Controls.ToArray();
            
           
            XmlSerializer xmlserializer = new XmlSerializer(typeof(Translator));
            // Utf8StringWriter makes the XML declaration say utf-8, whereas a plain StringWriter
            // reports UTF-16. File.WriteAllText then stores the text as UTF-8.
            using (StringWriter textWriter = new Utf8StringWriter())
            {
                xmlserializer.Serialize(textWriter, this);
                String currentData = textWriter.ToString();
                File.WriteAllText(Filename, currentData);
            }
        }
    }
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
