// Starts the controller stand-in (see StandIn.cs): [--address <loopback address>] <system names>,
// the first name being the running system.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace ControllerStandIn
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;

	static class Program
	{
		static void Main(String[] args)
		{
			IPAddress address = IPAddress.Loopback;
			List<String> systems = new List<String>(args);
			if( systems.Count > 1 && systems[0] == "--address" )
			{
				address = IPAddress.Parse(systems[1]);
				systems.RemoveRange(0, 2);
			}

			StandIn standIn = new StandIn(address, systems);
			standIn.Start();
			Console.WriteLine("controller stand-in on " + address + ":" + Transport.Port + ", GUID " + standIn.Guid + ", systems: " + String.Join(",", systems));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
