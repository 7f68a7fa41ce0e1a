/*
 * Each test reaches a server over loopback TCP. xUnit builds a fresh class instance per test, so
 * each test gets its own Server from the constructor and loses it in Dispose. The tests check the
 * ids proxies get, that repeated Get calls share one proxy, and that a collected proxy frees its
 * stub. They also check that calls fail after Disconnect, that Connect fails after
 * UnregisterServer, and that custom brokers make every proxy and stub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Ixvera.IFace.Dmmi;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Dmmiscannerbillingcounter.Tests
{
	// Each test publishes a server in this process and reaches it over a loopback TCP connection.
	public class ServerConnectorTests : IDisposable
	{
		private class CounterServer : ICounterServer
		{
		}

		private class Server : IServer
		{
			public readonly ICounterServer Counter = new CounterServer();
			public int Calls;

			public ICounterServer Get()
			{
				Calls++;
				return Counter;
			}
		}

		private readonly Server mServer = new Server();

		public ServerConnectorTests()
		{
			ServerConnector.RegisterServer(mServer);
		}

		public void Dispose()
		{
			ServerConnector.UnregisterServer();
		}

		[Fact]
		public void ConnectReturnsProxyOfThePublishedServer()
		{
			IServer server = ServerConnector.Connect("localhost");
			// Accept creates the registered instance's stub first on every new connection, and
			// mNextStubId starts at 0, so the server proxy gets id 0.
			Assert.Equal(0, Assert.IsAssignableFrom<IProxy>(server).StubId);
			ServerConnector.Disconnect(server);
		}

		[Fact]
		public void GetHandsBackTheCounterServerAsOneProxy()
		{
			IServer server = ServerConnector.Connect();
			ICounterServer counter = server.Get();
			// GetOrCreateProxy hands back the live proxy for a stub id it already has, so both
			// calls yield the same object.
			Assert.Same(counter, server.Get());
			Assert.Equal(2, mServer.Calls);
			Assert.NotSame(mServer.Counter, counter);
			Assert.NotEqual(0, Assert.IsAssignableFrom<IProxy>(counter).StubId);
			ServerConnector.Disconnect(server);
		}

		[Fact]
		public void ReleasedProxyDropsItsStub()
		{
			IServer server = ServerConnector.Connect();
			int stubId = GetTwiceAndForget(server);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// Two Gets raise both the stub's and the proxy's count to 2. The finalizer's
			// ReleaseReferences sends 2, the stub drops to 0 and is removed, and the next Get gets
			// a new id.
			Assert.NotEqual(stubId, ((IProxy)server.Get()).StubId);
			ServerConnector.Disconnect(server);
		}

		/// <summary>
		/// Kept out of line so no reference to the proxy stays in the test's frame and the
		/// collector can finalize it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetTwiceAndForget(IServer server)
		{
			server.Get();
			return ((IProxy)server.Get()).StubId;
		}

		[Fact]
		public void CallAfterDisconnectFails()
		{
			IServer server = ServerConnector.Connect();
			ServerConnector.Disconnect(server);
			Assert.Throws<InvalidOperationException>(() => server.Get());
			Assert.Equal(0, mServer.Calls);
		}

		[Fact]
		public void ConnectFailsAfterUnregister()
		{
			// The registration is gone, so Accept answers with a refusal, which ConnectImpl throws
			// as an IOException.
			ServerConnector.UnregisterServer();
			Assert.Throws<IOException>(() => ServerConnector.Connect());
		}

		private class Brokers : IInterfaceBrokers
		{
			public readonly List<string> Made = new List<string>();
			public Dmmi.InterfaceBroker Dmmi { get; }
			public InterfaceBroker Dmmiscannerbillingcounter { get; }

			public Brokers()
			{
				Dmmi = new DmmiBroker { Made = Made };
				Dmmiscannerbillingcounter = new ServerBroker { Made = Made };
			}
		}

		private class ServerBroker : InterfaceBroker
		{
			public List<string> Made;

			public override IProxy MakeServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
			{
				Made.Add("server proxy");
				return base.MakeServerProxy(id, ch, brokers);
			}

			public override IStub MakeServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServer instance)
			{
				Made.Add("server stub");
				return base.MakeServerStub(key, id, ch, brokers, instance);
			}
		}

		private class DmmiBroker : Dmmi.InterfaceBroker
		{
			public List<string> Made;

			public override IProxy MakeCounterServerProxy(int id, ConnectionHandler ch, Dmmi.IInterfaceBrokers brokers)
			{
				Made.Add("counter proxy");
				return base.MakeCounterServerProxy(id, ch, brokers);
			}

			public override IStub MakeCounterServerStub(object key, int id, ConnectionHandler ch, Dmmi.IInterfaceBrokers brokers, ICounterServer instance)
			{
				Made.Add("counter stub");
				return base.MakeCounterServerStub(key, id, ch, brokers, instance);
			}
		}

		[Fact]
		public void UsingBrokersMakesEveryProxyAndStubThroughThem()
		{
			Brokers serving = new Brokers(), connecting = new Brokers();
			ServerConnector.RegisterServerUsingBrokers(mServer, serving);
			IServer server = ServerConnector.ConnectUsingBrokers(connecting);
			server.Get();
			// The server stub is made when the connection is accepted, and the counter stub when
			// Get's reply encodes the counter.
			Assert.Equal(new[] { "server stub", "counter stub" }, serving.Made);
			Assert.Equal(new[] { "server proxy", "counter proxy" }, connecting.Made);
			ServerConnector.Disconnect(server);
		}
	}
}
