/*
 * Wraps XmlSerializer to turn objects into XML bytes, streams, files or strings and back, building
 * a new serializer for the given type on every call. The string form drops the XML declaration and
 * the xsi/xsd namespace attributes; DeserializeFromStr puts the namespaces back for FixedList and
 * rewrites decimal tag names before parsing. Instance hands out one shared, lazily created object
 * that keeps no per-call state.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 该类描述了XML序列化及反序列化在“框架中的一个实现”。使用此类可以序列化及反序列化具有特定要求的对像
    /// 具体要求,有幸查询相应的.net SDK。
    /// </summary>
    public class XmlSerial
    {
        /// <summary>
        /// Exact attribute text written on the root element; SerializeToStr removes it and
        /// DeserializeFromStr reinserts it.
        /// </summary>
        private const string xmlns = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""; 
        private static XmlSerial _instance;

        public MemoryStream SerializeMS(object obj)
        {
            MemoryStream myMS = new MemoryStream();
            GetSerializer(obj.GetType()).Serialize(myMS, obj);
            // Rewound so the caller reads the XML from the start; the caller owns and disposes the
            // stream.
            myMS.Position = 0;
            return myMS;
        }

        public byte[] Serialize(object obj)
        {
            MemoryStream myMS = new MemoryStream();
            GetSerializer(obj.GetType()).Serialize(myMS, obj);
            byte[] bts = myMS.ToArray();
            myMS.Close();
            return bts;
        }

        public void Serialize(object obj, string fullPath)
        {
            // Overwrites any existing file at fullPath.
            TextWriter textWriter = new StreamWriter(fullPath);
            GetSerializer(obj.GetType()).Serialize(textWriter, obj);
            textWriter.Close();
        }

        public string SerializeToStr(object obj)
        {
            StringWriter myWriter = new StringWriter(); 
            XmlSerializer mySerializer = new XmlSerializer(obj.GetType());
            mySerializer.Serialize(myWriter, obj);
            StringBuilder strb = myWriter.GetStringBuilder();
            myWriter.Close();

            // A StringWriter reports UTF-16, so this exact declaration plus Environment.NewLine is
            // what gets stripped.
            strb.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, "");
            strb.Replace(xmlns, "");
            return strb.ToString();
        }

        public object DeserializeFromStr(string str, Type type)
        {
            if (type.FullName == "Normetro.Frame.Common.FixedList")//特殊处理
                str = str.Insert(type.Name.Length + 1, xmlns);
            //负点解析问题,特殊处理   ,后面的decimal>要改为string>
            str = str.Replace("decimal>", "string>");
            using (XmlTextReader textReader = new XmlTextReader(new StringReader(str)))
            {
                // No resolver, so external DTDs or entities are never fetched.
                textReader.XmlResolver = null;
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(type);
                    return deserializer.Deserialize(textReader);
                }
                catch (Exception err)  
                {                   
                    err.ToString();
                    // Any failure yields a default instance, which needs a public parameterless
                    // constructor; the error itself is dropped.
                    return Activator.CreateInstance(type);
                }
            }
        }

        public object Deserialize(byte[] stream, Type type)
        {
            MemoryStream ms = new MemoryStream(stream);
            object obj = GetSerializer(type).Deserialize(ms);
            ms.Close();
            return obj;
        }

        public object Deserialize(string fullPath, Type type)
        {
            XmlTextReader textReader = new XmlTextReader(fullPath);
            textReader.XmlResolver = null;
            object obj = GetSerializer(type).Deserialize(textReader);
            textReader.Close();
            return obj;
        }

        private XmlSerializer GetSerializer(Type type)
        {
            return new XmlSerializer(type);

        }

        public static XmlSerial Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new XmlSerial();
                return _instance;
            }
        }
    }
}
