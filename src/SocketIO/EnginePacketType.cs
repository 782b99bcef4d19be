/*
 * Engine.IO packet types, numbered 0 to 6 to match their codes on the wire.
 */
namespace SocketIO
{
	public enum EnginePacketType
	{
		OPEN = 0,
		CLOSE = 1,
		PING = 2,
		PONG = 3,
		MESSAGE = 4,
		UPGRADE = 5,
		NOOP = 6
	}
}
