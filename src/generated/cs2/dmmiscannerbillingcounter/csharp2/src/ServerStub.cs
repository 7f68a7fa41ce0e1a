using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
    #region Server Stub
    /// <summary>
    /// This class implements a stub for the interface 'Server'.
    /// </summary>
    class ServerStub : IStub
    {
        #region Stub life cycle

        // This is the concrete Server object instance, the stub wraps.
        internal IServer Instance { get; }
        
        // This is the stub instance id, which is given to the client side proxy and identifies this stub.
        public int Id { get; }
        
        // This is the key used to find the stub instance in the hash map of ConnectionHandler.
        public object Key { get; }
        
        // This is the module id of this module (only fetched once from ConnectionHandler).
        private readonly byte mModuleId;
        
        // This is the ConnectionHandler, which handles communication to the client for us.
        private readonly ConnectionHandler mConnection;

        // The broker object used to create proxy and stub instances when marshalling and creating connections.
        private readonly IInterfaceBrokers mBrokers;

        // This is the version string given to the protocol handshake.
        private const string SERVER_VERSION = "18.0.0";

        // This is the reference count we use, so we can keep track of the
        // remaining number of references this stub has.
        private int mReferenceCount = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServer instance)
        {
            // The module id is fetched once, which matches the lookup done by the proxy.
            mModuleId = ch.GetModuleId("dmmiscannerbillingcounter");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }
        #endregion

        /// <summary>
        /// Determines if the method call should be logged (e.g. otherwise the log gets spammed with the same entries over and over again).
        /// </summary>
        public bool LogCall(int methodId)
        {
            // This always returns true, so every method id is logged.
            return true; // no removed interface or method so log all calls.
        }

        #region Stub implementation of Server
        /// <summary>
        /// Receive an incoming method call of 'Server'.
        /// </summary>
        /// <param name="data">The payload received via IPC2.</param>
        /// <param name="ch">The connection handler to use and recycle the data buffer.</param>
        /// <returns>A Ipc2 message containing the return value and/or out params created from the instance.</returns>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toSend = null;
            // The byte is read only to move the reader to the function id.
            ByteMarshaller.Decode(data.Reader, ch); // module id (ignore)
            int function = IntMarshaller.Decode(data.Reader, ch);
            // Unknown numbers still cast without error and fall to the default branch.
            FunctionID fid = (FunctionID)function;
            switch (fid)
            {
            case FunctionID.SERVER__CONNECT: // init of version and preparing marshaller (server side)
                int init = 0;
                // The reply size is summed before allocating: 4 bytes for the Server id plus the
                // encoded version string.
                init += ServerMarshaller.SizeOf(Instance);
                init += StringMarshaller.SizeOf(SERVER_VERSION);
                toSend = ch.Allocate(init);
                // The request holds no more data, so it is freed before the reply is written.
                ch.Free(data);
                // The reference goes first and the version second. ConnectUsingBrokers decodes
                // them in that order.
                ServerMarshaller.Encode(toSend.Writer, Instance, ch, mBrokers);
                StringMarshaller.Encode(toSend.Writer, SERVER_VERSION, ch);
                break;
            case FunctionID.SERVER__REMOVE_REF: // remove stub is handled here so stubs can be reliably destroyed only when all proxies are gone.
                // The amount is the proxy's batched reference count, for example 3 for three
                // references that are dropped together.
                int amount = IntMarshaller.Decode(data.Reader, ch);
                // The decrease goes through the connection, which locks its stub tables and can
                // remove this stub.
                DecreaseReferenceCountLocked(amount);
                // An empty reply is still returned, because the proxy waits for one and then frees
                // it.
                toSend = ch.Allocate(0);
                ch.Free(data);
                break;
            case FunctionID.SERVER_GET:
            {
                // Get has no parameters, so the request is freed before calling the
                // implementation.
                ch.Free(data);
                Ixvera.IFace.Dmmi.ICounterServer vRetVal = Instance.Get();
                int msgOutSize = 0;
                // The size must be known before allocating, so the return value is measured before
                // it is encoded.
                msgOutSize += Ixvera.IFace.Dmmi.CounterServerMarshaller.SizeOf(vRetVal);
                toSend = ch.Allocate(msgOutSize);
                Ixvera.IFace.Dmmi.CounterServerMarshaller.Encode(toSend.Writer, vRetVal, ch, mBrokers);
            }
            break;
            default:
                // For an unknown function toSend stays null.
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
            mReferenceCount++;
        }

        /// <summary>
        /// This methods decreases the reference count for the stub.
        /// </summary>
        /// <param name="amount">The reference count to decrease the stub by (the remote reference count is batched when removing
        /// a reference so we can remove many at once and send it to the server only once).</param>
        public int DecreaseReferenceCount(int amount)
        {
            // For example, a count of 3 and an amount of 3 give 0. Going below 0 triggers the
            // assert.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount>=0, "Negative reference count");
            return mReferenceCount;
        }

        /// <summary>
        /// This methods decreases the reference count for the stub. In
        /// contrast to DecreaseReferenceCount this method will call the method
        /// of the connection to lock the handler data structures for
        /// concurrency.
        /// </summary>
        /// <param name="amount">The reference count to decrease the stub by (the remote reference count is batched when removing
        /// a reference so we can remove many at once and send it to the server only once).</param>
        private void DecreaseReferenceCountLocked(int amount)
        {
            // This is used instead of DecreaseReferenceCount so the handler's locking covers the
            // change.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IServer));
        }
        #endregion
    }
    #endregion
}
