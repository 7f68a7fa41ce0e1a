// Stand-in for the maker's Ixvera.Proglibs.Ipc2 (not the real runtime): one TCP connection, carrying calls as
// frames (their length, then their bytes) and keeping the stubs (serving side) and proxies (client side) of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Ixvera.Proglibs.Ipc2
{
	public class ConnectionHandler
	{
		private readonly TcpClient mClient;
		private readonly BinaryReader mIn;
		private readonly BinaryWriter mOut;

		// Module ids are indexes into this list.
		private readonly List<string> mReferencedModules;

		private readonly Dictionary<int, IStub> mStubs = new Dictionary<int, IStub>();
		private readonly Dictionary<(object, Type), IStub> mStubsByKey = new Dictionary<(object, Type), IStub>();
		private int mNextStubId;

		// Proxies are held weakly, so that an unused proxy's finalizer can release its stub.
		private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();

		public bool IsServer { get; }
		public bool IsConnected { get; private set; } = true;

		internal ConnectionHandler(TcpClient client, bool isServer, List<string> referencedModules)
		{
			mClient = client;
			mClient.NoDelay = true;
			mIn = new BinaryReader(client.GetStream());
			mOut = new BinaryWriter(client.GetStream());
			IsServer = isServer;
			mReferencedModules = referencedModules;
		}

		public byte GetModuleId(string module)
		{
			return (byte)mReferencedModules.IndexOf(module);
		}

		public ByteStream Allocate(int size)
		{
			return new ByteStream(new MemoryStream(size));
		}

		public void Free(ByteStream data)
		{
			data?.Stream.Dispose();
		}

		// Sends a call and returns its reply, or null when the connection is lost. Every call of this stand-in is
		// answered, so each send waits for its reply.
		public ByteStream Send(ByteStream msg, bool waitForReply)
		{
			lock (mOut)
			{
				if (!IsConnected)
					return null;
				try
				{
					Write(msg);
					return Read();
				}
				catch (IOException)
				{
					Close();
					return null;
				}
			}
		}

		internal void Close()
		{
			lock (mOut)
			{
				IsConnected = false;
				mClient.Close();
			}
		}

		// Serving side: hands each call to the stub it names and sends back the reply, until the connection ends.
		internal void Serve()
		{
			while (true)
			{
				ByteStream data = Read();
				ByteStream reply = GetStub(data.Reader.ReadInt32()).Receive(data, this);
				Write(reply);
				Free(reply);
			}
		}

		private void Write(ByteStream msg)
		{
			mOut.Write((int)msg.Stream.Length);
			msg.Stream.WriteTo(mOut.BaseStream);
		}

		private ByteStream Read()
		{
			return new ByteStream(new MemoryStream(mIn.ReadBytes(mIn.ReadInt32())));
		}

		// Returns the stub of the object, with its reference count raised, or a new one.
		public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> makeStub)
		{
			lock (mStubs)
			{
				if (mStubsByKey.TryGetValue((key, type), out IStub stub))
					stub.IncreaseReferenceCount();
				else
				{
					stub = makeStub(key, mNextStubId++, this);
					mStubs[stub.Id] = stub;
					mStubsByKey[(key, type)] = stub;
				}
				return stub;
			}
		}

		public IStub GetStub(int id)
		{
			lock (mStubs)
				return mStubs[id];
		}

		// Lowers the stub's reference count and drops the stub when it reaches 0.
		public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
		{
			lock (mStubs)
			{
				if (stub.DecreaseReferenceCount(amount) == 0)
				{
					mStubs.Remove(stub.Id);
					mStubsByKey.Remove((stub.Key, type));
				}
			}
		}

		// Returns the live proxy of the stub, with its reference count raised, or a new one.
		public IProxy GetOrCreateProxy(int stubId, Func<int, ConnectionHandler, IProxy> makeProxy)
		{
			lock (mProxies)
			{
				if (mProxies.TryGetValue(stubId, out WeakReference<IProxy> reference) && reference.TryGetTarget(out IProxy proxy))
					proxy.IncreaseReferenceCount();
				else
				{
					proxy = makeProxy(stubId, this);
					mProxies[stubId] = new WeakReference<IProxy>(proxy);
				}
				return proxy;
			}
		}

		public void RemoveProxy(int stubId)
		{
			lock (mProxies)
				mProxies.Remove(stubId);
		}
	}
}
