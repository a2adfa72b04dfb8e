/*
 * Builds the lists of one host from the names of the subkeys under the host's _lists registry key
 * in HKLM, creating one List per subkey. Save and delete are handed on to each List; DeleteAt also
 * removes the entry from the collection.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	public class ListCollection : MarshalByRefObject, IEnumerable 
	{
		private ArrayList ListArray = new ArrayList();

		private string strHost;

		string RegKey = "software\\priveren\\imail\\domains\\";
		string RegKeyEnd = "\\_lists";

		/// <summary>
		/// With no host, Load does nothing, so lists come only from Add or the indexer setters.
		/// </summary>
		public ListCollection()
		{

		}

		public ListCollection(string strHost)
		{
			this.strHost = strHost;
			Load();
		}
	
		public void Add(List list)
		{
			this.ListArray.Add(list);
		}

		public void Load()
		{

			// Load appends without clearing ListArray, so each call adds the found lists again.
			if(this.strHost != null)
			{
				RegistryKey hkLM = Registry.LocalMachine;
            
				RegistryKey rkDomain = hkLM.OpenSubKey(RegKey + this.strHost + RegKeyEnd);

				if(rkDomain != null)
				{
					string[] strArray = rkDomain.GetSubKeyNames();
					// The subkey names are read before the key is closed, and the List objects are
					// built afterwards.
					rkDomain.Close();

					foreach(string strKeyName in strArray)
					{
						List list = new List(this.strHost, strKeyName);
						ListArray.Add(list);
					}
				}
			}
		}

		public void Save()
		{
			foreach(List list in ListArray)
			{
				list.Save();
			}
		}

		public void DeleteAt(string strName)
		{
			int i=0;
			foreach(List list in ListArray)
			{
				if(String.Compare(list.Name, strName, true) == 0)
				{
					DeleteAt(i);
					// The break is required: DeleteAt removes from ListArray, so enumerating
					// further would throw.
					break;
				}
				i++;
			}
		}

		public void DeleteAt(int nIndex)
		{
			List list = (List) ListArray[nIndex];
			list.Delete();
			ListArray.RemoveAt(nIndex);
		}
		
		// Indexer Base Case
		public List this[int pos]
		{
			get 
			{
				if((pos < 0) || (pos > ListArray.Count-1))
				{
					throw new IndexOutOfRangeException("Out of range - List Collection");
				}
				return (List) ListArray[pos];
			}
			set
			{
				// Inserts at pos and shifts later entries, instead of replacing the entry there.
				ListArray.Insert(pos, value);
			}
		}
		
		// Indexer by Name
		public List this[string strName]
		{
			get 
			{
				foreach(List list in ListArray)
				{
					if(String.Compare(list.Name, strName, true) == 0)
					{
						return list;
					}
				}
				return null;
			}
			set
			{
				ListArray.Add(value);
			}
		}

		public int Count
		{
			get
			{
				return ListArray.Count;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return ListArray.GetEnumerator();
		}
	}
}
