/*
 * Serialises each request and reply with one controller over an ITransport. Connect and Request
 * share m_lock, and Monitor locks are reentrant, so the nested Connect call in Request is allowed.
 * A reconnect, its GUID read and another thread's exchange therefore never interleave. Nothing
 * here reconnects on its own; the next request after the transport drops connects again.
 */
using System;
using System.Globalization;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;

	/// <summary>
	/// Requests over one transport: "GET" or "SET", url, name and data joined by "\n"; the reply is
	/// "&lt;status in hex&gt;\n&lt;response&gt;". The first message on a new connection is the
	/// controller's GUID.
	/// </summary>
	internal class RobotCommunicationProtocol
	{
		public const int DefaultTimeout = 10000;

		public RobotCommunicationProtocol(ITransport transport)
		{
			m_transport = transport;
		}

		public int AddRef()
		{
			return Interlocked.Increment(ref m_refCount);
		}

		public void AddConnectionChanged(Handler<ITransport,bool> handler)
		{
			m_transport.ConnectionChanged += handler;
		}

		public String Host	{ get { return m_transport.Host; } }
		public String GUID	{ get { return m_guid; } }

		public bool Connect()
		{
			lock( m_lock )
			{
				if( !m_transport.IsConnected )
				{
					m_transport.Connect();
					// The controller's first message is its GUID, so it must be read here before
					// any request; otherwise it would be parsed as a status reply.
					m_guid = m_transport.Receive(DefaultTimeout);
				}
				return m_transport.IsConnected;
			}
		}

		public UInt32 Get(String url, String name, String args, out String resp)
		{
			return Request("GET", url, name, args, out resp, DefaultTimeout);
		}

		public UInt32 Set(String url, String name, String data, out String resp)
		{
			return Set(url, name, data, out resp, DefaultTimeout);
		}

		public UInt32 Set(String url, String name, String data, out String resp, int timeout)
		{
			return Request("SET", url, name, data, out resp, timeout);
		}

		UInt32 Request(String verb, String url, String name, String data, out String resp, int timeout)
		{
			lock( m_lock )
			{
				// After a failed Send or Receive the transport has closed itself, so this call
				// reconnects and re-reads the GUID.
				Connect();
				m_transport.Send(verb+"\n"+url+"\n"+name+"\n"+data);
				String reply = m_transport.Receive(timeout);
				// The reply "0\n-Name SysA" gives end 1, resp "-Name SysA" and status 0. With no
				// '\n', end is -1: resp becomes the whole reply and Substring(0, -1) throws.
				int end = reply.IndexOf('\n');
				resp = reply.Substring(end + 1);
				return UInt32.Parse(reply.Substring(0, end), NumberStyles.HexNumber);
			}
		}

		readonly Object m_lock = new Object();
		ITransport m_transport;
		String m_guid = String.Empty;
		int m_refCount;
	}
}
