/*
 * Turns objects into bytes, streams, files or Base64 text and back, always through the IFormatter
 * that a subclass stores in the protected formatter field. Every method reaches that formatter
 * through the virtual Formatter property, so a derived class must assign formatter or override
 * Formatter before any call; otherwise each call throws NullReferenceException. The string methods
 * are thin wrappers: SerializeToStr Base64-encodes what Serialize(object) returns, and
 * DeserializeFromStr decodes the text and passes the bytes to Deserialize(byte[], Type).
 */
#region << NameSpaces >>

using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

#endregion

namespace Normetro.Frame.Common
{
    /// <summary>
    /// Domain对象序列化抽象类
    /// </summary>
    public abstract class CommonSerializer
    {
        /// <summary>
        /// 序列化和反序列化方法的格式化实例
        /// </summary>
        protected IFormatter formatter;

        /// <summary>
        /// 序列化和反序列化方法的格式化实例
        /// </summary>
        public virtual IFormatter Formatter
        {
            get { return formatter; }
        }

        #region 序列化方法

        /// <summary>
        /// 序列化为MemoryStream
        /// </summary>
        /// <param name="obj">需要序列化的对象</param>
        /// <returns>返回序列化后的MemoryStream</returns>
        public virtual MemoryStream SerializeMS(object obj)
        {
            MemoryStream stream = new MemoryStream();
            Formatter.Serialize(stream, obj);
            // Rewinds the stream so the caller can read the serialized bytes from the start
            // without seeking first. The stream is left open and the caller owns it.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// 序列化为二进制数组
        /// </summary>
        /// <param name="obj">需要序列化的对象</param>
        /// <returns>返回序列化后的byte[]</returns>
        public virtual byte[] Serialize(object obj)
        {
            MemoryStream stream = new MemoryStream();
            Formatter.Serialize(stream, obj);
            // ToArray copies only the bytes actually written, not the stream's whole internal
            // buffer.
            byte[] bytes = stream.ToArray();
            stream.Close();
            stream = null;
            return bytes;
        }

        /// <summary>
        /// 把对象序列化成二进制保存到指定路径
        /// </summary>
        /// <param name="fullPath">文件的路径及名称</param>
        /// <param name="obj">需要序列化的对象</param>        
        public virtual void Serialize(object obj, string fullPath)
        {
            // FileMode.Create overwrites and truncates any file already at fullPath.
            FileStream stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
            Formatter.Serialize(stream, obj);
            stream.Close();
            stream = null;
        }

        /// <summary>
        /// 将对象序列化为字符窜
        /// </summary>
        /// <param name="obj">需要序列化的对象</param>
        /// <returns></returns>
        public virtual string SerializeToStr(object obj)
        {
            return Convert.ToBase64String(Serialize(obj));
        }

        /// <summary>
        /// 将以已序列化的字符窜反序列化
        /// </summary>
        /// <param name="str"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual object DeserializeFromStr(string str, Type type)
        {
            // Throws FormatException if str is not valid Base64, before the formatter runs.
            byte[] bytes = Convert.FromBase64String(str);
            return Deserialize(bytes, type);
        }

        #endregion

        #region 反序列化方法

        /// <summary>
        /// 将已序列化的对象解析成对象(使用Deserialize时效率不如直接cast，引用其他dll时容易报加载类型出错的错误，请谨慎)
        /// </summary>
        /// <param name="stream">二进制对象</param>
        /// <returns>返回解析后的对象</returns>   
        public virtual object Deserialize(byte[] stream, Type type)
        {
            MemoryStream ms = new MemoryStream(stream);
            // Reads from the start of the array. What comes back is whatever object graph the
            // formatter rebuilds from the data, and the caller casts it.
            object objResult = Formatter.Deserialize(ms);
            ms.Close();
            return objResult;
        }

        /// <summary>
        /// 从指定路径将二进制文件反序列化成对象
        /// </summary>
        /// <param name="fullPath">要反序列化的文件路径和名称</param>
        /// <returns> 返回反序列化后的对象</returns>     
        public virtual object Deserialize(string fullPath, Type type)
        {
            // FileMode.Open requires the file to exist, so a missing path throws before the
            // formatter reads anything.
            FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
            object objResult = Formatter.Deserialize(stream);
            stream.Close();
            return objResult;
        }

        #endregion
    }
}
