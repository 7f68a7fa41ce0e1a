using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmi
{
    #region CounterServer Stub
    /// <summary>
    /// This class implements a stub for the interface 'CounterServer'.
    /// </summary>
    class CounterServerStub : IStub
    {
        #region Stub life cycle

        // This is the concrete CounterServer object instance, the stub wraps.
        internal ICounterServer Instance { get; }
        
        // This is the stub instance id, which is given to the client side proxy and identifies this stub.
        public int Id { get; }
        
        // This is the key used to find the stub instance in the hash map of ConnectionHandler.
        public object Key { get; }
        
        // This is the ConnectionHandler, which handles communication to the client for us.
        private readonly ConnectionHandler mConnection;

        // This is the reference count we use, so we can keep track of the
        // remaining number of references this stub has.
        private int mReferenceCount = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal CounterServerStub(object key, int id, ConnectionHandler ch, ICounterServer instance)
        {
            Key = key;
            Id = id;
            mConnection = ch;
            Instance = instance;
        }
        #endregion

        #region Stub implementation of CounterServer
        /// <summary>
        /// Receive an incoming method call of 'CounterServer'.
        /// </summary>
        /// <param name="data">The payload received via IPC2.</param>
        /// <param name="ch">The connection handler to use and recycle the data buffer.</param>
        /// <returns>A Ipc2 message containing the return value and/or out params created from the instance.</returns>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toSend = null;
            // Reading starts at the module id, so the stub id the proxy wrote first must already
            // be consumed before Receive. The module id is read only to reach the function id.
            ByteMarshaller.Decode(data.Reader, ch); // module id (ignore)
            int function = IntMarshaller.Decode(data.Reader, ch);
            switch ((FunctionID)function)
            {
            case FunctionID.COUNTERSERVER__REMOVE_REF: // remove stub is handled here so stubs can be reliably destroyed only when all proxies are gone.
                // amount is the proxy's whole reference count, so one message can undo several
                // hand-outs of this stub.
                int amount = IntMarshaller.Decode(data.Reader, ch);
                mConnection.DecreaseStubReferenceCount(this, amount, typeof(ICounterServer));
                // The reply to a reference removal is empty.
                toSend = ch.Allocate(0);
                // data is freed only after amount has been read from it.
                ch.Free(data);
                break;
            default:
                Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: "+function);
                break;
            }
            return toSend;
        }

        /// <summary>
        /// This methods increases the reference count for the stub.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            // The count starts at 1 for the reference sent when the stub was made; each further
            // hand-out adds one.
            mReferenceCount++;
        }

        /// <summary>
        /// This methods decreases the reference count for the stub.
        /// </summary>
        /// <param name="amount">The reference count to decrease the stub by.</param>
        public int DecreaseReferenceCount(int amount)
        {
            // At 0 no proxy holds the stub any more, and the returned value lets the caller drop
            // it; below 0 the assertion fails.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount>=0, "Negative reference count");
            return mReferenceCount;
        }
        #endregion
    }
    #endregion
}
