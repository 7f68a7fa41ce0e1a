/*
 * Runs as either end of a remote connection, chosen by the first argument, and exits with 0 on
 * success, 1 when connecting fails and 2 on a bad mode. The client calls Get twice and prints each
 * result's type and stub id and whether both are one reference. It then releases the first
 * result's references and calls Get again to print the stub id it gets back.
 */
using System;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Dmmiscannerbillingcounter;
using Ixvera.Proglibs.Ipc2;

// 'server' publishes an IServer until Enter or end of input; 'client [host]' connects to it and calls Get().
class CounterServer : ICounterServer
{
}

class Server : IServer
{
	/// <summary>
	/// One shared instance, so every Get hands out the same object and the serving side can reuse
	/// one stub for it.
	/// </summary>
	private readonly ICounterServer mCounter = new CounterServer();

	public ICounterServer Get()
	{
		Console.WriteLine("Get() called");
		return mCounter;
	}
}

static class Program
{
	static int Main(string[] args)
	{
		string mode = args.Length > 0 ? args[0] : "";
		if (mode == "server")
		{
			ServerConnector.RegisterServer(new Server());
			Console.WriteLine("Serving DMMISCANNERBILLINGCOUNTER; press Enter to stop.");
			Console.ReadLine();
			ServerConnector.UnregisterServer();
			return 0;
		}
		if (mode != "client")
		{
			Console.Error.WriteLine("usage: example server | client [host]");
			return 2;
		}
		IServer server;
		try
		{
			server = ServerConnector.Connect(args.Length > 1 ? args[1] : null);
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Cannot connect: " + e.Message);
			return 1;
		}
		ICounterServer first = server.Get();
		ICounterServer second = server.Get();
		Console.WriteLine("Get() 1: " + first.GetType().Name + ", stub id " + ((IProxy)first).StubId);
		Console.WriteLine("Get() 2: " + second.GetType().Name + ", stub id " + ((IProxy)second).StubId);
		Console.WriteLine("Same object: " + ReferenceEquals(first, second));
		((IProxy)first).ReleaseReferences();
		Console.WriteLine("Released; Get() 3: stub id " + ((IProxy)server.Get()).StubId);
		ServerConnector.Disconnect(server);
		return 0;
	}
}
