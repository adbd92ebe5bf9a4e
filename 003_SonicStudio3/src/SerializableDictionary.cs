/*
 * Lets a Dictionary round-trip through XmlSerializer by implementing IXmlSerializable itself.
 * WriteXml puts every entry inside one DeviceSettings element, as a DeviceName element holding the
 * serialized key followed by an AudioSettings element holding the serialized value. ReadXml
 * expects exactly that layout and adds each pair in document order. Keys and values go through
 * XmlSerializer instances built for TKey and TValue.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue>
   : Dictionary<TKey, TValue>, IXmlSerializable
{
   #region IXmlSerializable Members
   public XmlSchema GetSchema() {
      return null;
   }

   public void ReadXml(XmlReader reader) {

      XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
      XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

      // The empty check must come before Read, which moves past the wrapper element; for an empty
      // wrapper nothing else follows to consume.
      bool wasEmpty = reader.IsEmptyElement;
      reader.Read();

      if (wasEmpty)
         return;
      bool wasEmptySettings = reader.IsEmptyElement;
      reader.ReadStartElement("DeviceSettings");

      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
         reader.ReadStartElement("DeviceName");

         TKey key = (TKey)keySerializer.Deserialize(reader);

         reader.ReadEndElement();

         reader.ReadStartElement("AudioSettings");

         TValue value = (TValue)valueSerializer.Deserialize(reader);

         reader.ReadEndElement();

         // Add throws if the XML repeats a key, and entries present before reading are kept.
         this.Add(key, value);

         //Move to the next element to avoid holding previous element as the last reader tab
         reader.MoveToContent();
      }
      reader.ReadEndElement();
      // the wrapper element's own end tag, when the one above closed DeviceSettings
      if (!wasEmptySettings)
         reader.ReadEndElement();
   }

   public void WriteXml(XmlWriter writer) {
      XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
      XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

      writer.WriteStartElement("DeviceSettings");
      foreach (TKey key in this.Keys)
      {
         writer.WriteStartElement("DeviceName");
         keySerializer.Serialize(writer, key);
         writer.WriteEndElement();

         writer.WriteStartElement("AudioSettings");
         TValue value = this[key];
         valueSerializer.Serialize(writer, value);
         writer.WriteEndElement();
      }
      writer.WriteEndElement();
   }
   #endregion
}
