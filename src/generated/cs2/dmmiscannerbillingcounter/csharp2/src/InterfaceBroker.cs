using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmiscannerbillingcounter
{
	/// <summary>
	/// This class is a type broker, which will generate proxy objects and 
	/// stubs for the 'Dmmiscannerbillingcounter' interface.
	/// </summary>
	public class InterfaceBroker
	{
		#region Server creation
		/// <summary>
		/// This method creates a proxy object for the 'Server' interface.
		/// </summary>
		/// <param name="id">Identifier for the stub</param>
		/// <param name="ch">The connection handler</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		/// <returns>A new instance of ServerProxy</returns>
		public virtual IProxy MakeServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			// This is virtual so a custom broker can return its own proxy type. The marshaller
			// reaches this call only on the client side.
			return new ServerProxy(id, ch, brokers);
		}
		#endregion

		#region Server stub creation
		/// <summary>
		/// This method creates a new stub object for the 'Server' interface.
		/// </summary>
		/// <param name="key">The key to identify the instance this stub wraps.</param>
		/// <param name="id">Identifier for the stub</param>
		/// <param name="ch">The connection handler</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		/// <param name="instance">The instance this stub wraps.</param>
		/// <returns>A new instance of the stub.</returns>
		public virtual IStub MakeServerStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServer instance)
		{
			// The key lets the connection find and reuse the stub for the same object, so one
			// object is not wrapped twice.
			return new ServerStub(key, id, ch, brokers, instance);
		}
		#endregion

		#region Get server instance from stub
		/// <summary>
		/// This method returns the concrete instance of the server wrapped by the stub.
		/// </summary>
		/// <param name="stub">The stub object.</param>
		/// <returns>The server instance wrapped by the stub</returns>
		public virtual IServer GetServerInstance(IStub stub)
		{
			// The stub must be a ServerStub. For any other type the cast yields null and reading
			// Instance throws.
			return (stub as ServerStub).Instance;
		}
		#endregion
	}
}
