/*
 * Connection state lives in m_client alone. Connect sets it last and raises true; Close clears it
 * and raises false. Send and Receive call Close before rethrowing, so the protocol layer sees
 * IsConnected false and reconnects on its next request.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC
{
	/// <summary>
	/// TCP to the controller's boot service on Port; each message is one length-prefixed UTF-8
	/// string. A failure while sending or receiving closes the connection, raises
	/// ConnectionChanged(false) and is rethrown.
	/// </summary>
	public class Transport : ITransport
	{
		public const int Port = 5515;

		public event Handler<ITransport, bool> ConnectionChanged;

		public Transport(IPAddress address)
		{
			m_address = address;
		}

		public String Host			{ get { return m_address.ToString(); } }
		public bool IsConnected		{ get { return m_client != null; } }

		public void Connect()
		{
			// Uses the address's own family, so IPv4 and IPv6 addresses both work.
			TcpClient client = new TcpClient(m_address.AddressFamily);
			client.Connect(m_address, Port);
			NetworkStream stream = client.GetStream();
			m_writer = new BinaryWriter(stream, Encoding.UTF8);
			m_reader = new BinaryReader(stream, Encoding.UTF8);
			// Assigned only after the stream, reader and writer exist. If Connect throws,
			// IsConnected stays false and no event is raised.
			m_client = client;
			OnConnectionChanged(true);
		}

		public void Send(String message)
		{
			try
			{
				m_writer.Write(message);
				m_writer.Flush();
			}
			catch
			{
				Close();
				throw;
			}
		}

		public String Receive(int timeout)
		{
			try
			{
				// The read timeout applies to each socket read. When it expires, ReadString throws
				// an IOException, which ConnectionTests expects.
				m_client.ReceiveTimeout = timeout;
				return m_reader.ReadString();
			}
			catch
			{
				Close();
				throw;
			}
		}

		void Close()
		{
			// Makes a second Close a no-op. A Send on the stale writer after a failed Receive
			// still throws, but false is raised only once.
			if( m_client == null )
			{
				return;
			}
			m_client.Close();
			m_client = null;
			OnConnectionChanged(false);
		}

		void OnConnectionChanged(bool value)
		{
			if( ConnectionChanged != null )
			{
				ConnectionChanged(this, value);
			}
		}

		IPAddress m_address;
		TcpClient m_client;
		BinaryWriter m_writer;
		BinaryReader m_reader;
	}
}
