// Stand-in for the SuperSocket.SocketBase server library, which NuGet does not serve here: only the members
// that VALMETRA.WebSocket's SuperSocketEngineServer and this folder use, written from those callers.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace SuperSocket.SocketBase
{
	public enum SocketMode
	{
		Tcp
	}

	/// <summary>
	/// Why a session was closed
	/// </summary>
	public enum CloseReason
	{
		ClientClosing,
		ServerShutdown,
		SocketError
	}

	public delegate void SessionHandler<TSession>(TSession Session);
	public delegate void SessionHandler<TSession, TParam>(TSession Session, TParam Value);
}

namespace SuperSocket.SocketBase.Config
{
	/// <summary>
	/// Listening settings of a server
	/// </summary>
	public class ServerConfig
	{
		public string Name = "";
		/// <summary>
		/// "Any" listens on every interface
		/// </summary>
		public string Ip = "Any";
		public int Port;
		public SocketMode Mode = SocketMode.Tcp;
		public int MaxConnectionNumber = 100;
		public int MaxRequestLength = 1024 * 1024;
		public bool LogAllSocketException;
	}
}

namespace SuperSocket.SocketBase.Logging
{
	/// <summary>
	/// Writes the server's errors to the console
	/// </summary>
	public class ConsoleLogFactory
	{
		public void Error(string Source, Exception Error)
		{
			Console.Error.WriteLine("{0}: {1}", Source, Error.Message);
		}
	}
}

namespace SuperSocket.SocketBase.Protocol
{
	public static class MessageReader
	{
		/// <summary>
		/// Reads one whole message; a Close message comes back with no data.
		/// </summary>
		/// <param name="MaxLength">A longer message throws</param>
		public static async Task<(WebSocketMessageType Type, byte[] Data)> Read(WebSocket Socket, int MaxLength)
		{
			var Message = new MemoryStream();
			var Chunk = new byte[8192];

			while (true)
			{
				var Result = await Socket.ReceiveAsync(new ArraySegment<byte>(Chunk), CancellationToken.None);

				if (Result.MessageType == WebSocketMessageType.Close)
					return (Result.MessageType, null);
				if (Message.Length + Result.Count > MaxLength)
					throw new Exception("The message is longer than MaxRequestLength.");
				Message.Write(Chunk, 0, Result.Count);
				if (Result.EndOfMessage)
					return (Result.MessageType, Message.ToArray());
			}
		}
	}
}
