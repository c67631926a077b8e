// Stand-in for the SuperWebSocket server library, which NuGet does not serve here: only the members that
// VALMETRA.WebSocket's SuperSocketEngineServer uses, written from that caller. The socket work is .NET's own:
// a TcpListener takes the connections and System.Net.WebSockets reads and writes the frames.
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;
using SuperSocket.SocketBase.Protocol;
using SuperWebSocket.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SuperWebSocket
{
	public class WebSocketSession
	{
		internal TcpClient Connection;
		internal System.Net.WebSockets.WebSocket Socket;
		private readonly object SendLock = new object();

		/// <summary>
		/// Sends one binary message; sends on one session run one at a time.
		/// </summary>
		public void Send(byte[] data, int offset, int length)
		{
			lock (SendLock)
				Socket.SendAsync(new ArraySegment<byte>(data, offset, length), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
		}
	}

	public class WebSocketServer
	{
		public event SessionHandler<WebSocketSession> NewSessionConnected;
		public event SessionHandler<WebSocketSession, byte[]> NewDataReceived;
		public event SessionHandler<WebSocketSession, string> NewMessageReceived;
		public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

		private ServerConfig Config;
		private IPAddress Address;
		private ConsoleLogFactory Log;
		private TcpListener Listener;
		private readonly List<WebSocketSession> Sessions = new List<WebSocketSession>();

		/// <summary>
		/// Keeps the config; false when it cannot be used. Only the config and the log factory are read.
		/// </summary>
		public bool Setup(ServerConfig Config, object SocketServerFactory, object ReceiveFilterFactory, ConsoleLogFactory LogFactory, object ConnectionFilters, object CommandLoaders)
		{
			IPAddress Address = IPAddress.Any;

			if (Config == null || Config.Mode != SocketMode.Tcp || Config.Port < 1 || Config.Port > 65535
				|| Config.MaxConnectionNumber < 1 || Config.MaxRequestLength < 1
				|| (Config.Ip != "Any" && !IPAddress.TryParse(Config.Ip, out Address)))
				return false;
			this.Config = Config;
			this.Address = Address;
			Log = LogFactory ?? new ConsoleLogFactory();
			return true;
		}

		/// <summary>
		/// Listens on the config's Ip and Port; false when it cannot.
		/// </summary>
		public bool Start()
		{
			if (Config == null)
				return false;
			try
			{
				Listener = new TcpListener(Address, Config.Port);
				Listener.Start();
			}
			catch (SocketException e)
			{
				LogError(e);
				Listener = null;
				return false;
			}
			_ = Accept(Listener);
			return true;
		}

		/// <summary>
		/// Stops listening and closes every session
		/// </summary>
		public void Stop()
		{
			Listener?.Stop();
			Listener = null;

			WebSocketSession[] Open;
			lock (Sessions)
				Open = Sessions.ToArray();
			foreach (var Session in Open)
				Close(Session, CloseReason.ServerShutdown);
		}

		async Task Accept(TcpListener Listener)
		{
			while (true)
			{
				TcpClient Connection;
				try
				{
					Connection = await Listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					// Stop closed the listener
					return;
				}
				_ = Run(new WebSocketSession { Connection = Connection });
			}
		}

		/// <summary>
		/// Opens a session and raises its messages until it closes
		/// </summary>
		async Task Run(WebSocketSession Session)
		{
			try
			{
				lock (Sessions)
					if (Sessions.Count >= Config.MaxConnectionNumber)
						throw new Exception("Too many connections.");
				Session.Socket = await Handshake.Accept(Session.Connection.GetStream());
				lock (Sessions)
					Sessions.Add(Session);
				Raise(() => NewSessionConnected?.Invoke(Session));

				while (true)
				{
					var (Type, Data) = await MessageReader.Read(Session.Socket, Config.MaxRequestLength);

					if (Type == WebSocketMessageType.Close)
						break;
					if (Type == WebSocketMessageType.Binary)
						Raise(() => NewDataReceived?.Invoke(Session, Data));
					else
						Raise(() => NewMessageReceived?.Invoke(Session, Encoding.UTF8.GetString(Data)));
				}
				await Session.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
				Close(Session, CloseReason.ClientClosing);
			}
			catch (Exception e)
			{
				// After Stop, the errors of the sessions it closed are not news
				if (Listener != null)
					LogError(e);
				Close(Session, CloseReason.SocketError);
			}
		}

		/// <summary>
		/// Closes the connection; SessionClosed is raised once, for an open session.
		/// </summary>
		void Close(WebSocketSession Session, CloseReason Reason)
		{
			bool WasOpen;

			lock (Sessions)
				WasOpen = Sessions.Remove(Session);
			Session.Connection.Close();
			if (WasOpen)
				Raise(() => SessionClosed?.Invoke(Session, Reason));
		}

		void Raise(Action Handler)
		{
			try
			{
				Handler();
			}
			catch (Exception e)
			{
				LogError(e);
			}
		}

		void LogError(Exception e)
		{
			if (Config.LogAllSocketException)
				Log.Error(Config.Name, e);
		}
	}
}

namespace SuperWebSocket.Protocol
{
	public static class Handshake
	{
		/// <summary>
		/// Reads the client's HTTP upgrade request, answers it and returns the server side of the WebSocket.
		/// </summary>
		public static async Task<System.Net.WebSockets.WebSocket> Accept(Stream Stream)
		{
			var Request = new StringBuilder();
			var Byte = new byte[1];

			while (Request.Length < 4 || Request.ToString(Request.Length - 4, 4) != "\r\n\r\n")
			{
				if (Request.Length > 8192 || await Stream.ReadAsync(Byte, 0, 1) == 0)
					throw new Exception("Bad handshake.");
				Request.Append((char)Byte[0]);
			}

			var Key = Regex.Match(Request.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase);
			if (!Key.Success)
				throw new Exception("Not a WebSocket request.");

			var Accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(Key.Groups[1].Value + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			var Reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + Accept + "\r\n\r\n");

			await Stream.WriteAsync(Reply, 0, Reply.Length);
			return System.Net.WebSockets.WebSocket.CreateFromStream(Stream, true, null, TimeSpan.Zero);
		}
	}
}
