/*
 * Builds the text form of a Packet in the order the decoder reads it: engine type digit, socket
 * type, attachment count and '-' for binary types, a non-root namespace plus comma, the id, then
 * the JSON text. Errors are wrapped in SocketIOException.
 */
using System;
using System.Text;

namespace SocketIO
{
	public class Encoder
	{
		public Encoder()
		{
		}

		public string Encode(Packet packet)
		{
			try
			{
				var encodedPacket = new StringBuilder();
				encodedPacket.Append((int)packet.enginePacketType);

				// Packets that are not messages encode as the engine type digit alone.
				if (!packet.enginePacketType.Equals(EnginePacketType.MESSAGE))
				{
					return encodedPacket.ToString();
				}

				encodedPacket.Append((int)packet.socketPacketType);

				if (packet.socketPacketType == SocketPacketType.BINARY_EVENT ||
					packet.socketPacketType == SocketPacketType.BINARY_ACK)
				{
					encodedPacket.Append(packet.attachments);
					encodedPacket.Append('-');
				}
				if (!String.IsNullOrEmpty(packet.nsp) && !packet.nsp.Equals("/"))
				{
					encodedPacket.Append(packet.nsp);
					encodedPacket.Append(',');
				}
				// An id below zero means no id, so nothing is written.
				if (packet.id > -1)
				{
					encodedPacket.Append(packet.id);
				}
				// JSON that prints as "null" is left out, so no payload follows.
				if (packet.json != null && !packet.json.ToString().Equals("null"))
				{
					encodedPacket.Append(packet.json.ToString());
				}
				return encodedPacket.ToString();
			}
			catch (Exception ex)
			{
				throw new SocketIOException("Packet encoding failed: " + packet, ex);
			}
		}
	}
}
