/*
 * Encodes a unit reference as a type byte followed by a 24-bit id, four bytes in all as Len
 * reports, and decodes it back in the same order. ToString gives the type name and the id joined
 * by a colon.
 */
using System;
using System.IO;

namespace TorririxConfigurationLib
{
    public class TorririxUnit
    {
        public UnitType Type { get; set; }
        public Int32 Id { get; set; }
        public uint Len
        {
            get
            {
                return 4;
            }
        }

        public void Encode(Stream str)
        {
            str.WriteByte((byte)Type);
            ByteShift.Put24BitInt(Id, str);
        }

        public void Decode(Stream str)
        {
            Type = (UnitType)str.ReadByte();
            Id = ByteShift.Get24BitInt(str);
        }

        public override string ToString()
        {
            return (Type.ToString() + ":" + Id);
        }
    }
}
