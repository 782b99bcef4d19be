/*
 * One Socket.IO packet: its engine and socket types, attachment count, namespace (default "/"), id
 * (default -1) and JSON payload. ToString prints every field.
 */
namespace SocketIO
{
	public class Packet
	{
		public EnginePacketType enginePacketType;
		public SocketPacketType socketPacketType;

		public int attachments;
		public string nsp = "/";
		public int id = -1;
		public JSONObject json;

		public override string ToString()
		{
			return string.Format("[Packet: enginePacketType={0}, socketPacketType={1}, attachments={2}, nsp={3}, id={4}, json={5}]", enginePacketType, socketPacketType, attachments, nsp, id, json);
		}
	}
}
