// The library's example: prints what the controller at CONTROLLER_ADDRESS holds and, given a
// system name, selects that system.
using System;

namespace Example
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;

	static class Program
	{
		static void Main(String[] args)
		{
			// Controller.Instance takes its address from CONTROLLER_ADDRESS.
			Controller controller = Controller.Instance;
			// Subscribed before the first request, because that request is what connects and
			// raises the first change (true).
			controller.ConnectionChanged += (sender, connected) => Console.WriteLine("Connected: " + connected);

			// GUID is only filled in once a request has connected, so it is read after this call.
			String version = controller.GetVersionInfo();
			Console.WriteLine("GUID: " + controller.GUID);
			Console.WriteLine("Version: " + version);
			Console.WriteLine("Running system: " + controller.GetSystemName());
			Console.WriteLine("Installed systems: " + String.Join(", ", controller.GetSystemNameList()));
			Console.WriteLine("Selected system: " + controller.GetSelectedSystem());

			LANAdapterMethod method = LANAdapterMethod.UNDEFINED;
			controller.GetLANAdapterIPMethod(ref method);
			Console.WriteLine("LAN adapter method: " + method);

			string ip, mask, gateway, mac;
			controller.GetLANAdapterIPConfig(out ip, out mask, out gateway);
			Console.WriteLine("IP configuration: " + ip + " / " + mask + " / " + gateway);
			controller.GetLANAdapterInfo(out ip, out mask, out gateway, out mac);
			Console.WriteLine("Adapter info: " + ip + " / " + mask + " / " + gateway + ", MAC " + mac);

			if( args.Length == 1 )
			{
				// The status code is printed in hex, as the protocol carries it.
				Console.WriteLine("SelectSystem " + args[0] + ": 0x" + controller.SelectSystem(args[0]).ToString("X"));
			}
		}
	}
}
