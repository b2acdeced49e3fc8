using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{
	public delegate void Handler<TSender, TValue>(TSender sender, TValue value);

	/// <summary>
	/// One connection to one controller, carrying whole messages.
	/// </summary>
	public interface ITransport
	{
		/// <summary>The controller's address as text.</summary>
		String Host			{ get; }
		bool IsConnected	{ get; }

		event Handler<ITransport, bool> ConnectionChanged;

		void Connect();
		void Send(String message);

		/// <summary>Waits at most timeout ms for one whole message.</summary>
		String Receive(int timeout);
	}
}
