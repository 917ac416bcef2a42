/*
 * Saves model objects to an XML project file and reads them back as flat records. save picks the
 * roots and write emits each object before recursing into its children, so a parent always appears
 * before its descendants. read returns every Object element in file order with the text of its
 * properties. The text goes to a temporary file first, so a failed write leaves the existing
 * project file untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using telrara.Buses;
using telrara.Info;
using telrara.Objects;

namespace telrara.Project
{
    /// <summary>
    /// The project file: an XML list of the model's objects in tree order (parents first), each
    /// with its class, id, parent id and the text form of its serialisable properties. Objects of
    /// NotSerializingClass classes are left out together with their subtrees.
    /// </summary>
    public static class CProjectFile
    {
        /// <summary>
        /// Written as the root element's Version attribute; read does not compare it.
        /// </summary>
        public const int Version = 1;

        /// <summary> One saved object. </summary>
        public class Record
        {
            public string ClassName;
            public string Id;
            public string ParentId;
            public List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
        }

        public static void save(IEnumerable<IObject> objects, string fileName)
        {
            var all = objects.ToList();
            // A root is an object with no parent or whose parent is not in the list; the other
            // listed objects are reached through their ancestors' recursion.
            var roots = all.Where(o => o.getParent() == null || !all.Contains(o.getParent()));
            // No byte-order mark; Entitize writes line breaks as character references so that
            // property text with newlines reads back unchanged.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
            var tempFileName = fileName + ".tmp";
            using (var writer = XmlWriter.Create(tempFileName, settings))
            {
                writer.WriteStartElement("Project");
                writer.WriteAttributeString("Version", Version.ToString());
                foreach (var root in roots)
                    write(writer, root);
                writer.WriteEndElement();
            }
            // File.Move throws when the target exists, so the old file is deleted first.
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.Move(tempFileName, fileName);
        }

        private static void write(XmlWriter writer, IObject obj)
        {
            // Returning before the recursion below also leaves out the object's whole subtree.
            if (!NotSerializingClassAttribute.isSerializableType(obj.GetType()))
                return;
            writer.WriteStartElement("Object");
            writer.WriteAttributeString("Class", obj.GetType().Name);
            writer.WriteAttributeString("Id", obj.getId());
            // A root gets an empty Parent, which read returns as ParentId "".
            writer.WriteAttributeString("Parent", obj.getParent()?.getId() ?? string.Empty);
            foreach (var property in obj.getProperties().Where(p => p.IsSerializable))
            {
                string text;
                try
                {
                    // A null text is saved as empty; a property whose toText throws is logged and
                    // skipped, while its siblings are still saved.
                    text = property.toText() ?? string.Empty;
                }
                catch (Exception ex)
                {
                    LogBus.addRecord(MessagePriority.Warning, string.Format("{0}: {1} not saved: {2}", obj.getName(), property.Name, ex.Message));
                    continue;
                }
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Name", property.Name);
                writer.WriteString(text);
                writer.WriteEndElement();
            }
            // The element is closed before the children are written, so Object elements are flat
            // siblings linked only by Parent.
            writer.WriteEndElement();
            foreach (var child in obj.getChildsCast<IObject>())
                write(writer, child);
        }

        public static List<Record> read(string fileName)
        {
            var records = new List<Record>();
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(fileName);
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Object"))
            {
                var record = new Record
                {
                    ClassName = element.GetAttribute("Class"),
                    Id = element.GetAttribute("Id"),
                    ParentId = element.GetAttribute("Parent")
                };
                // An element with no Name attribute gives an empty key.
                foreach (XmlElement property in element.GetElementsByTagName("Property"))
                    record.Properties.Add(new KeyValuePair<string, string>(property.GetAttribute("Name"), property.InnerText));
                records.Add(record);
            }
            return records;
        }
    }
}
