/*
 * Runs every test on Controller.Instance against one shared StandIn. The collection fixture starts
 * it once and sets CONTROLLER_ADDRESS before any test reads Instance. Tests in one xUnit
 * collection run one at a time, so their order is free but they share state: RemoveSystem deletes
 * SysC, selection uses SysB, Restarts only grows, and the list test compares with the StandIn's
 * current Systems. Any new test must tolerate what the others leave behind.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;
using ControllerStandIn;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;

namespace ControllerTests
{
	/// <summary>Starts the stand-in on a loopback address of its own and points Controller.Instance at it.</summary>
	public class StandInFixture : IDisposable
	{
		/// <summary>
		/// Three systems, so SystemListRunningSystemAndVersionAreRead still finds at least two
		/// after SysC is removed.
		/// </summary>
		public readonly StandIn StandIn = new StandIn(IPAddress.Parse("127.0.0.11"), new[] { "SysA", "SysB", "SysC" });

		public StandInFixture()
		{
			StandIn.Start();
			Environment.SetEnvironmentVariable("CONTROLLER_ADDRESS", "127.0.0.11");
		}

		public void Dispose()
		{
			StandIn.Stop();
		}
	}

	[CollectionDefinition("Instance")]
	public class InstanceCollection : ICollectionFixture<StandInFixture>
	{
	}

	[Collection("Instance")]
	public class InstanceTests
	{
		readonly StandIn m_standIn;
		/// <summary>
		/// Read through Instance on every use, so it follows the resets in
		/// ConcurrentFirstAccessesShareOneInstance.
		/// </summary>
		Controller Controller	{ get { return Controller.Instance; } }

		public InstanceTests(StandInFixture fixture)
		{
			m_standIn = fixture.StandIn;
		}

		[Fact]
		public void ConcurrentFirstAccessesShareOneInstance()
		{
			// Looks up the private static field by name. If it is renamed, GetField returns null
			// and SetValue throws a NullReferenceException.
			FieldInfo instance = typeof(Controller).GetField("m_Controller", BindingFlags.NonPublic | BindingFlags.Static);
			for( int round = 0; round < 100; round++ )
			{
				// Clears the shared instance so each round is a genuine first access.
				instance.SetValue(null, null);
				Controller[] seen = new Controller[4];
				// Releases all four threads together so their first reads of Instance race.
				using( Barrier barrier = new Barrier(seen.Length) )
				{
					Thread[] threads = new Thread[seen.Length];
					for( int i = 0; i < threads.Length; i++ )
					{
						int index = i;
						threads[i] = new Thread(() => { barrier.SignalAndWait(); seen[index] = Controller.Instance; });
						threads[i].Start();
					}
					foreach( Thread thread in threads )
					{
						thread.Join();
					}
				}
				// Compares every thread's result with the instance that remains stored after the
				// round.
				Assert.All(seen, controller => Assert.Same(Controller.Instance, controller));
			}
		}

		[Fact]
		public void LanAdapterMethodIsSetThenReadBack()
		{
			LANAdapterMethod method = LANAdapterMethod.UNDEFINED;
			// DHCP and NONE differ from the StandIn's initial FIXIP and from each other, so each
			// read back proves that write.
			foreach( LANAdapterMethod set in new[] { LANAdapterMethod.DHCP, LANAdapterMethod.NONE } )
			{
				Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.SetLANAdapterIPMethod(set));
				Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.GetLANAdapterIPMethod(ref method));
				Assert.Equal(set, method);
			}
		}

		[Fact]
		public void IPConfigIsSetThenReadBackAndAMalformedOneIsNotSent()
		{
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.SetLANAdapterIPConfig("10.1.2.3", "255.255.0.0", "10.1.0.1"));
			// An octet of 300 fails locally: the Controller sends nothing and returns
			// SYS_CTRL_E_UNEXPECTED. The read below still shows the first configuration.
			Assert.Equal(RobReturnCodes.SYS_CTRL_E_UNEXPECTED, Controller.SetLANAdapterIPConfig("10.1.2.300", "255.255.0.0", "10.1.0.1"));

			string ip, mask, gateway;
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.GetLANAdapterIPConfig(out ip, out mask, out gateway));
			Assert.Equal(new[] { "10.1.2.3", "255.255.0.0", "10.1.0.1" }, new[] { ip, mask, gateway });
		}

		[Fact]
		public void LanAdapterInfoHoldsTheMac()
		{
			string ip, mask, gateway, mac;
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.GetLANAdapterInfo(out ip, out mask, out gateway, out mac));
			// Rebuilds the StandIn's own text form from the parsed parts, so each field must come
			// back in its own place.
			Assert.Equal(m_standIn.IPConfig + " -Mac " + m_standIn.Mac, "-Address " + ip + " -Submask " + mask + " -Gateway " + gateway + " -Mac " + mac);
		}

		[Fact]
		public void SystemListRunningSystemAndVersionAreRead()
		{
			List<string> names = Controller.GetSystemNameList();
			Assert.True(names.Count >= 2);
			Assert.Equal(m_standIn.Systems, names);
			Assert.Equal("SysA", Controller.GetSystemName());
			// The five version parts joined with dots, such as "6.15.4.0.1".
			Assert.Equal(String.Join(".", m_standIn.Version), Controller.GetVersionInfo());
		}

		[Fact]
		public void SystemIsSelectedReadAndDeselected()
		{
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.SelectSystem("SysB"));
			Assert.Equal("SysB", Controller.GetSelectedSystem());
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.DeselectSystem());
			Assert.Equal("", Controller.GetSelectedSystem());
			// Selecting a name not in the StandIn's list is refused.
			Assert.Equal(RobReturnCodes.SYS_CTRL_E_INVALIDARG, Controller.SelectSystem("NoSuchSystem"));
		}

		[Fact]
		public void RemovedSystemLeavesTheList()
		{
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.RemoveSystem("SysC"));
			Assert.DoesNotContain("SysC", Controller.GetSystemNameList());
		}

		[Fact]
		public void RestartSendsTheMode()
		{
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.Restart(RestartMode.ColdStart));
			Assert.Equal(RobReturnCodes.SYS_CTRL_OK, Controller.Restart(RestartMode.PStart));
			// ColdStart is sent as "COLD" and PStart as "P_START". Restarts is never cleared, so
			// only this test may call Restart.
			Assert.Equal(new[] { "COLD", "P_START" }, m_standIn.Restarts);
		}

		[Fact]
		public void GuidIsTheControllers()
		{
			// Ensures a connection exists, since the GUID is filled in only when connecting.
			Controller.GetSystemName();
			Assert.Equal(m_standIn.Guid, Controller.GUID);
		}
	}
}
