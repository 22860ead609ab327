// Stand-in: the wire format of the DirectPlay stand-in, shared by the game-server stand-in.
// Every message is a kind byte, a player id and a text, written with BinaryWriter.
using System.IO;

namespace Microsoft.DirectX.DirectPlay
{
    internal static class Wire
    {
        public const byte Find = 1;     // text: the application GUID searched for
        public const byte Host = 2;     // text: session name, a newline, the application GUID
        public const byte Join = 3;
        public const byte Joined = 4;   // id: the id given to the joining player
        public const byte Data = 5;     // text: a packet; from the server, id: the player it came from

        public static void Write(BinaryWriter writer, byte kind, int id, string text)
        {
            lock (writer)
            {
                writer.Write(kind);
                writer.Write(id);
                writer.Write(text);
                writer.Flush();
            }
        }

        public static byte Read(BinaryReader reader, out int id, out string text)
        {
            byte kind = reader.ReadByte();
            id = reader.ReadInt32();
            text = reader.ReadString();
            return kind;
        }
    }
}
