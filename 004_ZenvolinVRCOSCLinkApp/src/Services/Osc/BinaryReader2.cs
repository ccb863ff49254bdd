/*
 * Reads primitive values from a stream in a byte order chosen by the caller. The primary
 * constructor compares the requested order with the host's order once and stores the result in
 * reversed. Each overridden read then either hands off to BinaryReader when the two orders match,
 * or reads the value's raw bytes, reverses them and converts them with BitConverter. Reads that
 * are not overridden here, such as bytes and strings, keep the base behaviour.
 */
using System;
using System.IO;
using System.Linq;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc
{
    /// <summary>
    /// Customized <see cref="BinaryReader"/> with big-endian support.
    /// </summary>
    public class BinaryReader2(Stream stream, bool readLittleEndian) : BinaryReader(stream)
    {
        /// <summary>
        /// True only when the requested order differs from the host's, for example readLittleEndian
        /// false on a little-endian host. It is fixed at construction, so one instance cannot
        /// switch order partway through a stream.
        /// </summary>
        private readonly bool reversed = readLittleEndian != BitConverter.IsLittleEndian;

        /// <summary>
        /// Uses the host order, so reversed is false and every read behaves exactly like the base
        /// BinaryReader.
        /// </summary>
        public BinaryReader2(Stream stream) : this(stream, BitConverter.IsLittleEndian)
        {
        }

        public override short ReadInt16()
        {
            if (!reversed)
                return base.ReadInt16();

            var value = base.ReadBytes(2);
            Array.Reverse(value);
            return BitConverter.ToInt16(value, 0);
        }

        public override int ReadInt32()
        {
            if (!reversed)
                return base.ReadInt32();

            // Big-endian bytes 00 00 01 02 become 02 01 00 00 after the reverse, which
            // BitConverter on a little-endian host turns into 258.
            var value = base.ReadBytes(4);
            Array.Reverse(value);
            return BitConverter.ToInt32(value, 0);
        }

        public override long ReadInt64()
        {
            if (!reversed)
                return base.ReadInt64();

            var value = base.ReadBytes(8);
            Array.Reverse(value);
            return BitConverter.ToInt64(value, 0);
        }

        public override ushort ReadUInt16()
        {
            if (!reversed)
                return base.ReadUInt16();

            var value = base.ReadBytes(2);
            Array.Reverse(value);
            return BitConverter.ToUInt16(value, 0);
        }

        public override uint ReadUInt32()
        {
            if (!reversed)
                return base.ReadUInt32();

            var value = base.ReadBytes(4);
            Array.Reverse(value);
            return BitConverter.ToUInt32(value, 0);
        }

        public override ulong ReadUInt64()
        {
            if (!reversed)
                return base.ReadUInt64();

            var value = base.ReadBytes(8);
            Array.Reverse(value);
            return BitConverter.ToUInt64(value, 0);
        }

        public override Half ReadHalf()
        {
            if (!reversed)
                return base.ReadHalf();

            // Half takes the same two-byte swap as Int16; only the conversion differs.
            var value = base.ReadBytes(2);
            Array.Reverse(value);
            return BitConverter.ToHalf(value, 0);
        }

        public override float ReadSingle()
        {
            if (!reversed)
                return base.ReadSingle();

            var value = base.ReadBytes(4);
            Array.Reverse(value);
            return BitConverter.ToSingle(value, 0);
        }

        public override double ReadDouble()
        {
            if (!reversed)
                return base.ReadDouble();

            var value = base.ReadBytes(8);
            Array.Reverse(value);
            return BitConverter.ToDouble(value, 0);
        }

        public override char ReadChar()
        {
            if (!reversed)
                return base.ReadChar();

            // On this path the char is read as exactly two UTF-16 bytes, rather than being decoded
            // with the reader's encoding as in the base path.
            var value = base.ReadBytes(2);
            Array.Reverse(value);
            return BitConverter.ToChar(value, 0);
        }
    }
}
