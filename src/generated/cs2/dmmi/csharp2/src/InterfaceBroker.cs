using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Dmmi
{
	/// <summary>
	/// This class is a type broker, which will generate proxy objects and 
	/// stubs for the 'Dmmi' interface.
	/// </summary>
	public class InterfaceBroker
	{
		#region CounterServer creation
		/// <summary>
		/// This method creates a proxy object for the 'CounterServer' interface.
		/// </summary>
		/// <param name="id">Identifier for the stub</param>
		/// <param name="ch">The connection handler</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		/// <returns>A new instance of CounterServerProxy</returns>
		public virtual IProxy MakeCounterServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			// Virtual so a subclass can record or replace what is made, as the tests do; the new
			// proxy starts with a count of 1.
			return new CounterServerProxy(id, ch);
		}
		#endregion

		#region CounterServer stub creation
		/// <summary>
		/// This method creates a new stub object for the 'CounterServer' interface.
		/// </summary>
		/// <param name="key">The key to identify the instance this stub wraps.</param>
		/// <param name="id">Identifier for the stub</param>
		/// <param name="ch">The connection handler</param>
		/// <param name="brokers">The broker object, which creates the classes.</param>
		/// <param name="instance">The instance this stub wraps.</param>
		/// <returns>A new instance of the stub.</returns>
		public virtual IStub MakeCounterServerStub(Object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ICounterServer instance)
		{
			// The new stub starts with a reference count of 1.
			return new CounterServerStub(key, id, ch, instance);
		}
		#endregion

		#region Get counter server instance from stub
		/// <summary>
		/// This method returns the concrete instance of the counter server wrapped by the stub.
		/// </summary>
		/// <param name="stub">The stub object.</param>
		/// <returns>The counter server instance wrapped by the stub</returns>
		public virtual ICounterServer GetCounterServerInstance(IStub stub)
		{
			// Only a CounterServerStub works here: another IStub, or null, makes the cast give
			// null and the member access throw NullReferenceException.
			return (stub as CounterServerStub).Instance;
		}
		#endregion
	}
}
