/*
 * Socket.IO packet types, numbered 0 to 6 to match their codes on the wire.
 */
namespace SocketIO
{
	public enum SocketPacketType
	{
		CONNECT = 0,
		DISCONNECT = 1,
		EVENT = 2,
		ACK = 3,
		ERROR = 4,
		BINARY_EVENT = 5,
		BINARY_ACK = 6
	}
}
