/*
 * Serializes objects of type T to XML, writing to a stream, a byte array or a file, and reads them
 * back from the same kinds of source. Every overload goes through the stream-based core method.
 * Objects that implement this code's ISerializable are told before and after serialization, and
 * again after deserialization, so they can prepare or rebuild their state.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ObveNor
{
    public static class XmlHelper
    {
        public static void Serialize<T>(T obj, Stream stream)
        {
            // Objects that do not implement the interface are serialized without either callback.
            var ser = obj as ISerializable;
            ser?.BeforeSerialization();
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(stream, obj);
            }
            finally
            {
                // Runs even if Serialize throws, so obj never keeps the state set by
                // BeforeSerialization.
                ser?.AfterSerialization();
            }
        }

        public static Byte[] Serialize<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                Serialize<T>(obj, ms);
                // ToArray is called after the whole object has been written, and it still works on
                // the stream before the using block disposes it.
                return ms.ToArray();
            }
        }

        public static void Serialize<T>(T obj, string fileName)
        {
            using (var file = File.Create(fileName))
            {
                Serialize<T>(obj, file);
            }
        }

        public static void Serialize<T>(T obj, string fileName, int bufferSize, FileOptions fileOptions)
        {
            using (var file = File.Create(fileName, bufferSize, fileOptions))
            {
                Serialize<T>(obj, file);
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var obj = (T)xmlSerializer.Deserialize(stream);
            var ser = obj as ISerializable;
            // The hook runs only after the whole object graph has been read, so the object can
            // rebuild derived state from complete data.
            ser?.AfterDeserialization();
            return obj;
        }

        public static T Deserialize<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                return Deserialize<T>(ms);
            }
        }

        /// <summary>
        /// Only the bytes from offset up to offset + length are parsed, which lets a caller read
        /// XML embedded in a larger buffer.
        /// </summary>
        public static T Deserialize<T>(byte[] data, int offset, int length)
        {
            using (var ms = new MemoryStream(data, offset, length))
            {
                return Deserialize<T>(ms);
            }
        }

        public static T Deserialize<T>(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                return Deserialize<T>(file);
            }
        }
    }
}
