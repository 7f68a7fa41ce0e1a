using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmi
{
    #region CounterServer Marshaller
    /// <summary>
    /// Marshaller for 'CounterServer'. This class handles marshalling
    /// and demarshalling of method parameters used in a remote method call via Ipc2.
    /// </summary>
    public static class CounterServerMarshaller
    {
        /// <summary>
        /// Get the size of the marshalled object
        /// </summary>
        /// <param name="value">The CounterServer instance which will be marshalled.</param>
        /// <returns>The size of the marshalled data in bytes.</returns>
        public static int SizeOf(ICounterServer value)
        {
            // The reference travels as its 4-byte stub id alone, on the server and on the client
            // side.
            return 4; // int
        }

        /// <summary>
        /// This method takes a CounterServer instance and marshals it into a protocol message.
        /// </summary>
        /// <param name="toSend">Stream holding whole protocol message with header and payload.</param>
        /// <param name="counterServer">The CounterServer instance to marshall.</param>
        /// <param name="ch">The 'ConnectionHandler' for the connection which will transport the data.</param>
        /// <param name="brokers">The broker object used to create a stub for the given object.</param>
        public static void Encode(BinaryWriter toSend, ICounterServer counterServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // A client only ever holds proxies it received, so it sends the stub id back; an
            // object that is not an IProxy makes the cast below give null and the Write throw.
            if (!ch.IsServer) // access from client / proxy
            {
                IProxy proxy = counterServer as IProxy;
                toSend.Write(proxy.StubId);
                return;
            }

            // on server side we have a concrete implementation
            IStub stub = ch.GetOrCreateStub(counterServer, typeof (ICounterServer), (key, id, handler) =>
					{
						return brokers.Dmmi.MakeCounterServerStub(key, id, handler, brokers, counterServer);
					});
            toSend.Write(stub.Id);
        }


        /// <summary>
        /// This method takes a stream of data and extracts a CounterServer object from
        /// it, which is used in a remote Ipc2 call as parameter or return value.
        /// </summary>
        /// <param name="data">Stream holding data to read.</param>
        /// <param name="ch">The 'ConnectionHandler' for the connection which is transporting the data.</param>
        /// <param name="brokers">The broker object used to create a proxy for the given object.</param>
        /// <returns>A CounterServer instance assembled from the demarshalled data</returns>
        public static ICounterServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ICounterServer counterServer = null;
            // Decode must read exactly what Encode writes, one 4-byte id, or later fields of the
            // message go out of step.
            int id = data.ReadInt32();
            if (!ch.IsServer) // access from client / proxy
            {
                // The cast gives null if the handler returns a proxy of another interface for this
                // id.
                counterServer = ch.GetOrCreateProxy(id, (stubId, handler) => brokers.Dmmi.MakeCounterServerProxy(stubId, handler, brokers)) as ICounterServer;
            }
            else
            {
                // on server side we have a concrete implementation.
                IStub stub = ch.GetStub(id);
                // The id must name a CounterServerStub; any other stub makes
                // GetCounterServerInstance throw NullReferenceException.
                counterServer = brokers.Dmmi.GetCounterServerInstance(stub);
            }
            return counterServer;
        }

    }
    #endregion
}
