using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	/// <summary>
	/// This is the client connector class.
	/// </summary>
	public class ServerConnector : Connector
	{
		// The connector to use as singleton for the module.
		private static ServerConnector sInstance = new ServerConnector();
		/// <summary>
		/// This must equal SERVER_VERSION in ServerStub. Connect asserts on any mismatch.
		/// </summary>
		private const string CLIENT_VERSION ="18.0.0";

		#region Server registration
		/// <summary>
		/// Registers a concrete server object, which implements the Server
		/// class. This makes the object available for remote clients.
		/// </summary>
		/// <param name="instance">The server implementation.</param>
		public static void RegisterServer(IServer instance)
		{
			// Remote access is off unless the caller passes allowRemote.
			RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
		}

		/// <summary>
		/// Registers a concrete server object, which implements the Server
		/// class. This makes the object available for remote clients.
		/// </summary>
		/// <param name="instance">The server implementation.</param>
		/// <param name="allowRemote">Controls whether remote communication is allowed.</param>
		public static void RegisterServer(IServer instance, bool allowRemote)
		{
			RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
		}

		/// <summary>
		/// Registers a concrete server object, which implements the Server
		/// class. This makes the object available for remote clients.
		/// </summary>
		/// <param name="instance">The server implementation.</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		public static void RegisterServerUsingBrokers(IServer instance, IInterfaceBrokers brokers)
		{
			RegisterServerUsingBrokers(instance, false, brokers);
		}

		/// <summary>
		/// Registers a concrete server object, which implements the Server
		/// class. This makes the object available for remote clients.
		/// </summary>
		/// <param name="instance">The server implementation.</param>
		/// <param name="allowRemote">Controls whether remote communication is allowed.</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		public static void RegisterServerUsingBrokers(IServer instance, bool allowRemote, IInterfaceBrokers brokers)
		{
			// The checksum is set before registering, so it is in place before any client can
			// connect.
			sInstance.SetProtocolChksum("635FE365566625679AFCDDE7CE523959");
			// This list must match the one in ConnectUsingBrokers, because both sides declare the
			// same referenced modules.
			List<string> referencedModules = new List<string>{"dmmiscannerbillingcounter", "dmmi", "devicecontrol"};
			sInstance.RegisterServerImpl(Defines.ModuleName, allowRemote, typeof(IServer), instance,
				(key, id, ch) =>
				{
					// A stub is created per connection, and every stub wraps the same instance.
					return brokers.Dmmiscannerbillingcounter.MakeServerStub(key, id, ch, brokers, instance);
				}, referencedModules);
		}

		/// <summary>
		/// Unregisters the concrete server object, which implements the given
		/// interface and previously registered with one of the RegisterServer*
		/// methods.
		/// </summary>
		public static void UnregisterServer()
		{
			sInstance.UnregisterServerImpl();
		}
		#endregion

		#region Server connection
		/// <summary>
		/// Connects to the server implementation.
		/// </summary>
		/// <returns>The Server Client</returns>
		public static IServer Connect()
		{
			// A null host means the connection goes to localhost.
			return ConnectUsingBrokers(null, new InterfaceBrokers());
		}

		/// <summary>
		/// Connects to the server implementation.
		/// </summary>
		/// <param name="host">The hostname (or 'null' for localhost)</param>
		/// <returns>The Server Client</returns>
		public static IServer Connect(string host)
		{
			return ConnectUsingBrokers(host, new InterfaceBrokers());
		}

		/// <summary>
		/// Connects to the 'local' server implementation instance's proxy.
		/// </summary>
		/// <param name="brokers">A broker object used to create the proxies.</param>
		/// <returns>The Server Client</returns>
		public static IServer ConnectUsingBrokers(IInterfaceBrokers brokers)
		{
			return ConnectUsingBrokers(null, brokers);
		}

		/// <summary>
		/// Connects to the server implementation.
		/// </summary>
		/// <param name="host">The hostname (or 'null' for localhost)</param>
		/// <param name="brokers">A broker object used to create the proxies.</param>
		/// <returns>The Server Client</returns>
		public static IServer ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
		{
			List<string> referencedModules = new List<string>{"dmmiscannerbillingcounter", "dmmi", "devicecontrol"};
			// The module name and referenced modules must match what the server registered.
			ConnectionHandler ch = sInstance.ConnectImpl(Defines.ModuleName, host, referencedModules);
			// The message is 9 bytes (int, byte, int), the same layout as a proxy call header.
			// Every field is zero, and zero in the function slot is SERVER__CONNECT.
			ByteStream msg = ch.Allocate(4+1+4);
			IntMarshaller.Encode(msg.Writer, (int)FunctionID.SERVER__CONNECT, ch);
			ByteMarshaller.Encode(msg.Writer, (byte)0, ch);
			IntMarshaller.Encode(msg.Writer, 0, ch);
			// The stub replies with the Server reference first and the version string second. The
			// two decodes below must keep that order.
			ByteStream ret = ch.Send(msg, true);
			IServer connection = ServerMarshaller.Decode(ret.Reader, ch, brokers);
			string remVersion = StringMarshaller.Decode(ret.Reader, ch);
			// The reply buffer is freed before the version check, so an assert does not leave it
			// held.
			ch.Free(ret);
			Ixvera.Proglibs.Dus.Dus.Assert(remVersion==CLIENT_VERSION, 
				"Server version differs from client version (" + remVersion + " != " + CLIENT_VERSION + ")");
			return connection;
		}
		#endregion

		#region Server disconnection
		/// <summary>
		/// Disconnects from the server implementation.
		/// </summary>
		/// <param name="connectorProxy">The connection to the server as returned by Connect*.</param>
		public static void Disconnect(IServer connectorProxy)
		{
			// The argument must be a proxy returned by Connect. Passing a local implementation
			// makes the cast null and throws.
			sInstance.DisconnectImpl((connectorProxy as ServerProxy).GetConnectionHandler());
		}
		#endregion
	}
}
