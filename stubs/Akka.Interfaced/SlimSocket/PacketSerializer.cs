// Stand-in for Akka.Interfaced.SlimSocket.Client: the packet framing, shared by the client channel and the server stand-in.
using System;
using System.Buffers.Binary;
using System.IO;
using Akka.Interfaced.SlimSocket;
using ProtoBuf.Meta;

namespace Akka.Interfaced.SlimSocket.Client
{
    // A packet on the wire: int32 length of the rest, byte type, int32 actor id, int32 request id,
    // the message's type name ("" for none) and the message in protobuf through the type model.
    public class PacketSerializer
    {
        private readonly TypeModel _typeModel;

        public PacketSerializer(TypeModel typeModel)
        {
            _typeModel = typeModel;
        }

        public static PacketSerializer CreatePacketSerializer<TTypeModel>()
            where TTypeModel : TypeModel, new()
        {
            return new PacketSerializer(new TTypeModel());
        }

        public void Serialize(Stream stream, Packet packet)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            writer.Write(0);
            writer.Write((byte)packet.Type);
            writer.Write(packet.ActorId);
            writer.Write(packet.RequestId);
            writer.Write(packet.Message != null ? packet.Message.GetType().FullName + ", " + packet.Message.GetType().Assembly.GetName().Name : "");
            writer.Flush();
            if (packet.Message != null)
                _typeModel.Serialize(body, packet.Message);

            body.Position = 0;
            writer.Write((int)body.Length - 4);
            writer.Flush();
            stream.Write(body.GetBuffer(), 0, (int)body.Length);
            stream.Flush();
        }

        // Reads one packet; null when the stream ends between packets.
        public Packet Deserialize(Stream stream)
        {
            var header = ReadExactly(stream, 4);
            if (header == null)
                return null;
            var body = ReadExactly(stream, BinaryPrimitives.ReadInt32LittleEndian(header));
            if (body == null)
                throw new EndOfStreamException();

            var reader = new BinaryReader(new MemoryStream(body));
            var packet = new Packet
            {
                Type = (PacketType)reader.ReadByte(),
                ActorId = reader.ReadInt32(),
                RequestId = reader.ReadInt32(),
            };
            var typeName = reader.ReadString();
            if (typeName != "")
                packet.Message = _typeModel.Deserialize(reader.BaseStream, null, Type.GetType(typeName, true));
            return packet;
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            var buffer = new byte[length];
            var read = 0;
            while (read < length)
            {
                var n = stream.Read(buffer, read, length - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
