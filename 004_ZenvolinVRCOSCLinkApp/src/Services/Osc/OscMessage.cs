/*
 * Encodes and decodes OSC 1.0 packets. Create infers a type tag for each argument, and Serialize
 * writes the address, the comma-led tag string and then each argument by its tag. SerializeBundle
 * wraps serialized messages, each with a length prefix, under a bundle header. Parse walks a
 * packet recursively and flattens nested bundles into one ordered list. Types and Arguments are
 * parallel arrays that must have the same length, and every field is padded to a multiple of 4
 * bytes.
 */
using System.Text;

namespace Zenvolin.VRC.OSCLink.App.Services.Osc;

/// <summary>
/// An OSC 1.0 message: an address and its arguments, each with its type tag.
/// </summary>
public class OscMessage
{
    /// <summary>
    /// OSC time tags count from this moment, with whole seconds in the high 32 bits and fractions
    /// of a second in the low 32.
    /// </summary>
    private static readonly DateTime NtpEpoch = new(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public required string Address { get; init; }

    /// <summary>
    /// The type tags, one per argument, without the leading comma.
    /// </summary>
    public required char[] Types { get; init; }

    public required object?[] Arguments { get; init; }

    /// <summary>
    /// A message to the address; an array as <paramref name="data"/> gives one argument per item.
    /// </summary>
    public static OscMessage Create(string address, object? data)
    {
        // Only an object?[], or an array that converts to one such as string[], is spread into
        // arguments. Null becomes one N argument, a byte[] stays a single blob, and an int[] stays
        // one argument, which TypeOf rejects.
        var arguments = data as object?[] ?? [data];
        return new OscMessage { Address = address, Arguments = arguments, Types = arguments.Select(TypeOf).ToArray() };
    }

    private static char TypeOf(object? value) => value switch
    {
        null => 'N',
        bool b => b ? 'T' : 'F',
        int => 'i',
        float => 'f',
        long => 'h',
        double => 'd',
        string => 's',
        byte[] => 'b',
        char => 'c',
        DateTime => 't',
        _ => throw new NotSupportedException($"OSC has no type for {value.GetType()}"),
    };

    /// <summary>
    /// Writes the message in the OSC 1.0 format; the stream is left open.
    /// </summary>
    public void Serialize(Stream stream)
    {
        var writer = new BinaryWriter2(stream, Encoding.UTF8, false);
        WriteString(writer, Address);
        // The tag string starts with a comma: tags i and s give ",is", which is padded to 4 bytes.
        WriteString(writer, "," + new string(Types));
        for (var i = 0; i < Types.Length; i++)
            WriteArgument(writer, Types[i], Arguments[i]);
        writer.Flush();
    }

    /// <summary>
    /// Writes the messages as one OSC bundle, to be handled at once.
    /// </summary>
    public static void SerializeBundle(Stream stream, IEnumerable<OscMessage> messages)
    {
        var writer = new BinaryWriter2(stream, Encoding.UTF8, false);
        WriteString(writer, "#bundle");
        // A time tag of 1 means the bundle is to be handled immediately.
        writer.Write(1L);
        foreach (var message in messages)
        {
            using var element = new MemoryStream();
            message.Serialize(element);
            // Each element is prefixed with its byte length, which is always a multiple of 4
            // because every field is padded.
            writer.Write((int)element.Length);
            writer.Write(element.ToArray());
        }
        writer.Flush();
    }

    /// <summary>
    /// Reads a packet: one message, or the messages of a bundle and of the bundles inside it.
    /// </summary>
    public static List<OscMessage> Parse(byte[] packet)
    {
        var reader = new BinaryReader2(new MemoryStream(packet), false);
        var messages = new List<OscMessage>();
        Read(reader, packet.Length, messages);
        return messages;
    }

    private static void Read(BinaryReader2 reader, long end, List<OscMessage> messages)
    {
        var address = ReadString(reader);
        if (address == "#bundle")
        {
            // The bundle's time tag is read and then ignored.
            reader.ReadInt64();
            while (reader.BaseStream.Position < end)
            {
                var size = reader.ReadInt32();
                var elementEnd = reader.BaseStream.Position + size;
                Read(reader, elementEnd, messages);
                // Jumping to the element's end skips any bytes the element left unread.
                reader.BaseStream.Position = elementEnd;
            }
            return;
        }

        // A message that ends right after its address, with no tag string, gets no arguments.
        var types = reader.BaseStream.Position < end ? ReadString(reader).TrimStart(',').ToCharArray() : [];
        messages.Add(new OscMessage
        {
            Address = address,
            Types = types,
            Arguments = types.Select(x => ReadArgument(reader, x)).ToArray(),
        });
    }

    private static void WriteArgument(BinaryWriter2 writer, char type, object? value)
    {
        switch (type)
        {
            case 'i': writer.Write(Convert.ToInt32(value)); break;
            case 'f': writer.Write(Convert.ToSingle(value)); break;
            case 'h': writer.Write(Convert.ToInt64(value)); break;
            case 'd': writer.Write(Convert.ToDouble(value)); break;
            case 'c': writer.Write((int)Convert.ToChar(value)); break;
            case 's': WriteString(writer, (string)value!); break;
            // Only whole seconds are written. The cast applies before the shift, so the fraction
            // bits are always zero.
            case 't': writer.Write((long)((DateTime)value!).ToUniversalTime().Subtract(NtpEpoch).TotalSeconds << 32); break;
            case 'b':
                var blob = (byte[])value!;
                writer.Write(blob.Length);
                writer.Write(blob);
                // Pads the blob to 4 bytes: a 5-byte blob gets 3 zero bytes after it.
                writer.Write(new byte[Padding(blob.Length)]);
                break;
            // These tags carry their value in the tag itself and write no bytes.
            case 'T' or 'F' or 'N' or 'I':
                break;
            default:
                throw new NotSupportedException($"OSC type tag '{type}' is not supported");
        }
    }

    private static object? ReadArgument(BinaryReader2 reader, char type) => type switch
    {
        'i' => reader.ReadInt32(),
        'f' => reader.ReadSingle(),
        'h' => reader.ReadInt64(),
        'd' => reader.ReadDouble(),
        'c' => (char)reader.ReadInt32(),
        's' or 'S' => ReadString(reader),
        't' => NtpEpoch.AddSeconds((double)(ulong)reader.ReadInt64() / (1L << 32)),
        'b' => ReadBlob(reader),
        'T' => true,
        'F' => false,
        'N' => null,
        'I' => float.PositiveInfinity,
        _ => throw new NotSupportedException($"OSC type tag '{type}' is not supported"),
    };

    private static byte[] ReadBlob(BinaryReader2 reader)
    {
        var length = reader.ReadInt32();
        var blob = reader.ReadBytes(length);
        reader.ReadBytes(Padding(length));
        return blob;
    }

    /// <summary>
    /// Strings are NUL-terminated and padded with NULs to a multiple of 4 bytes.
    /// </summary>
    private static void WriteString(BinaryWriter2 writer, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        writer.Write(bytes);
        // Always writes at least one NUL: a 2-byte string gets 2 and a 4-byte string gets 4, so
        // the total is always a multiple of 4.
        writer.Write(new byte[4 - bytes.Length % 4]);
    }

    private static string ReadString(BinaryReader2 reader)
    {
        var bytes = new List<byte>();
        // The loop also consumes the terminating NUL.
        for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            bytes.Add(b);
        // With the NUL already read, 3 - count % 4 completes the 4-byte block. A 2-byte string has
        // used 3 bytes and skips 1 more; a 4-byte string has used 5 and skips 3.
        reader.ReadBytes(3 - bytes.Count % 4);
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    /// <summary>
    /// Zero when the length is already aligned: length 8 gives 0, not 4.
    /// </summary>
    private static int Padding(int length) => (4 - length % 4) % 4;
}
