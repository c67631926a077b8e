/*
 * Tests VALMETRA.WebSocket's server and client over a real loopback connection with the
 * SuperSocket engine: a typed call with its reply, the interceptor hooks, and start-up errors.
 * FreePort and NewServer give each test its own port. Connect starts both ends and waits until
 * each side reports the connection. Wait turns an event raised on another thread into a value, or
 * into a failed assert after 5 seconds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VALMETRA.WebSocket.Client;
using VALMETRA.WebSocket.Common;
using VALMETRA.WebSocket.Server;
using Xunit;

namespace VALMETRA.Tests
{
	public class WebSocketTests
	{
		public struct Point
		{
			public int X;
			public string Name;
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick a free port; the listener is stopped at once so the
			// server under test can bind that port.
			var Listener = new TcpListener(IPAddress.Loopback, 0);
			Listener.Start();
			int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
			Listener.Stop();
			return Port;
		}

		static T Wait<T>(TaskCompletionSource<T> Event)
		{
			// Blocks for at most 5 seconds; the message says which kind of failure it was.
			Assert.True(Event.Task.Wait(5000), "The event did not come.");
			return Event.Task.Result;
		}

		static WebSocketServer NewServer(int Port)
		{
			var Server = new WebSocketServer(EngineTypes.SuperSocket);
			Server.Settings.IP = "127.0.0.1";
			Server.Settings.Port = Port;
			return Server;
		}

		/// <summary>
		/// Starts a server and connects a client to it; gives the server's session of that client.
		/// </summary>
		static WebSocketSession Connect(WebSocketServer Server, WebSocketClient Client)
		{
			// Both handlers are attached before Initialize so neither event can be missed;
			// TrySetResult keeps the first session and ignores any later raise.
			var ServerSession = new TaskCompletionSource<WebSocketSession>();
			var Connected = new TaskCompletionSource<WebSocketSession>();
			Server.OnNewConnection += Session => ServerSession.TrySetResult(Session);
			Client.OnConnect += Session => Connected.TrySetResult(Session);
			// The server starts first so the client has a listener to reach, and the client then
			// takes the server's port.
			Server.Initialize();
			Client.Settings.Port = Server.Settings.Port;
			Client.Initialize();
			Wait(Connected);
			return Wait(ServerSession);
		}

		[Fact]
		public void TypedCallGoesToTheServerAndACallComesBack()
		{
			var Server = NewServer(FreePort());
			var Client = new WebSocketClient(EngineTypes.SuperSocket);
			var Received = new TaskCompletionSource<(WebSocketCallInfo Call, JsonObject Json, byte[] Data)>();
			var Back = new TaskCompletionSource<WebSocketCallInfo>();
			var Closed = new TaskCompletionSource<WebSocketSession>();
			Server.OnCallReceived += (Call, Json, Data) => Received.TrySetResult((Call, Json, Data));
			Server.OnCloseConnection += Session => Closed.TrySetResult(Session);
			Client.OnCallReceived += (Call, Json, Data) => Back.TrySetResult(Call);
			try
			{
				var Session = Connect(Server, Client);
				var Sent = new WebSocketCallInfo<Point> { MethodName = "Move" };
				Sent.CallStruct = new Point { X = 7, Name = "seven" };
				// One send carries both the JSON call and a separate byte payload; the server
				// hands both to OnCallReceived.
				Client.Send(Sent, new byte[] { 1, 2, 3 });

				var (Call, Json, Data) = Wait(Received);
				Assert.Equal("Move", Call.MethodName);
				Assert.Equal(Session.ID, Call.Session.ID);
				// The handler gets the base call info, so the JSON is read again as the typed call
				// to reach CallStruct and check its ID.
				var Typed = Json.Get<WebSocketCallInfo<Point>>();
				Assert.Equal(Sent.ID, Typed.ID);
				Assert.Equal(7, Typed.CallStruct.X);
				Assert.Equal("seven", Typed.CallStruct.Name);
				Assert.Equal(new byte[] { 1, 2, 3 }, Data);

				// A Return frame does not reach OnCallReceived; the call after it does
				Server.Send(Session, new WebSocketReturnInfo { CallType = WebSocketCallInfoBase.Type.Return }, null);
				Server.Send(Session, new WebSocketCallInfo { MethodName = "Moved" }, null);
				Assert.Equal("Moved", Wait(Back).MethodName);

				// Closing the client must raise OnCloseConnection on the server for the same
				// session.
				Client.Uninitialize();
				Assert.Equal(Session.ID, Wait(Closed).ID);
			}
			finally
			{
				// Uninitialize in finally frees the port even when an assert fails.
				Server.Uninitialize();
			}
		}

		class Interceptor : IInterceptor
		{
			public List<string> Seen = new List<string>();
			public byte[] CalledWith;

			public void AfterReceiveData(WebSocketCallInfoBase Call, ref byte[] Data)
			{
				Seen.Add("AfterReceiveData");
				// Data is passed by ref, so replacing it here changes what later stages see: the
				// test expects {9} in place of the {1} that was sent.
				Data = new byte[] { 9 };
			}

			public void BeforeSendData(WebSocketSession Session, ref byte[] Data)
			{
				Seen.Add("BeforeSendData");
			}

			public void BeforeMethodCall(WebSocketCallInfo CallInfo, byte[] Data)
			{
				Seen.Add("BeforeMethodCall");
				CalledWith = Data;
			}
		}

		[Fact]
		public void InterceptorSeesEveryFrameAndReplacesTheBuffer()
		{
			var Server = NewServer(FreePort());
			var Client = new WebSocketClient(EngineTypes.SuperSocket);
			var Hook = new Interceptor();
			var Received = new TaskCompletionSource<byte[]>();
			Assert.True(Server.AddInterceptor(Hook));
			// Adding the same interceptor a second time returns false, and removing it a second
			// time does too.
			Assert.False(Server.AddInterceptor(Hook));
			Server.OnCallReceived += (Call, Json, Data) => Received.TrySetResult(Data);
			try
			{
				var Session = Connect(Server, Client);
				Client.Send(new WebSocketCallInfo { MethodName = "Ping" }, new byte[] { 1 });
				Assert.Equal(new byte[] { 9 }, Wait(Received));
				// This server send is what raises BeforeSendData, so Seen expects the two receive
				// hooks first and the send hook after them.
				Server.Send(Session, new WebSocketCallInfo(), null);

				Assert.Equal(new[] { "AfterReceiveData", "BeforeMethodCall", "BeforeSendData" }, Hook.Seen);
				Assert.Equal(new byte[] { 9 }, Hook.CalledWith);
				Assert.True(Server.RemoveInterceptor(Hook));
				Assert.False(Server.RemoveInterceptor(Hook));
				Client.Uninitialize();
			}
			finally
			{
				Server.Uninitialize();
			}
		}

		[Fact]
		public void ABusyPortAndAnUnknownEngineThrow()
		{
			var First = NewServer(FreePort());
			First.Initialize();
			try
			{
				var Second = NewServer(First.Settings.Port);
				// A second server on a port already in use must fail in Initialize with this
				// message.
				Assert.Equal("Cannot start the server", Assert.Throws<Exception>(() => Second.Initialize()).Message);
			}
			finally
			{
				First.Uninitialize();
			}
			// (EngineTypes)1 is an engine value that both constructors reject with the same
			// message.
			Assert.Equal("Cannot find the WebSocket engine.", Assert.Throws<Exception>(() => new WebSocketServer((EngineTypes)1)).Message);
			Assert.Equal("Cannot find the WebSocket engine.", Assert.Throws<Exception>(() => new WebSocketClient((EngineTypes)1)).Message);
		}
	}
}
