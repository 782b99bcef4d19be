using System;
using System.Reflection;
using SocketIO;
using WebSocketSharp;
using Xunit;

public class SocketIOTests
{
    // A text frame as the web socket hands it to the decoder.
    static MessageEventArgs Frame(string data)
    {
        foreach (var ctor in typeof(MessageEventArgs).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance))
        {
            var args = ctor.GetParameters();
            if (args.Length == 2 && args[1].ParameterType == typeof(byte[]))
                return (MessageEventArgs)ctor.Invoke(new[] { Enum.Parse(args[0].ParameterType, "Text"), System.Text.Encoding.UTF8.GetBytes(data) });
        }
        throw new MissingMethodException("MessageEventArgs(opcode, data)");
    }

    static Packet RoundTrip(Packet packet, out string wire)
    {
        wire = new Encoder().Encode(packet);
        return new Decoder().Decode(Frame(wire));
    }

    [Fact]
    public void PacketsRoundTripWithNamespaceAckIdAndBody()
    {
        var sent = new Packet { enginePacketType = EnginePacketType.MESSAGE, socketPacketType = SocketPacketType.EVENT, nsp = "/chat", id = 7, json = new JSONObject("[\"say\",{\"text\":\"hi\"}]") };
        Packet got = RoundTrip(sent, out string wire);
        Assert.Equal("42/chat,7[\"say\",{\"text\":\"hi\"}]", wire);
        Assert.Equal(EnginePacketType.MESSAGE, got.enginePacketType);
        Assert.Equal(SocketPacketType.EVENT, got.socketPacketType);
        Assert.Equal("/chat", got.nsp);
        Assert.Equal(7, got.id);
        Assert.Equal("say", got.json[0].str);

        // The default namespace and a missing ack id are left out and read back as "/" and -1.
        got = RoundTrip(new Packet { enginePacketType = EnginePacketType.MESSAGE, socketPacketType = SocketPacketType.ACK, json = new JSONObject("[1]") }, out wire);
        Assert.Equal("43[1]", wire);
        Assert.Equal("/", got.nsp);
        Assert.Equal(-1, got.id);
        Assert.Equal(1, (int)got.json[0].n);

        // A packet that holds only a namespace, as a CONNECT to it, has no id and no body.
        got = RoundTrip(new Packet { enginePacketType = EnginePacketType.MESSAGE, socketPacketType = SocketPacketType.CONNECT, nsp = "/lecture" }, out wire);
        Assert.Equal("40/lecture,", wire);
        Assert.Equal((SocketPacketType.CONNECT, "/lecture", -1), (got.socketPacketType, got.nsp, got.id));
        Assert.Null(got.json);

        // Engine packets other than MESSAGE carry their type digit alone.
        got = RoundTrip(new Packet { enginePacketType = EnginePacketType.PING, nsp = "/chat", id = 3 }, out wire);
        Assert.Equal("2", wire);
        Assert.Equal(EnginePacketType.PING, got.enginePacketType);
    }

    [Fact]
    public void BinaryPacketsCarryTheirAttachmentCount()
    {
        var sent = new Packet { enginePacketType = EnginePacketType.MESSAGE, socketPacketType = SocketPacketType.BINARY_EVENT, attachments = 1, nsp = "/up", id = -1, json = new JSONObject("[\"file\",{\"_placeholder\":true,\"num\":0}]") };
        Assert.Equal("451-/up,[\"file\",{\"_placeholder\":true,\"num\":0}]", new Encoder().Encode(sent));
    }

    [Fact]
    public void BadInputFailsOrDropsOnlyTheBody()
    {
        // A bad JSON body leaves the rest of the packet.
        Packet got = new Decoder().Decode(Frame("42/chat,5[oops"));
        Assert.Equal("/chat", got.nsp);
        Assert.Equal(5, got.id);
        Assert.True(got.json == null || got.json.type == JSONObject.Type.NULL);

        // A packet that is not a packet at all fails as a SocketIOException.
        var error = Assert.Throws<SocketIOException>(() => new Decoder().Decode(Frame("x")));
        Assert.IsType<FormatException>(error.InnerException);
    }
}
