/*
 * Reads and writes a binary IP access list made of a five-word header followed by fixed-size
 * records, in either an old or a new layout. Load runs from each constructor and from ReLoad; it
 * clears the list, keeps the header words for Save to write back, and sorts the records. Add and
 * both indexer setters re-sort after each change, so positions shift as entries are added. Save
 * rewrites the whole file from the header fields and the current list.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace IMailAPI_NET
{
	public class IPAccessFile : MarshalByRefObject, IEnumerable
	{
		public class IPRecord : MarshalByRefObject, IComparable
		{
			public IPAddress IP;
			public IPAddress Mask;

			private DateTime dtExpires;
			public DateTime Expires
			{
				get
				{
					return this.dtExpires;
				}
				set
				{
					this.dtExpires = value;
				}
			}

			public string strComment;

			#region IComparable Members

			public int CompareTo(object obj)
			{
				IPRecord other = (IPRecord) obj;

				return String.Compare(other.IP.ToString(),this.IP.ToString(),true);

			}
			#endregion
		}

		private ArrayList array = new ArrayList();

		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		
		/// <summary>
		/// The header words stay at 0 when no file was read, and Save writes back whatever Load
		/// found.
		/// </summary>
		private uint uiVersion;

		private uint uiLocked;

		private uint uiLockFlags;

		private uint uiGrant;

		private uint uiSize;

		private string strFileName;

		/// <summary>
		/// The old layout stores only IP and mask per record and ends with a terminator pair.
		/// </summary>
		private bool mbUseOldFormat = false;
		
		public ArrayList IPListArray
		{
			get
			{
				return this.array;
			}
			set
			{
				this.array = value;
			}
		}

		public bool Allow
		{
			get
			{
				return (uiGrant == 1);
			}
			set
			{
				if(value)
				{
					uiGrant = 1;
				}
				else
				{
					uiGrant = 0;
				}
			}
		}

		public bool UseOldformat
		{
			get
			{
				return this.mbUseOldFormat;
			}
			set
			{
				this.mbUseOldFormat = value;
			}
		}

		public string FileName
		{
			get
			{
				return this.strFileName;
			}
			set
			{
				strFileName = value;
			}
		}



		public IPAccessFile(string strFile)
		{
			this.strFileName = strFile;
		
			Load();
		}

		public IPAccessFile(string strFile, bool bUseOldFile)
		{
			this.strFileName = strFile;

			this.mbUseOldFormat = bUseOldFile;
			
			Load();
		}

		public IPRecord this[int pos]
		{
			get 
			{
				if((pos < 0) || (pos > array.Count-1))
				{
					throw new IndexOutOfRangeException("Out of range - IP Access File");
				}
				return (IPRecord) array[pos];
			}
			set
			{
				// Inserts rather than replaces, then sorts, so the value seldom stays at pos.
				array.Insert(pos, value);

				array.Sort();
			}
		}

		
		public IPRecord this[string strName]
		{
			get 
			{
				foreach(IPRecord ir in array)
				{
					if(String.Compare(ir.IP.ToString(), strName, true) == 0)
					{
						return ir;
					}
				}
				// A missing address yields a new record whose IP is null, not null itself.
				return new IPRecord();
			}
			set
			{
				array.Add(value);
				
				array.Sort();
			}
		}

		public void Add(IPRecord ir)
		{
			array.Add(ir);

			array.Sort();
		}

		public void Add(string strIP, string strMask, string strComment)
		{
			IPRecord ir = new IPRecord();

			ir.IP = IPAddress.Parse(strIP);
			ir.Mask = IPAddress.Parse(((strMask == "")?"255.255.255.255":strMask));
			ir.strComment = strComment;
			// The default DateTime means no expiry; Save writes it as 0.
			ir.Expires = new DateTime();

			array.Add(ir);

			array.Sort();
		}

		public void Remove(string strIP)
		{
			foreach(IPRecord ir in array)
			{
				if(String.Compare(ir.IP.ToString(), strIP, true) == 0)
				{
					array.Remove(ir);
					// The break is needed because enumerating on after Remove would throw.
					break;
				}
			}
		}

		public void Remove(IPRecord ir)
		{
			array.Remove(ir);
		}

		public void ReLoad()
		{
			Load();
		}

		private void Load()
		{
			array.Clear();
			
			if(File.Exists(this.strFileName))
			{
				FileStream fs = new FileStream(this.strFileName, FileMode.Open, FileAccess.Read);
				BinaryReader br = null;

				try
				{
					br = new BinaryReader(fs);

					uiVersion = br.ReadUInt32();
					uiLocked = br.ReadUInt32();		
					uiLockFlags = br.ReadUInt32();	
					uiGrant = br.ReadUInt32();			
					uiSize = br.ReadUInt32();

					// Old files store a doubled count. For example, 3 records are saved with size
					// (3+1)*2 = 8, which gives 4 iterations: 3 records, then the terminator.
					uint nIterations = (mbUseOldFormat) ? uiSize / 2 : uiSize;

					for (uint i = 1; i <= nIterations; i++)
					{
						try
						{
							IPRecord ir = new IPRecord();

							uint ui;
							char[] cComment = new char[64];

							ui = br.ReadUInt32();

							// In the old layout a zero IP word is the terminator and ends the read
							// early.
							if((ui == 0) && (mbUseOldFormat))
							{
								break;
							}
							
							// Reads in an integer IP
							ir.IP = new IPAddress(ui);
							// Reads in an integer Mask
							ui = br.ReadUInt32();

							ir.Mask = new IPAddress(ui);

							if(!mbUseOldFormat)
							{
								// Reads in an integer Expire Date Time: seconds since 1970 (UTC), 0 for
								// none.
								ui = br.ReadUInt32();

								// A value of 0 means no expiry; any other value counts seconds
								// from Epoch, so 3600 is one hour past it, shown in local time.
								ir.Expires = (ui == 0) ? new DateTime() : Epoch.AddSeconds(ui).ToLocalTime();

								cComment = br.ReadChars(64);

								ir.strComment = new string(cComment).Trim('\0');

								// The trailing word of each new-layout record is read and
								// discarded; Save writes it as 0.
								ui = br.ReadUInt32();
							}
						
							array.Add(ir);
						}
						catch
						{
							// A truncated or malformed record fails the load.
							throw;
						}
					}

					br.Close();
					fs.Close();
				}
				catch (Exception e)
				{
					if(br != null)
					{
						br.Close();
					}

					fs.Close();

					throw e;
				}

				// Sorting happens only after a full, successful read; a missing file leaves the
				// list empty.
				array.Sort();
			}
		}

		public int Count
		{
			get
			{
				return array.Count;
			}
		}

		public void Save()
		{
			FileStream fs = new FileStream(this.strFileName, FileMode.Create, FileAccess.Write);

			if(fs != null)
			{
				BinaryWriter bw = new BinaryWriter(fs);

				try
				{
					bw.Write(uiVersion);
					bw.Write(uiLocked);		
					bw.Write(uiLockFlags);	
					bw.Write(uiGrant);			
					// The old layout writes the doubled size that Load halves.
					bw.Write((mbUseOldFormat) ? (array.Count + 1) * 2 : array.Count);

					foreach(IPRecord ir in array)
					{
						uint ui = 0;

						bw.Write((uint) ir.IP.Address);
						bw.Write((uint) ir.Mask.Address);

						if(!mbUseOldFormat)
						{
							// Seconds since 1970 (UTC); no expiry is written as 0.
							bw.Write((ir.Expires == new DateTime()) ? 0u : (uint) (ir.Expires.ToUniversalTime() - Epoch).TotalSeconds);
							string strComment;

							// The comment is cut or padded to 63 characters, and the '\0' below
							// makes 64, the number Load reads.
							if(ir.strComment.Length > 63)
							{
								strComment = ir.strComment.Substring(0, 63);
							}
							else
							{
								strComment = ir.strComment.PadRight(63);
							}

							bw.Write(strComment.ToCharArray());
							bw.Write('\0');

							bw.Write(ui);
						}
					}

					// This terminator pair, whose address word is 0, is what stops an old-layout
					// Load.
					if(this.mbUseOldFormat)
					{
						bw.Write((uint) 0);
						bw.Write((uint) 0xFFFFFFFF);
					}

					bw.Close();
					fs.Close();
				}
				catch (Exception e)
				{
					if(bw != null)
					{
						bw.Close();
					}

					fs.Close();

					throw e;
				}
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return array.GetEnumerator();
		}

		#endregion
}
}
