using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVATRO.Serialization
{
    /// <summary>
    /// A record that reads and writes itself in binary, field after field.
    /// </summary>
    public interface IDravatroSerializable
    {
        /// <summary>
        /// Reads the fields written by WriteBinary and returns the record read.
        /// </summary>
        IDravatroSerializable ReadBinary(BinaryReader i_Reader);
        void WriteBinary(BinaryWriter i_Writer);
    }

    /// <summary>
    /// Reads and writes one value: int (4 bytes), float (4 bytes) or string (length-prefixed
    /// UTF-8; null is written as empty).
    /// </summary>
    public static class DravatroSerializer<T>
    {
        public static void Read(BinaryReader i_Reader, ref T io_Value)
        {
            object l_Value;

            if (typeof(T) == typeof(int))
            {
                l_Value = i_Reader.ReadInt32();
            }
            else if (typeof(T) == typeof(float))
            {
                l_Value = i_Reader.ReadSingle();
            }
            else if (typeof(T) == typeof(string))
            {
                l_Value = i_Reader.ReadString();
            }
            else
            {
                throw new NotSupportedException("DravatroSerializer cannot read " + typeof(T));
            }

            io_Value = (T)l_Value;
        }

        public static void Write(BinaryWriter i_Writer, T i_Value)
        {
            object l_Value = i_Value;

            if (typeof(T) == typeof(int))
            {
                i_Writer.Write((int)l_Value);
            }
            else if (typeof(T) == typeof(float))
            {
                i_Writer.Write((float)l_Value);
            }
            else if (typeof(T) == typeof(string))
            {
                i_Writer.Write((string)l_Value ?? string.Empty);
            }
            else
            {
                throw new NotSupportedException("DravatroSerializer cannot write " + typeof(T));
            }
        }
    }

    /// <summary>
    /// Reads and writes a list: its count (int), then each item as DravatroSerializer&lt;TItem&gt;
    /// does. A null list is written as empty.
    /// </summary>
    public static class DravatroSerializer<TList, TItem> where TList : IList<TItem>, new()
    {
        /// <summary>
        /// Refills the given list (created when null) with the items read.
        /// </summary>
        public static void Read(BinaryReader i_Reader, ref TList io_List)
        {
            int l_Count = i_Reader.ReadInt32();

            // A count that cannot fit in what is left of the data means the data is damaged.
            Stream l_Stream = i_Reader.BaseStream;
            if (l_Count < 0 || (l_Stream.CanSeek && l_Count > l_Stream.Length - l_Stream.Position))
            {
                throw new InvalidDataException("DravatroSerializer: bad list count " + l_Count);
            }

            if (io_List == null)
            {
                io_List = new TList();
            }
            else
            {
                io_List.Clear();
            }

            for (int i = 0; i < l_Count; i++)
            {
                TItem l_Item = default(TItem);
                DravatroSerializer<TItem>.Read(i_Reader, ref l_Item);
                io_List.Add(l_Item);
            }
        }

        public static void Write(BinaryWriter i_Writer, TList i_List)
        {
            int l_Count = i_List == null ? 0 : i_List.Count;
            i_Writer.Write(l_Count);

            for (int i = 0; i < l_Count; i++)
            {
                DravatroSerializer<TItem>.Write(i_Writer, i_List[i]);
            }
        }
    }

    /// <summary>
    /// Reads and writes a whole IDravatroSerializable record.
    /// </summary>
    public static class DravatroSerializerClass<T> where T : IDravatroSerializable, new()
    {
        public static void Write(BinaryWriter i_Writer, T i_Value)
        {
            i_Value.WriteBinary(i_Writer);
        }

        /// <summary>
        /// Creates a new record and reads it.
        /// </summary>
        public static void Read(BinaryReader i_Reader, out T o_Value)
        {
            T l_Value = new T();
            o_Value = (T)l_Value.ReadBinary(i_Reader);
        }
    }
}
