/*
 * Sends text commands to one robot controller to read and change its LAN adapter settings, list,
 * select and remove systems, read the release version and restart it. Each public method builds an
 * argument string, passes it to the protocol object's Get or Set together with a URL made from the
 * host name, and parses the text reply with regular expressions into strings or enum values.
 * Controller.Instance lazily creates one shared object. Its constructor takes a reference on the
 * protocol and subscribes to its connection events, which are logged and forwarded as
 * ConnectionChanged. When a Get throws, the getters log it and parse an empty reply instead, so
 * callers see empty values rather than an exception.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer
{
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport.RC;
	using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
    using DRAVEVIO.Robotics.Paint.Logging;

	/// <summary>
	/// Status values returned by the Get and Set calls below. SYS_CTRL_OK and SYS_CTRL_S_OK share
	/// one value, so comparing against either gives the same result.
	/// </summary>
	public class RobReturnCodes
	{
		public const UInt32 SYS_CTRL_OK = 0x48000;
		public const UInt32 SYS_CTRL_S_OK = 0x48000;
		public const UInt32 SYS_CTRL_S_DONE = 0x48001;
		public const UInt32 SYS_CTRL_S_PENDING = 0x48002;
		public const UInt32 SYS_CTRL_S_GRANTED = 0x48003;
		public const UInt32 SYS_CTRL_S_NODATA_IN_EVENT = 0x48004;
		public const UInt32 SYS_CTRL_S_NO_CHANGE = 0x48005;
		public const UInt32 SYS_CTRL_S_NOT_VALID = 0x48006;
		public const UInt32 SYS_CTRL_S_RAPID_SYNTAX_ERROR = 0x49000;
		public const UInt32 SYS_CTRL_S_RAPID_SEMANTIC_ERROR = 0x49001;
		public const UInt32 SYS_CTRL_S_CFG_NAME_EXIST = 0x4A401;
		public const UInt32 SYS_CTRL_E_OUTOFMEMORY = 0xC0048401;
		public const UInt32 SYS_CTRL_E_NOTIMPL = 0xC0048402;
		public const UInt32 SYS_CTRL_E_SERVICE_NOT_SUPPORTED = 0xC0048403;
		public const UInt32 SYS_CTRL_E_ACTIVE_SYSTEM = 0xC0048404;
		public const UInt32 SYS_CTRL_E_NO_DATA = 0xC0048405;
		public const UInt32 SYS_CTRL_E_DIR_NOT_COMPLETE = 0xC0048406;
		public const UInt32 SYS_CTRL_E_REJECT = 0xC0048407;
		public const UInt32 SYS_CTRL_E_RESOURCE_NOT_HELD = 0xC0048408;
		public const UInt32 SYS_CTRL_E_INVALIDARG = 0xC0048409;
		public const UInt32 SYS_CTRL_E_RESTORE_MISMATCH_CONTROLLER_ID = 0xC004840A;
		public const UInt32 SYS_CTRL_E_RESTORE_MISMATCH_KEY_ID = 0xC004840B;
		public const UInt32 SYS_CTRL_E_RESTORE_MISMATCH_ROBOT_TYPE = 0xC004840C;
		public const UInt32 SYS_CTRL_E_LOCAL_NOT_ALLOWED = 0xC004840D;
		public const UInt32 SYS_CTRL_E_NOT_LOGGED_ON = 0xC004840F;
		public const UInt32 SYS_CTRL_E_RESOURCE_ALREADY_HELD = 0xC0048410;
		public const UInt32 SYS_CTRL_E_MAX_LIMIT_REACHED = 0xC0048411;
		public const UInt32 SYS_CTRL_E_NO_SUCH_REQUEST = 0xC0048412;
		public const UInt32 SYS_CTRL_E_TIMEOUT = 0xC0048413;
		public const UInt32 SYS_CTRL_E_NO_LOCAL_USER = 0xC0048414;
		public const UInt32 SYS_CTRL_E_UAS_REJECT = 0xC0048415;
		public const UInt32 SYS_CTRL_E_UNRESOLVED_URL = 0xC0048416;
		public const UInt32 SYS_CTRL_E_BUFFER_OVERFLOW = 0xC0048417;
		public const UInt32 SYS_CTRL_E_DENIED = 0xC0048419;
		public const UInt32 SYS_CTRL_E_RESOURCE_HELD = 0xC004841A;
		public const UInt32 SYS_CTRL_E_FEATURE_DISABLED = 0xC004841B;
		public const UInt32 SYS_CTRL_E_MODE_REJECT = 0xC004841C;
		public const UInt32 SYS_CTRL_E_MASTER_REJECT = 0xC004841D;
		public const UInt32 SYS_CTRL_E_BACKUP_IN_PROGRESS = 0xC004841E;
		public const UInt32 SYS_CTRL_E_SYNC_STATE_REJECT = 0xC004841F;
		public const UInt32 SYS_CTRL_E_NOT_ACTIVE_REJECT = 0xC0048420;
		public const UInt32 SYS_CTRL_E_RESTORE_MISMATCH_SYSTEM_ID = 0xC0048421;
		public const UInt32 SYS_CTRL_E_RESTORE_MISMATCH_TEMPLATE_ID = 0xC0048422;
		public const UInt32 SYS_CTRL_E_INVALID_CID = 0xC0048423;
		public const UInt32 SYS_CTRL_E_TASK_SELECTION_PANEL_DISABLED = 0xC0048424;
		public const UInt32 SYS_CTRL_E_SYSFAIL_REJECT = 0xC0048425;
		public const UInt32 SYS_CTRL_E_SUBNET_MASK = 0xC0048426;
		public const UInt32 SYS_CTRL_E_IP_ADDRESS = 0xC0048427;
		public const UInt32 SYS_CTRL_E_IP_ADDRESS_DUPLICATE = 0xC0048428;
		public const UInt32 SYS_CTRL_E_NO_SUCH_SYMBOL = 0xC0049000;
		public const UInt32 SYS_CTRL_E_SOURCEPOS = 0xC0049001;
		public const UInt32 SYS_CTRL_E_INVALID_PROGRAMFILE = 0xC0049002;
		public const UInt32 SYS_CTRL_E_MOD_AMBNAME = 0xC0049003;
		public const UInt32 SYS_CTRL_E_NO_PROGRAMNAME = 0xC0049004;
		public const UInt32 SYS_CTRL_E_MOD_READ_PROTECTED = 0xC0049005;
		public const UInt32 SYS_CTRL_E_MOD_WRITE_PROTECTED = 0xC0049006;
		public const UInt32 SYS_CTRL_E_EXEC_STATE = 0xC0049007;
		public const UInt32 SYS_CTRL_E_TASK_STATE = 0xC0049008;
		public const UInt32 SYS_CTRL_E_NOT_ON_PATH = 0xC0049009;
		public const UInt32 SYS_CTRL_E_EXEC_LEVEL = 0xC004900A;
		public const UInt32 SYS_CTRL_E_EXEC_CONTEXT_CONFLICT = 0xC004900B;
		public const UInt32 SYS_CTRL_E_RAPID_HEAP_FULL = 0xC004900C;
		public const UInt32 SYS_CTRL_E_RAPID_SYNTAX_ERROR = 0xC004900D;
		public const UInt32 SYS_CTRL_E_RAPID_SEMANTIC_ERROR = 0xC004900E;
		public const UInt32 SYS_CTRL_E_ILLEGAL_ENTRYPOINT = 0xC004900F;
		public const UInt32 SYS_CTRL_E_ILLEGAL_PCP_MOVE = 0xC0049010;
		public const UInt32 SYS_CTRL_E_MAX_ROBTARGETS_EXCEEDED = 0xC0049011;
		public const UInt32 SYS_CTRL_E_NOT_MODPOSSIBLE = 0xC0049012;
		public const UInt32 SYS_CTRL_E_ACTIVE_DISPLACEMENT = 0xC0049013;
		public const UInt32 SYS_CTRL_E_NOT_ON_PATH_CLEAR_DENIED = 0xC0049014;
		public const UInt32 SYS_CTRL_E_PREVIOUS_PATH_REMAINS = 0xC0049015;
		public const UInt32 SYS_CTRL_E_CHANGE_EXEC_MODE = 0xC0049016;
		public const UInt32 SYS_CTRL_E_EXEC_PAST_BEGINNING = 0xC0049017;
		public const UInt32 SYS_CTRL_E_ILLEGAL_TO_MOVE_PCP = 0xC0049018;
		public const UInt32 SYS_CTRL_E_TOO_MANY_USER_LEVELS = 0xC0049019;
		public const UInt32 SYS_CTRL_E_LAST_IN_CALL_CHAIN = 0xC004901A;
		public const UInt32 SYS_CTRL_E_START_ORDER_BREAK = 0xC004901B;
		public const UInt32 SYS_CTRL_E_CHANGE_EXEC_MODE_TASK_RUNNING = 0xC004901C;
		public const UInt32 SYS_CTRL_E_GENERAL_FILE_ERROR = 0xC004A000;
		public const UInt32 SYS_CTRL_E_DEVICE_FULL = 0xC004A001;
		public const UInt32 SYS_CTRL_E_WRONG_DISK = 0xC004A002;
		public const UInt32 SYS_CTRL_E_DEVICE_NOT_READY = 0xC004A003;
		public const UInt32 SYS_CTRL_E_INVALID_PATH = 0xC004A004;
		public const UInt32 SYS_CTRL_E_NO_DEVICE = 0xC004A005;
		public const UInt32 SYS_CTRL_E_CREATE_DIRECTORY = 0xC004A006;
		public const UInt32 SYS_CTRL_E_DIR_NOT_EXIST = 0xC004A007;
		public const UInt32 SYS_CTRL_E_DIR_EXIST = 0xC004A008;
		public const UInt32 SYS_CTRL_E_DIR_NOT_EMPTY = 0xC004A009;
		public const UInt32 SYS_CTRL_E_CREATE_FILE = 0xC004A00B;
		public const UInt32 SYS_CTRL_E_FILE_NOT_FOUND = 0xC004A00C;
		public const UInt32 SYS_CTRL_E_IO_UNIT_DISABLE_NOT_ALLOWED = 0xC004A200;
		public const UInt32 SYS_CTRL_E_IO_UNIT_NOT_RUNNING = 0xC004A201;
		public const UInt32 SYS_CTRL_E_IO_UNBLOCKED_INSIGNAL = 0xC004A202;
		public const UInt32 SYS_CTRL_E_IO_CROSS_RESULTANT = 0xC004A203;
		public const UInt32 SYS_CTRL_E_CFG_DOMAIN_INVALID = 0xC004A400;
		public const UInt32 SYS_CTRL_E_CFG_TYPE_INVALID = 0xC004A401;
		public const UInt32 SYS_CTRL_E_CFG_ATTRIBUTE_INVALID = 0xC004A402;
		public const UInt32 SYS_CTRL_E_CFG_ATTRIBUTE_OUT_OF_RANGE = 0xC004A403;
		public const UInt32 SYS_CTRL_E_CFG_INSTANCE_INVALID = 0xC004A405;
		public const UInt32 SYS_CTRL_E_CFG_NAME_EXIST = 0xC004A407;
		public const UInt32 SYS_CTRL_E_CFG_DATA_INCORRECT = 0xC004A408;
		public const UInt32 SYS_CTRL_E_CFG_STRING_ATTRIBUTE_LENGTH = 0xC004A409;
		public const UInt32 SYS_CTRL_E_CFG_VERSION = 0xC004A40A;
		public const UInt32 SYS_CTRL_E_TOOL_ERROR = 0xC004A800;
		public const UInt32 SYS_CTRL_E_WOBJ_ERROR = 0xC004A801;
		public const UInt32 SYS_CTRL_E_MECHUNIT_DEACTIVATED = 0xC004A802;
		public const UInt32 SYS_CTRL_E_MECHPOS_NOT_IN_LIMIT = 0xC004A803;
		public const UInt32 SYS_CTRL_E_NO_SUCH_MECHUNIT = 0xC004A804;
		public const UInt32 SYS_CTRL_E_MECHUNIT_NOT_SINGLE = 0xC004A805;
		public const UInt32 SYS_CTRL_E_NO_TCPROBOT_ACTIVE = 0xC004A806;
		public const UInt32 SYS_CTRL_E_CALIB_NOT_FULL_RANK = 0xC004A807;
		public const UInt32 SYS_CTRL_E_CALIB_TOO_FEW_OR_TOO_MANY_TARGETS = 0xC004A808;
		public const UInt32 SYS_CTRL_E_CALIB_BAD_DISPL_RESULT = 0xC004A809;
		public const UInt32 SYS_CTRL_E_CALIB_COLLAPSED_PLANE = 0xC004A80A;
		public const UInt32 SYS_CTRL_E_CALIB_COLLAPSED_NORMALIZATION = 0xC004A80B;
		public const UInt32 SYS_CTRL_E_CALIB_ROBOT_TRACK_NOT_IMPLEMENTED = 0xC004A80C;
		public const UInt32 SYS_CTRL_E_CALIB_UNDEFINED_FRAME_COORDINATION = 0xC004A80D;
		public const UInt32 SYS_CTRL_E_POSE_X_AXIS_START_END_TOO_CLOSE = 0xC004A80E;
		public const UInt32 SYS_CTRL_E_POSE_DEFINE_COLLAPSED = 0xC004A80F;
		public const UInt32 SYS_CTRL_E_POSE_UNKNOWN_ORIGIN_SWITCH = 0xC004A810;
		public const UInt32 SYS_CTRL_E_POSE_DEFINE_POINTS_TOO_CLOSE = 0xC004A811;
		public const UInt32 SYS_CTRL_E_POSE_OUTSIDE_REACH = 0xC004A812;
		public const UInt32 SYS_CTRL_E_POSE_CONFIG_INCOMPATIBLE = 0xC004A813;
		public const UInt32 SYS_CTRL_E_HPJ_CHANGE_COUNT_MISMATCH = 0xC004A814;
		public const UInt32 SYS_CTRL_E_MECHUNIT_NOT_CONNECTED = 0xC004A815;
		public const UInt32 SYS_CTRL_E_MECSTA_NOT_READY = 0xC004A816;
		public const UInt32 SYS_CTRL_E_FAIL = 0xC004FFFE;
		public const UInt32 SYS_CTRL_E_UNEXPECTED = 0xC004FFFF;
	}

	/// <summary>
	/// The values are explicit. UNDEFINED is what GetLANAdapterIPMethod reports when the reply
	/// holds no recognised method, and SetLANAdapterIPMethod sends an empty argument for it.
	/// </summary>
	public enum LANAdapterMethod
	{
		UNDEFINED	= 0,
		NONE		= 1,
		FIXIP		= 2,
		DHCP		= 3,
	}

	/// <summary>
	/// Restart maps each member to a command word, and any value outside the switch falls back to
	/// the warm-start word.
	/// </summary>
	public enum RestartMode
	{
		BStart,
		ColdStart,
		IStart,
		PStart,
		SStart,
		WarmStart,
		XStart,
	}

	public sealed class Controller
	{
		/// <summary>
		/// Raised with this controller and the new connection state, after the change has been
		/// logged in RCP_ConnectionChanged.
		/// </summary>
		public event Handler<Controller, bool> ConnectionChanged;

		internal RobotCommunicationProtocol RCP	{ get { return m_rcp; } }
		/// <summary>
		/// Rebuilt from the protocol's current host on every access. For example, host "ctrl" gives
		/// "/ctrl".
		/// </summary>
		internal string Url						{ get { return GetUrl(RCP); } }

		internal static string GetUrl(RobotCommunicationProtocol rcp)		
		{
			return "/" + rcp.Host;
		}

        
		public static Controller Instance
		{
			get
			{
				// Lazily created on first access under a lock, so concurrent first calls share one
				// Controller and its connection.
				lock( m_instanceLock )
				{
					if( m_Controller == null )
					{
						// The host comes from the CONTROLLER_ADDRESS environment variable, with a
						// built-in fallback. If that text is not a valid address, IPAddress.Parse
						// throws. m_Controller then stays null, so the next access tries again.
						m_Controller = new Controller( new Transport(IPAddress.Parse(Environment.GetEnvironmentVariable("CONTROLLER_ADDRESS") ?? "192.168.126.1")));
					}

					return m_Controller;
				}
			}
		}

		/// <summary>
		/// Adds one reference on the new protocol object with AddRef. The registered delegate is
		/// kept in m_handler, so that field holds the same instance the protocol was given.
		/// </summary>
		internal Controller(ITransport transport)
		{
			m_rcp = new RobotCommunicationProtocol(transport);
			m_rcp.AddRef();

			m_handler = new Handler<ITransport,bool>(RCP_ConnectionChanged);
			m_rcp.AddConnectionChanged(m_handler);
		}

		/// <summary>
		/// With no subscribers, the change is only logged.
		/// </summary>
		void RCP_ConnectionChanged(ITransport sender, bool value)
		{
			Log.Msg( Log.Severity.Information, GetType().ToString()+"::RCP_ConnectionChanged Connection='"+value.ToString()+"'" );
			if( ConnectionChanged != null )
			{
				ConnectionChanged(this, value);
			}
		}

		/// <summary>
		/// Clears ipMethod to UNDEFINED first, so a failed or unrecognised reply leaves it there.
		/// If Get throws, the method returns SYS_CTRL_E_UNEXPECTED. Otherwise it returns Get's
		/// status whether or not parsing succeeded.
		/// </summary>
		public UInt32 GetLANAdapterIPMethod( ref LANAdapterMethod ipMethod )
		{
			ipMethod = LANAdapterMethod.UNDEFINED;
			UInt32 stat = RobReturnCodes.SYS_CTRL_E_UNEXPECTED;
			String resp;

			try		{	stat = RCP.Get(Url, "LANAdaptorMethod", "", out resp); }
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			// A reply counts only if it contains "-Method". The tokens are then tested in the
			// order FIXIP, DHCP, NONE, and the first one found wins. For example, "-Method DHCP"
			// yields DHCP.
			if( resp.IndexOf("-Method") >= 0 )
			{
				if( resp.IndexOf("FIXIP") >= 0 )
				{
					ipMethod = LANAdapterMethod.FIXIP;
				}
				else if( resp.IndexOf("DHCP") >= 0 )
				{
					ipMethod = LANAdapterMethod.DHCP;
				}
				else if ( resp.IndexOf("NONE") >= 0 )
				{
					ipMethod = LANAdapterMethod.NONE;
				}
			}

			return stat;
		}

		/// <summary>
		/// Unlike the getters, this method does not catch exceptions from Set, so they reach the
		/// caller. For UNDEFINED, sendData stays empty and an empty argument is sent.
		/// </summary>
		public UInt32 SetLANAdapterIPMethod( LANAdapterMethod method )
		{
			string sendData = "";
			String resp;
			switch( method )
			{
				case LANAdapterMethod.NONE:
					sendData = "-Method NONE";
					break;
				case LANAdapterMethod.FIXIP:
					sendData = "-Method FIXIP";
					break;
				case LANAdapterMethod.DHCP:
					sendData = "-Method DHCP";
					break;
			}

			return RCP.Set(Url, "LANAdaptorMethod", sendData, out resp);
		}

		/// <summary>
		/// The three outputs start empty. When the reply does not match, Groups[...].Value is an
		/// empty string, so they stay empty while the Get status is still returned.
		/// </summary>
		public UInt32 GetLANAdapterIPConfig(out string IPAddress, out string Subnetmask, out string Gateway)
		{
			IPAddress = String.Empty;
			Subnetmask = String.Empty;
			Gateway = String.Empty;
			String resp;

			UInt32 stat = RobReturnCodes.SYS_CTRL_E_UNEXPECTED;

			try		{	stat = RCP.Get(Url, "LANAdaptorIP", "", out resp); }
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			try
			{
				// The fields must appear in the order Address, Submask, Gateway, each made of
				// digits and dots and separated by whitespace. Matching ignores case.
				Regex re = new Regex(@"-Address[\s]+(?<IPAddress>[.\d]+)[\s]+-Submask[\s]+(?<Submask>[.\d]+)[\s]+-Gateway[\s]+(?<Gateway>[.\d]+)", RegexOptions.IgnoreCase);
				IPAddress = re.Match(resp).Groups["IPAddress"].Value;
				Subnetmask = re.Match(resp).Groups["Submask"].Value;
				Gateway = re.Match(resp).Groups["Gateway"].Value;
			}
			catch( Exception e )
			{
				Log.Exception( e );
			}

			return stat;
		}

		/// <summary>
		/// The Mac field accepts hex digits and colons, with case ignored. Parse errors here are
		/// swallowed without logging, unlike in GetLANAdapterIPConfig.
		/// </summary>
		public UInt32 GetLANAdapterInfo(out string IPAddress, out string Subnetmask, out string Gateway, out string Mac)
		{
			IPAddress = "";
			Subnetmask = "";
			Gateway = "";
			Mac = "";
			String resp;

			UInt32 stat = RobReturnCodes.SYS_CTRL_E_UNEXPECTED;

			try		{	stat = RCP.Get(Url, "LANAdaptorInfo", "", out resp); }
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			try
			{
				Regex re = new Regex(@"-Address[\s]+(?<IPAddress>[.\d]+)[\s]+-Submask[\s]+(?<Submask>[.\d]+)[\s]+-Gateway[\s]+(?<Gateway>[.\d]+)[\s]+-Mac[\s]+(?<Mac>[:abcdef\d]+)", RegexOptions.IgnoreCase);
				IPAddress = re.Match(resp).Groups["IPAddress"].Value;
				Subnetmask = re.Match(resp).Groups["Submask"].Value;
				Gateway = re.Match(resp).Groups["Gateway"].Value;
				Mac = re.Match(resp).Groups["Mac"].Value;
			}
			catch 
			{
			}
			return stat;
		}

		/// <summary>
		/// The parameter IPAddress hides the System.Net type, which is why the parses below use the
		/// fully qualified name. The catch also covers exceptions from RCP.Set, so those also end
		/// as SYS_CTRL_E_UNEXPECTED.
		/// </summary>
		public UInt32 SetLANAdapterIPConfig(string IPAddress, string Subnetmask, string Gateway)
		{
			string sendData = "";
			String resp;

			try
			{
				//validate the ip address
				System.Net.IPAddress.Parse(IPAddress);
				// Each value must parse as an address before anything is sent. The first failure
				// jumps to the catch, and no command is sent.
				System.Net.IPAddress.Parse(Subnetmask);
				System.Net.IPAddress.Parse(Gateway);
				// The reply sent back uses the same "-Address … -Submask … -Gateway …" layout that
				// GetLANAdapterIPConfig parses.
				sendData = "-Address " + IPAddress + " -Submask " + Subnetmask + " -Gateway " + Gateway;
				return RCP.Set(Url, "LANAdaptorIP", sendData, out resp);
			}
			catch( Exception e )
			{
				Log.Msg( Log.Severity.Error, GetType().ToString()+"::SetLANAdapterIPConfig: Failed to parse ip address "+e.Message );
			}
			return RobReturnCodes.SYS_CTRL_E_UNEXPECTED;
		}

		/// <summary>
		/// The status from Get is ignored, and the method always returns a list, which may be
		/// empty. The name tail is split on spaces and commas, and the declared count is only
		/// compared for logging. For example, "-NoOfElements 2 -Names SysA,SysB" gives ["SysA",
		/// "SysB"].
		/// </summary>
		public List<string> GetSystemNameList()
		{
			string noOfElements = "";
			string nameList = "";

			List<string> arrList = new List<string>();

			String resp;
			try	
			{
				RCP.Get(Url, "SystemList", "", out resp); 
			}
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			try
			{
				// "." does not match a newline, so NameList takes only the rest of the line after
				// "-names".
				Regex re = new Regex(@"-noofelements[\s]+(?<NoOfElements>[\d]+)[\s]+-names[\s]+(?<NameList>.+)", RegexOptions.IgnoreCase);
				noOfElements = re.Match(resp).Groups["NoOfElements"].Value;
				nameList = re.Match(resp).Groups["NameList"].Value;
			}
			catch 
			{
			}

			try
			{
				// A name containing a space or a comma is split into several entries.
				Regex re = new Regex(@"[^ ,]+", RegexOptions.IgnoreCase);
				for (Match mat = re.Match(nameList); mat.Success; mat = mat.NextMatch())
				{
					arrList.Add(mat.Value);
				}
			}
			catch 
			{
			}

			try
			{
				// An empty count makes Convert.ToInt32 throw a FormatException. It is swallowed by
				// the catch below, so no mismatch is logged in that case.
				if (Convert.ToInt32(noOfElements) != arrList.Count)
				{
					Log.Msg( Log.Severity.Information, GetType().ToString()+"::GetSystemNameList. NoOfElements does not match list" );
				}
			}
			catch 
			{
			}

			return arrList;
		}

        /// <summary>
        /// Returns everything after "-Name" up to the end of that line, including any quotes or
        /// trailing spaces. It returns an empty string when the call fails or nothing matches.
        /// </summary>
        public string GetSystemName()
        {
            string name = string.Empty;
            String resp;
            try
            {
                RCP.Get(Url, "SystemName", "", out resp);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                resp = string.Empty;
            }

            try
            {
                Regex re = new Regex(@"-Name[\s]+(?<Name>.+)", RegexOptions.IgnoreCase);
                name = re.Match(resp).Groups["Name"].Value;
            }
            catch
            {
            }

            return name;
        }

		/// <summary>
		/// Asks for release information and reads five tags, which must appear in this fixed order.
		/// The non-empty parts are then joined with dots.
		/// </summary>
		public string GetVersionInfo()
		{
			String resp;

			string major = "";
			string minor = "";
			string build = "";
			string revision = "";
			string subrevision = "";
			string version = "";

			try		
			{	
				RCP.Get(Url, "VersionInfo", "-Type Release", out resp); 
			}
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			try
			{
				// Each group needs at least one character, so a successful match fills all five.
				// For example, 6, 14, 0, 1 and 2 give "6.14.0.1.2", while no match gives an empty
				// string. Text between the tags must sit on one line, because "." does not cross
				// newlines.
				Regex re = new Regex(@"<Major>[\s]*(?<Major>.+)</Major>[\s]*<Minor>[\s]*(?<Minor>.+)</Minor>[\s]*<Build>[\s]*(?<Build>.+)</Build>[\s]*<Revision>[\s]*(?<Revision>.+)</Revision>[\s]*<SubRevision>[\s]*(?<SubRevision>.+)</SubRevision>", RegexOptions.IgnoreCase);
				major = re.Match(resp).Groups["Major"].Value;
				minor = re.Match(resp).Groups["Minor"].Value;
				build = re.Match(resp).Groups["Build"].Value;
				revision = re.Match(resp).Groups["Revision"].Value;
				subrevision = re.Match(resp).Groups["SubRevision"].Value;
			}
			catch 
			{
			}

			version = major;
			if( minor.Length > 0 )
			{
				version += ".";
				version += minor;
			}

			if( build.Length > 0 )
			{
				version += ".";
				version += build;
			}
			if( revision.Length > 0 )
			{
				version += ".";
				version += revision;
			}
			if( subrevision.Length > 0 )
			{
				version += ".";
				version += subrevision;
			}
	      
			return version;
		}

		/// <summary>
		/// Reads the selected system with a Get on "SelectSystem" and parses it the same way as
		/// GetSystemName. An empty string means the call failed or nothing matched.
		/// </summary>
		public string GetSelectedSystem()
		{
			string name = string.Empty;
			String resp;
			try
			{
				RCP.Get(Url, "SelectSystem", "", out resp);
			}
			catch( Exception e )
			{
				Log.Exception( e );
				resp = string.Empty;
			}

			try
			{
				Regex re = new Regex(@"-Name[\s]+(?<Name>.+)", RegexOptions.IgnoreCase);
				name = re.Match(resp).Groups["Name"].Value;
			}
			catch 
			{
			}

			return name;
		}

		/// <summary>
		/// The name is wrapped in double quotes so names with spaces reach the controller as one
		/// argument. Unlike the other setters, this one passes an extra argument to Set. Exceptions
		/// from Set reach the caller.
		/// </summary>
		public UInt32 RemoveSystem(string Name)
		{
			string sendData = "-Name \""+Name+"\"";
			String resp;

			return RCP.Set(Url, "RemoveSystem", sendData, out resp, 300000);
		}

		/// <summary>
		/// Quotes the name as RemoveSystem does and returns Set's status unchanged.
		/// </summary>
		public UInt32 SelectSystem(string Name)
		{
			string sendData = "-Name \""+Name+"\"";
			String resp;

			return RCP.Set(Url, "SelectSystem", sendData, out resp);
		}

		/// <summary>
		/// Sends an empty argument and returns Set's status.
		/// </summary>
		public UInt32 DeselectSystem()
		{
			string resp;

			return RCP.Set(Url, "DeselectSystem", "", out resp);
		}

		/// <summary>
		/// Translates the mode into the command word sent with "Restart" and returns Set's status.
		/// Exceptions from Set are not caught.
		/// </summary>
		public UInt32 Restart(RestartMode mode)
		{
			string sendData = "";
			String resp;

			switch (mode)
			{
				case RestartMode.WarmStart:
					sendData = "WARM";
					break;
				case RestartMode.ColdStart:
					sendData = "COLD";
					break;
				case RestartMode.PStart:
					sendData = "P_START";
					break;
				case RestartMode.IStart:
					sendData = "I_START";
					break;
				case RestartMode.XStart:
					sendData = "X_START";
					break;
				case RestartMode.SStart:
					sendData = "S_START";
					break;
				case RestartMode.BStart:
					sendData = "B_START";
					break;
				default:
					sendData = "WARM";
					break;
			}

			return RCP.Set(Url, "Restart", sendData, out resp);
		}

		/// <summary>
		/// Read straight from the protocol on each access.
		/// </summary>
		public string GUID
		{
			get
			{
				return RCP.GUID;
			}
		}

		/// <summary>
		/// Any exception from RCP.Connect reaches the caller unchanged.
		/// </summary>
		internal bool Connect()
		{
			try
			{
				return RCP.Connect();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The delegate registered with the protocol in the constructor, which forwards to
		/// RCP_ConnectionChanged.
		/// </summary>
		Handler<ITransport,bool> m_handler;
		
		/// <summary>
		/// The protocol object is created once per Controller, and every command in this class goes
		/// through it.
		/// </summary>
		RobotCommunicationProtocol m_rcp;

		/// <summary>
		/// The shared instance is created on the first access to Instance and is kept for the life
		/// of the process.
		/// </summary>
		static Controller m_Controller;

		/// <summary>
		/// Guards the null check and the creation in Instance, so at most one Controller is built.
		/// </summary>
		static readonly Object m_instanceLock = new Object();
	}
}
