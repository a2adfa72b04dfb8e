using System;
using System.Collections;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for AliasCollection.
	/// </summary>
	public class AliasCollection : MarshalByRefObject, IEnumerable
	{
		private string strHost;
		private string RegKey = @"software\priveren\imail\domains\";
		private string RegKeyEnd = @"\users\_aliases";

		private ArrayList array = new ArrayList();

		// this array holds any alias objects that need to be deleted when Save is called
		// since you can't delete an object while itterating through a ReadOnly collection
		private ArrayList DeletedArray = new ArrayList();
		public AliasCollection()
		{
		}


		/// <summary>
		/// Loads immediately from the host's alias key; the parameterless form leaves the
		/// collection empty.
		/// </summary>
		public AliasCollection(string strHost)
		{
			this.strHost = strHost;
			Load();
		}

		// Adds an alias object to the ArrayList
		public void Add(Alias newAlias)
		{
			array.Add(newAlias);
		}
		// Loads Alias information from Registry
		public void Load()
		{
			if(strHost == null)
				return;

			RegistryKey rkey = Registry.LocalMachine;
			RegistryKey subKey = rkey.OpenSubKey(RegKey + strHost + RegKeyEnd);

			if(subKey != null)
			{
				string[] saRegistryValues = subKey.GetValueNames();
				subKey.Close();
				Alias alias;
				foreach(string strName in saRegistryValues)
				{
					alias = new Alias(strName, strHost);
					array.Add(alias);

				}
			}

		}

		// Saves any changes in the alias collection
		public void Save()
		{
			foreach (Alias aliasDelete in DeletedArray)
			{
				aliasDelete.Delete();
			}

			foreach (Alias alias in array)
			{
				alias.Save();
			}

			DeletedArray.Clear();
		}

		// Delete an alias by name
		public void DeleteAt(string strName)
		{
			for(int i = 0; i < array.Count; i++)
			{
				Alias aliasDelete = (Alias)array[i];
				if(String.Compare(aliasDelete.Name, strName, true) == 0)
				{
					this.DeleteAt(i);
					return;
				}
			}
		}

		// deletes an alias based on the array location
		public void DeleteAt(int nIndex)
		{
			Alias aliasDelete = (Alias)array[nIndex];

			DeletedArray.Add(aliasDelete);
			array.RemoveAt(nIndex);
		}


		public Alias this[int pos]
		{
			get
			{
				if (pos < 0 || pos > array.Count - 1)
				{
					throw(new IndexOutOfRangeException("Out of range - Array Collection"));
				}

				return (Alias) (array[pos]);
			}
			// The setter inserts at pos and shifts later aliases up rather than replacing the one
			// there.
			set
			{
				array.Insert(pos, value);
			}
		}
		public Alias this[string strName]
		{
			get
			{
				foreach(Alias alias in array)
				{
					if(String.Compare(alias.Name, strName, true) == 0)
						return(alias);
				}
				return(null);
			}
			// The setter appends and ignores the name given.
			set
			{
				array.Add(value);
			}
		}

		public int Count
		{
			get
			{
				return(array.Count);
			}
		}


		public IEnumerator GetEnumerator()
		{
			return(array.GetEnumerator());	
		}
	}
}
