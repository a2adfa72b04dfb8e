/*
 * Wraps one DNS black-list entry whose native counterpart lives in IMailAPI_Helper.dll and is
 * addressed by the handle m_hBLE. Each setter stores its value in a managed field and, when a
 * nonzero handle exists, also pushes it to the native entry through the matching ble call. Most
 * setters push only while IsMaster is true, so IsMaster must be set before Name, Server, Type or
 * Enabled for those values to reach the native side. Getters return only the managed fields and
 * never read native state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{

		public class IMailDNSBlackList : MarshalByRefObject
		{

			#region External Function Signatures

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleInit", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleInit(ref UInt32 hBLE);
		
			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetIsMaster", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetIsMaster(UInt32 hBLE, byte uchIsMaster);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetName(UInt32 hBLE, StringBuilder sbName);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetDomainName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetDomainName(UInt32 hBLE, StringBuilder sbName);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetCheckZone", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetCheckZone(UInt32 hBLE, StringBuilder sbZone);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetIsRejectImmediate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetIsRejectImmediate(UInt32 hBLE, byte uchReject);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetIsEnabled", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetIsEnabled(UInt32 hBLE, byte uchEnabled);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetIsTCPFirst", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetIsTCPFirst(UInt32 hBLE, byte uchTCP);

			[DllImport("IMailAPI_Helper.dll", EntryPoint="bleSetType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
			static extern void bleSetType(UInt32 hBLE, UInt32 ulType);	
			
			#endregion

			/// <summary>
			/// Type codes are single bits; ALL is 0x01|0x02|0x04|0x08, which is 0x0F.
			/// </summary>
			public struct BL
			{
				public const uint UNKNOWN = 0;
				public const uint DNS     = 0x01;
				public const uint RHS     = 0x02;
				public const uint HELO    = 0x04;
				public const uint ADDR    = 0x08;
				public const uint ALL     = 0x0F;
			}

			protected string m_strName = String.Empty;  // List hostname (zone server)
			protected string m_strType = String.Empty;  // Black list type
			protected string m_strServer = String.Empty;  // The server in the reply list that contains blacklist server IP information
			protected string m_strQueryDomain = String.Empty;

			protected bool m_bReject;    // will reject immediately if source host black-listed
			protected bool m_bEnabled;   // if BL query enabled, this is a global on/off switch
			protected bool m_bTCPFirst;  // Do TCP only first, then test UDP
			protected bool m_bIsMaster;   // Master black list entry: use the following
			                          // properties to set default only.
			                          // Note: Not all properties of a master member can be gotten
			                          // due to the design of this class.

			protected uint m_hBLE;

			public IMailDNSBlackList()
			{
				m_hBLE = 0;
				// The native call fills m_hBLE with the handle of a fresh entry.
				bleInit(ref m_hBLE);
			}
			public IMailDNSBlackList(uint hBLE)
			{
				// Adopts an existing native entry without calling bleInit; the managed fields
				// still start empty or false and are not read from it.
				m_hBLE = hBLE;
			}

			public string Name
			{
				get
				{
					return m_strName;
				}
				set
				{
					if((m_bIsMaster) && (m_hBLE != 0))
					{
						StringBuilder sb = new StringBuilder(value);

						if(sb != null)
						{
							bleSetName(m_hBLE, sb);
						}
					}

					m_strName = value;
				}
			}

			public string Server
			{
				get
				{
					return m_strServer;
				}
				set
				{
					if((m_bIsMaster) && (m_hBLE != 0))
					{
						StringBuilder sb = new StringBuilder(value);

						if(sb != null)
						{
							bleSetDomainName(m_hBLE, sb);
						}
					}

					m_strServer = value;
				}
			}

			public string QueryDomain
			{
				get
				{
					return m_strQueryDomain;
				}
				set
				{
					// Unlike the other string setters, this one forwards the value whether or not
					// the entry is the master.
					if((m_hBLE != 0))
					{
						StringBuilder sb = new StringBuilder(value);

						if(sb != null)
						{
							bleSetCheckZone(m_hBLE, sb);
						}
					}

					m_strQueryDomain = value;
				}
			}

			public string Type
			{
				get
				{
					return m_strType;
				}
				set
				{
					if((m_bIsMaster) && (m_hBLE != 0))
					{
						// Names are matched case-insensitively. Any unmatched text, such as "ALL",
						// sends UNKNOWN (0), while the managed field keeps the original text.
						uint ulType = 0;

						if(0 == String.Compare(value, "DNS", true))
						{
							ulType = BL.DNS;
						}
						else if(0 == String.Compare(value, "RHS", true))
						{
							ulType = BL.RHS;
						}
						else if(0 == String.Compare(value, "HELO", true))
						{
							ulType = BL.HELO;
						}
						else if(0 == String.Compare(value, "ADDR", true))
						{
							ulType = BL.ADDR;
						}

						bleSetType(m_hBLE, ulType);
					}

					m_strType = value;
				}
			}

			public bool Reject
			{
				get
				{
					// Reject is available only on non-master entries; both its getter and setter
					// throw on a master.
					if(m_bIsMaster)
					{
						throw new Exception("property not implemented");
					}
					return m_bReject;
				}
				set
				{
					if(m_bIsMaster)
					{
						throw new Exception("property not implemented");
					}

					if(m_hBLE != 0)
					{
						// The native side takes booleans as bytes: 1 for true, 0 for false.
						byte b = (value == true) ? (byte)1 : (byte)0;
						bleSetIsRejectImmediate(m_hBLE, b);
					}

					m_bReject = value;
				}
			}

			public bool Enabled
			{
				get
				{
					return m_bEnabled;
				}
				set
				{
					if((m_bIsMaster) && (m_hBLE != 0))
					{
						bleSetIsEnabled(m_hBLE, (value == true) ? (byte)1 : (byte)0);
					}
					m_bEnabled = value;
				}
			}

			public bool TCPFirst
			{
				get
				{
					// The reverse of Reject: TCPFirst works only on master entries.
					if(!m_bIsMaster)
					{
						throw new Exception("property not implemented");
					}

					return m_bTCPFirst;
				}
				set
				{
					if(!m_bIsMaster)
					{
						throw new Exception("property not implemented");
					}

					if((m_hBLE != 0))
					{
						bleSetIsTCPFirst(m_hBLE, (value == true) ? (byte)1 : (byte)0);
					}

					m_bTCPFirst = value;
				}
			}

			public bool IsMaster
			{
				get
				{
					return m_bIsMaster;
				}
				set
				{
					// Forwarded whenever a handle exists, so this setter is what turns on the
					// master-only forwarding in the other setters.
					if(m_hBLE != 0)
					{
						bleSetIsMaster(m_hBLE, (value == true) ? (byte)1 : (byte)0);
					}

					m_bIsMaster = value;
				}
			}

			public uint BlackListEntryHandle
			{
				get
				{
					return m_hBLE;
				}
				set
				{
					// Replaces the handle without pushing any stored field to the new entry.
					m_hBLE = value;
				}
			}
		
		}
}
