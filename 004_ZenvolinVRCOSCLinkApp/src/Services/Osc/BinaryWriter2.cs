/*
 * Writes primitive values to a stream in a byte order chosen by the caller, mirroring
 * BinaryReader2. The primary constructor decides once whether the host order must be flipped. Each
 * overridden Write then either calls BinaryWriter directly, or gets the host-order bytes from
 * BitConverter, reverses them and writes them as a raw array. Data written with a given
 * writeLittleEndian reads back correctly through a BinaryReader2 built with the same value as
 * readLittleEndian.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc
{
    /// <summary>
    /// Customized <see cref="BinaryWriter"/> with big-endian support.
    /// </summary>
    public class BinaryWriter2(Stream output, Encoding encoding, bool writeLittleEndian) : BinaryWriter(output, encoding)
    {
        /// <summary>
        /// True only when the requested order differs from the host's. It is computed once, so
        /// every write on this instance uses the same order.
        /// </summary>
        private readonly bool reversed = writeLittleEndian != BitConverter.IsLittleEndian;

        /// <summary>
        /// Keeps host order, so reversed is false and every override simply defers to the base
        /// BinaryWriter with the given encoding.
        /// </summary>
        public BinaryWriter2(Stream output, Encoding encoding) : this(output, encoding, BitConverter.IsLittleEndian)
        {
        }

        public override void Write(short value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            // Writing 258 on a little-endian host: GetBytes gives 02 01 00 00, the reverse gives
            // 00 00 01 02, and Write(byte[]) emits those four bytes with no length prefix.
            base.Write(data);
        }

        public override void Write(int value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(long value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(ushort value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(uint value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(Half value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            // Half is swapped as two bytes, matching ReadHalf's reversed path.
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(float value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(double value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }

        public override void Write(char value)
        {
            if (!reversed)
            {
                base.Write(value);
                return;
            }

            // GetBytes on a char gives its two UTF-16 bytes, so a reversed char always takes two
            // bytes instead of being encoded with the writer's encoding as in the base path.
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            base.Write(data);
        }
    }
}
