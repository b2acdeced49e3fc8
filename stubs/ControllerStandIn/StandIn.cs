// A plain stand-in for the paint robot controller's boot service, a device that is not here.
// It keeps its state in memory and answers the requests Controller sends, in the forms
// Controller parses; it is not the controller's own software.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ControllerStandIn
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;

	public class StandIn
	{
		public readonly String Guid = System.Guid.NewGuid().ToString();
		public readonly List<String> Systems;
		public readonly List<String> Restarts = new List<String>();
		public readonly String[] Version = { "6", "15", "4", "0", "1" };
		public readonly String Mac = "00:80:f4:1a:2b:3c";
		public String Method = "FIXIP";
		public String IPConfig = "-Address 10.0.0.2 -Submask 255.255.255.0 -Gateway 10.0.0.1";
		public String Selected = "";

		public StandIn(IPAddress address, IEnumerable<String> systems)
		{
			m_listener = new TcpListener(address, Transport.Port);
			Systems = new List<String>(systems);
		}

		public void Start()
		{
			m_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		/// <summary>Stops listening and closes every connection, as a controller that goes away.</summary>
		public void Stop()
		{
			m_listener.Stop();
			lock( m_clients )
			{
				foreach( TcpClient client in m_clients )
				{
					client.Close();
				}
			}
		}

		void Accept()
		{
			try
			{
				while( true )
				{
					TcpClient client = m_listener.AcceptTcpClient();
					lock( m_clients )
					{
						m_clients.Add(client);
					}
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch( Exception e ) when ( e is SocketException || e is InvalidOperationException )
			{
				// Stop ends the listener, before or during AcceptTcpClient.
			}
		}

		void Serve(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
				writer.Write(Guid);
				while( true )
				{
					String request = reader.ReadString();
					Console.WriteLine("request: " + request.Replace("\n", " | "));
					writer.Write(Answer(request.Split('\n', 4)));
				}
			}
			catch( Exception e ) when ( e is IOException || e is ObjectDisposedException )
			{
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>Answers GET or SET, url, name, data with "status in hex\nresponse".</summary>
		String Answer(String[] request)
		{
			String data = request.Length > 3 ? request[3] : "";
			String resp = "";
			UInt32 stat = RobReturnCodes.SYS_CTRL_OK;
			lock( this )
			{
				switch( request[0] + " " + (request.Length > 2 ? request[2] : "") )
				{
					case "GET LANAdaptorMethod":
						resp = "-Method " + Method;
						break;
					case "SET LANAdaptorMethod":
						Match method = Regex.Match(data, @"^-Method (NONE|FIXIP|DHCP)$");
						if( method.Success )	Method = method.Groups[1].Value;
						else					stat = RobReturnCodes.SYS_CTRL_E_INVALIDARG;
						break;
					case "GET LANAdaptorIP":
						resp = IPConfig;
						break;
					case "SET LANAdaptorIP":
						IPConfig = data;
						break;
					case "GET LANAdaptorInfo":
						resp = IPConfig + " -Mac " + Mac;
						break;
					case "GET SystemList":
						resp = "-noofelements " + Systems.Count + " -names " + String.Join(",", Systems);
						break;
					case "GET SystemName":
						resp = "-Name " + (Systems.Count > 0 ? Systems[0] : "");
						break;
					case "GET SelectSystem":
						resp = "-Name " + Selected;
						break;
					case "GET VersionInfo":
						String[] tags = { "Major", "Minor", "Build", "Revision", "SubRevision" };
						for( int i = 0; i < tags.Length; i++ )
						{
							resp += "<" + tags[i] + ">" + Version[i] + "</" + tags[i] + ">\n";
						}
						break;
					case "SET SelectSystem":
						String select = NameOf(data);
						if( Systems.Contains(select) )	Selected = select;
						else							stat = RobReturnCodes.SYS_CTRL_E_INVALIDARG;
						break;
					case "SET DeselectSystem":
						Selected = "";
						break;
					case "SET RemoveSystem":
						String remove = NameOf(data);
						if( Systems.Remove(remove) )
						{
							if( Selected == remove )	Selected = "";
						}
						else
						{
							stat = RobReturnCodes.SYS_CTRL_E_INVALIDARG;
						}
						break;
					case "SET Restart":
						Restarts.Add(data);
						Console.WriteLine("restart: " + data);
						break;
					default:
						stat = RobReturnCodes.SYS_CTRL_E_SERVICE_NOT_SUPPORTED;
						break;
				}
			}
			return stat.ToString("X") + "\n" + resp;
		}

		/// <summary>The X of -Name "X", or null.</summary>
		static String NameOf(String data)
		{
			Match name = Regex.Match(data, "^-Name \"(.*)\"$");
			return name.Success ? name.Groups[1].Value : null;
		}

		TcpListener m_listener;
		List<TcpClient> m_clients = new List<TcpClient>();
	}
}
