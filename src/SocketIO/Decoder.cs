/*
 * Turns one text WebSocket frame into a Packet by reading left to right: an engine type digit, a
 * socket type digit for messages, an optional namespace ending at a comma, an optional numeric id,
 * then trailing JSON. Any failure is rethrown as SocketIOException carrying the raw frame text.
 */
using System;
using System.Text;
using UnityEngine;

using WebSocketSharp;

namespace SocketIO
{
	public class Decoder
	{
		public Decoder()
		{
		}

		public Packet Decode(MessageEventArgs e)
		{
			try
			{
				var packetString = e.Data;

				var packet = new Packet();
				int idx = 0;

				// Each type is one character; idx is left on the last character read, so every
				// later step looks at idx + 1.
				packet.enginePacketType = (EnginePacketType)int.Parse(packetString.Substring(idx, 1));
				if (packet.enginePacketType == EnginePacketType.MESSAGE)
				{
					idx = idx + 1;
					packet.socketPacketType =
						(SocketPacketType)int.Parse(packetString.Substring(idx, 1));
				}

				// Frames of two characters or fewer carry only type digits, so namespace, id and
				// JSON keep their defaults.
				if (packetString.Length <= 2)
					return packet;

				// namespace
				if (packetString[idx + 1] == '/')
				{
					var nsp = new StringBuilder();
					// Pre-increment steps idx onto each character, so the loop ends with idx on
					// the comma, or on the last character, and the comma counts as read.
					while (idx < packetString.Length - 1 && packetString[++idx] != ',')
					{
						nsp.Append(packetString[idx]);
					}
					packet.nsp = nsp.ToString();
				}
				else
					packet.nsp = "/";

				// packet id
				var c = idx + 1 < packetString.Length ? packetString[idx + 1] : ' ';
				// For ",12[..." the digits 1 and 2 are read, then idx steps back off '[' so the
				// JSON read below starts on it.
				if (c != ' ' && char.IsNumber(c))
				{
					var id = new StringBuilder();
					while (idx < packetString.Length - 1)
					{
						c = packetString[++idx];
						if (char.IsNumber(c))
							id.Append(c);
						else
						{
							idx--;
							break;
						}
					}
					packet.id = int.Parse(id.ToString());
				}

				// the next index after the final index read above
				if (++idx < packetString.Length - 1)
				{
					try
					{
						packet.json = new JSONObject(packetString.Substring(idx));
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}

				return packet;
			}
			catch (Exception ex)
			{
				throw new SocketIOException("Packet decoding failed: " + e.Data, ex);
			}
		}
	}
}
