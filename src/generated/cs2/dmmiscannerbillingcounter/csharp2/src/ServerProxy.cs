using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
    #region Server Proxy
    /// <summary>
    /// This class implements a proxy for Server. It handles marshalling and
    /// sending of method calls to the server implementation.
    /// </summary>
    class ServerProxy : IServer, IProxy
    {
        #region Proxy life cycle

        // Flag whether we are in garbage collection handling (=dispose mode).
        private bool mDisposed = false;

        // This is the stub id, which identifies which particular object we are
        // talking to on the server.
        public int StubId { get; }

        // This is the ConnectionHandler, which handles communication to the server
        // for us.
        private ConnectionHandler mConnectionHandler;

        // The broker object used to create the proxy instances for the method calls.
        private readonly IInterfaceBrokers mBrokers;

        // This is the id of the remote module, which we use when sending messages.
        private readonly byte mModuleId;

        // This is the reference count we use, so we can keep track of the
        // remaining number of references this stub has.
        private int mReferenceCount = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            // The module id is looked up once and then sent in every outgoing message.
            mModuleId = mConnectionHandler.GetModuleId("dmmiscannerbillingcounter");
        }

        /// <summary>
        /// This class will free all memory it holds when called by the Garbage Collector.
        /// </summary>
        ~ServerProxy()
        {
            // An exception escaping a finalizer terminates the process, so every failure is
            // swallowed here.
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (System.Exception)
            {
                // Nothing we can do when this throws in the GC (we should never get here anyway)
            }
        }

        /// <summary>
        /// This methods releases the reference to this proxy object (i.e. the stub on the server side).
        /// </summary>
        public void ReleaseReferences()
        {
            // The flag is set first so the finalizer will not release a second time after an
            // explicit call.
            mDisposed = true;
            // When the connection is down, no message is sent, but the proxy is still removed
            // locally below.
            if (mConnectionHandler.IsConnected)
            {
                // The message is 13 bytes: stub id, module id, function id and the accumulated
                // count. The stub subtracts the whole count at once, so with three references it
                // receives 3 and not three separate messages.
                ByteStream msg = mConnectionHandler.Allocate(4+1+4+4);
                IntMarshaller.Encode(msg.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msg.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, (int)FunctionID.SERVER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, mReferenceCount, mConnectionHandler);
                ByteStream retValue = mConnectionHandler.Send(msg, true);
                mConnectionHandler.Free(retValue);
            }
            // The proxy is removed even when disconnected, so a later decode of this stub id
            // creates a fresh proxy.
            mConnectionHandler.RemoveProxy(StubId);
        }

        /// <summary>
        /// This method increases the reference count for the proxy by one.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            // The lock guards against concurrent decodes of the same stub id that reuse this
            // proxy.
            lock (this)
                mReferenceCount++;
        }

        /// <summary>
        /// Get the connection handler responsible for this proxy.
        /// </summary>
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }

        #endregion
        #region Proxy implementation Get
        public Ixvera.IFace.Dmmi.ICounterServer Get()
        {
            // Get takes no parameters, so the message is only the 9-byte header.
            int msgOutSize = 4+1+4+0;
            ByteStream msgOut = mConnectionHandler.Allocate(msgOutSize);
            IntMarshaller.Encode(msgOut.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(msgOut.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(msgOut.Writer, (int)FunctionID.SERVER_GET, mConnectionHandler);
            ByteStream msgIn = mConnectionHandler.Send(msgOut, true);
            // A null reply means the connection dropped. The result cannot be produced without it.
            Ixvera.Proglibs.Dus.Dus.Assert(msgIn!=null, "The connection was lost unexpectedly during method call but 'Server.Get' has a return value or out params!");
            // The counter server reference is decoded through the Dmmi marshaller, which uses the
            // same brokers.
            Ixvera.IFace.Dmmi.ICounterServer vRetVal = Ixvera.IFace.Dmmi.CounterServerMarshaller.Decode(msgIn.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(msgIn); 
            GC.KeepAlive(this); // try to avoid this being garbage collected when a stub-sided garbage collection runs (could destruct proxy before return value is used)
            return vRetVal;
        }
        #endregion
    }
    #endregion
}
