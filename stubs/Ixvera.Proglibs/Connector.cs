// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): publishes registered server objects to
// other processes over TCP and opens connections to them. One listener per process serves every registered
// module on the port of the setting IPC2_PORT (DefaultPort when it is not set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
	public class Connector
	{
		private const int DefaultPort = 47011;

		private record Registration(bool AllowRemote, Type Type, object Instance,
			Func<object, int, ConnectionHandler, IStub> MakeStub, List<string> ReferencedModules);

		// The modules registered in this process, by name.
		private static readonly Dictionary<string, Registration> sRegistrations = new Dictionary<string, Registration>();
		private static TcpListener sListener;

		// The module this connector registered.
		private string mModule;

		// The protocol checksum of the module; this stand-in keeps it but does not compare it.
		private string mProtocolChksum;

		private static int Port
		{
			get
			{
				string port = Environment.GetEnvironmentVariable("IPC2_PORT");
				return port == null ? DefaultPort : int.Parse(port);
			}
		}

		public void SetProtocolChksum(string chksum)
		{
			mProtocolChksum = chksum;
		}

		public void RegisterServerImpl(string module, bool allowRemote, Type type, object instance,
			Func<object, int, ConnectionHandler, IStub> makeStub, List<string> referencedModules)
		{
			lock (sRegistrations)
			{
				if (sListener == null)
				{
					TcpListener listener = TcpListener.Create(Port);
					listener.Start();
					sListener = listener;
					new Thread(Listen) { IsBackground = true }.Start();
				}
				sRegistrations[module] = new Registration(allowRemote, type, instance, makeStub, referencedModules);
				mModule = module;
			}
		}

		public void UnregisterServerImpl()
		{
			lock (sRegistrations)
				sRegistrations.Remove(mModule);
		}

		// Connects to the module, which the serving side may refuse; throws when refused or when nothing listens.
		public ConnectionHandler ConnectImpl(string module, string host, List<string> referencedModules)
		{
			TcpClient client = new TcpClient(host ?? "localhost", Port);
			new BinaryWriter(client.GetStream()).Write(module);
			string refusal = new BinaryReader(client.GetStream()).ReadString();
			if (refusal.Length > 0)
			{
				client.Close();
				throw new IOException(refusal);
			}
			return new ConnectionHandler(client, false, referencedModules);
		}

		public void DisconnectImpl(ConnectionHandler ch)
		{
			ch.Close();
		}

		private static void Listen()
		{
			while (true)
			{
				TcpClient client = sListener.AcceptTcpClient();
				new Thread(() => Accept(client)) { IsBackground = true }.Start();
			}
		}

		// Reads the module a client asks for and serves it on this connection, unless it is not registered, or the
		// client is not on this machine and the module was registered without allowRemote.
		private static void Accept(TcpClient client)
		{
			try
			{
				string module = new BinaryReader(client.GetStream()).ReadString();
				Registration registration;
				lock (sRegistrations)
					sRegistrations.TryGetValue(module, out registration);
				IPAddress peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
				bool local = IPAddress.IsLoopback(peer) || peer.Equals(((IPEndPoint)client.Client.LocalEndPoint).Address);
				string refusal = registration == null ? "Module " + module + " is not served"
					: registration.AllowRemote || local ? "" : "Module " + module + " accepts connections from this machine only";
				new BinaryWriter(client.GetStream()).Write(refusal);
				if (refusal.Length > 0)
					return;
				ConnectionHandler ch = new ConnectionHandler(client, true, registration.ReferencedModules);
				ch.GetOrCreateStub(registration.Instance, registration.Type, registration.MakeStub);
				ch.Serve();
			}
			catch (IOException)
			{
				// the client went away
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Ipc2: connection closed: " + e.Message);
			}
			finally
			{
				client.Close();
			}
		}
	}
}
