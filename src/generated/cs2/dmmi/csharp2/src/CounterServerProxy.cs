using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmi
{
    #region CounterServer Proxy
    /// <summary>
    /// This class implements a proxy for CounterServer. It handles the reference
    /// life cycle of the counter server implementation it stands for.
    /// </summary>
    class CounterServerProxy : ICounterServer, IProxy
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

        // This is the id of the remote module, which we use when sending messages.
        private readonly byte mModuleId;

        // This is the reference count we use, so we can keep track of the
        // remaining number of references this stub has.
        private int mReferenceCount = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal CounterServerProxy(int stubId, ConnectionHandler connectionHandler)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            // The module id is looked up once by name and sent with every message from this proxy.
            mModuleId = mConnectionHandler.GetModuleId("dmmi");
        }

        /// <summary>
        /// This class will free all memory it holds when called by the Garbage Collector.
        /// </summary>
        ~CounterServerProxy()
        {
            try
            {
                // A proxy released by hand is not released again here, which would lower the
                // server's count twice. Anything thrown is swallowed because an exception leaving
                // a finalizer ends the process.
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
            // Set before sending, so the finalizer skips the release even if the send below fails.
            mDisposed = true;
            // Without a connection nothing is sent, but the proxy is still removed from the
            // handler.
            if (mConnectionHandler.IsConnected)
            {
                // 4+1+4+4 = 13 bytes: stub id (int), module id (byte), function id (int),
                // reference count (int).
                ByteStream msg = mConnectionHandler.Allocate(4+1+4+4);
                IntMarshaller.Encode(msg.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msg.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, (int)FunctionID.COUNTERSERVER__REMOVE_REF, mConnectionHandler);
                // The whole count goes at once: a proxy handed out twice has count 2 and lowers
                // the stub by 2.
                IntMarshaller.Encode(msg.Writer, mReferenceCount, mConnectionHandler);
                ByteStream retValue = mConnectionHandler.Send(msg, true);
                // The reply carries nothing to read and is only freed.
                mConnectionHandler.Free(retValue);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        /// <summary>
        /// This method increases the reference count for the proxy by one.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            lock (this)
                mReferenceCount++;
        }

        #endregion
    }
    #endregion
}
