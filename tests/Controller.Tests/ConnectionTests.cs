/*
 * Checks connection events and failure handling against a StandIn, a closed address and a listener
 * that never answers. Each uses an address of its own, so they do not collide on the fixed port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ControllerStandIn;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;

namespace ControllerTests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectionChangedIsRaisedOnConnectAndWhenTheControllerGoesAway()
		{
			StandIn standIn = new StandIn(IPAddress.Parse("127.0.0.12"), new[] { "SysA" });
			standIn.Start();
			// Constructing the Controller does not connect. The subscription below still sees the
			// first true, which the first request raises.
			Controller controller = new Controller(new Transport(IPAddress.Parse("127.0.0.12")));
			List<bool> changes = new List<bool>();
			controller.ConnectionChanged += (sender, value) => changes.Add(value);

			Assert.Equal("SysA", controller.GetSystemName());
			Assert.Equal(new[] { true }, changes);

			standIn.Stop();
			// The next request fails on the closed socket. GetSystemName then yields an empty
			// string, and the transport raises false.
			Assert.Equal("", controller.GetSystemName());
			Assert.Equal(new[] { true, false }, changes);
		}

		[Fact]
		public void GetterReturnsUnexpectedWhenNoControllerListens()
		{
			Controller controller = new Controller(new Transport(IPAddress.Parse("127.0.0.13")));
			LANAdapterMethod method = LANAdapterMethod.FIXIP;
			// Nothing listens here, so connecting fails. The getter returns SYS_CTRL_E_UNEXPECTED
			// and overwrites the ref value FIXIP with UNDEFINED.
			Assert.Equal(RobReturnCodes.SYS_CTRL_E_UNEXPECTED, controller.GetLANAdapterIPMethod(ref method));
			Assert.Equal(LANAdapterMethod.UNDEFINED, method);
		}

		[Fact]
		public void ReceiveTimeoutClosesTheTransportOnce()
		{
			// Never accepted, but the OS still completes the TCP handshake. Connect succeeds and
			// Receive then has to time out.
			TcpListener silent = new TcpListener(IPAddress.Parse("127.0.0.14"), Transport.Port);
			silent.Start();
			try
			{
				Transport transport = new Transport(IPAddress.Parse("127.0.0.14"));
				List<bool> changes = new List<bool>();
				transport.ConnectionChanged += (sender, value) => changes.Add(value);
				transport.Connect();

				Assert.ThrowsAny<IOException>(() => transport.Receive(200));
				Assert.False(transport.IsConnected);
				// Close already ran, so this failure adds no second false.
				Assert.ThrowsAny<Exception>(() => transport.Send("GET"));
				Assert.Equal(new[] { true, false }, changes);
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
