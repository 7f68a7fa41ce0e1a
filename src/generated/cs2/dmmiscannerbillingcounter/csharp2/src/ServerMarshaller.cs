using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
    #region Server Marshaller
    /// <summary>
    /// Marshaller for 'Server'. This class handles marshalling
    /// and demarshalling of method parameters used in a remote method call via Ipc2.
    /// </summary>
    public static class ServerMarshaller
    {
        /// <summary>
        /// Get the size of the marshalled object
        /// </summary>
        /// <param name="value">The Server instance which will be marshalled.</param>
        /// <returns>The size of the marshalled data in bytes.</returns>
        public static int SizeOf(IServer value)
        {
            // Only the 4-byte stub id goes on the wire, so the size never depends on the value.
            return 4; // int
        }

        /// <summary>
        /// This method takes a Server instance and marshals it into a protocol message.
        /// </summary>
        /// <param name="toSend">Stream holding whole protocol message with header and payload.</param>
        /// <param name="server">The Server instance to marshall.</param>
        /// <param name="ch">The 'ConnectionHandler' for the connection which will transport the data.</param>
        /// <param name="brokers">The broker object used to create a stub for the given object.</param>
        public static void Encode(BinaryWriter toSend, IServer server, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // On the client the value must be a proxy, and only its stub id is sent back to the
            // server.
            if (!ch.IsServer) // access from client / proxy
            {
                IProxy proxy = server as IProxy;
                toSend.Write(proxy.StubId);
                return;
            }

            // on server side we have a concrete implementation
            IStub stub = ch.GetOrCreateStub(server, typeof (IServer), (key, id, handler) =>
					{
						// On the server the same object maps to one stub per connection, and a
						// stub is created on first use.
						return brokers.Dmmiscannerbillingcounter.MakeServerStub(key, id, handler, brokers, server);
					});
            toSend.Write(stub.Id);
        }


        /// <summary>
        /// This method takes a stream of data and extracts a Server object from
        /// it, which is used in a remote Ipc2 call as parameter or return value.
        /// </summary>
        /// <param name="data">Stream holding data to read.</param>
        /// <param name="ch">The 'ConnectionHandler' for the connection which is transporting the data.</param>
        /// <param name="brokers">The broker object used to create a proxy for the given object.</param>
        /// <returns>A Server instance assembled from the demarshalled data</returns>
        public static IServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IServer server = null;
            // The id is read before the branch because both sides consume exactly these 4 bytes.
            int id = data.ReadInt32();
            if (!ch.IsServer) // access from client / proxy
            {
                // An existing proxy for this stub id is reused. A new one is made only for an
                // unknown id.
                server = ch.GetOrCreateProxy(id, (stubId, handler) => brokers.Dmmiscannerbillingcounter.MakeServerProxy(stubId, handler, brokers)) as IServer;
            }
            else
            {
                // on server side we have a concrete implementation.
                IStub stub = ch.GetStub(id);
                // On the server side the id is turned back into the local object the stub wraps,
                // not a proxy.
                server = brokers.Dmmiscannerbillingcounter.GetServerInstance(stub);
            }
            return server;
        }

    }
    #endregion
}
