#region Using directives

using System;
using System.Collections;
using System.Runtime.InteropServices;

#endregion

namespace IMailAPI_NET
{
	/// <summary>
	/// UserCollection implements a collection specific to UserData objects.
	/// </summary>
	/// 
	/// <remarks>
	/// The constructor will automatically get every account on a specified Domain(hent) 
	/// and build a collection using the GetFirstIMailUserEntry and GetNextIMailUserEntry functions.
	/// </remarks>
	public class UserCollection : MarshalByRefObject, IEnumerable
	{
		public ArrayList UserArray = new ArrayList();	//user array list
		private string strDomain;						//domain to get list of users for

		//get users on a domain
		[ DllImport ("IMailsec.dll") ]
		static extern int GetFirstIMailUserEntry(ref IMAILUSERENTRY sUser, ref IMAILHOSTINFO sHost, ref IMAILUSERDATA UserData, string NameSpec);
		[ DllImport ("IMailsec.dll") ]
		static extern int GetNextIMailUserEntry(ref IMAILUSERENTRY sUser, ref IMAILHOSTINFO sHost, int nHandle, ref IMAILUSERDATA UserData, string NameSpec);



		/// <summary>Account indexer.</summary>
		/// 
		/// <remarks> This indexer allows you to easily go through the zero based collection and retrieve UserData objects from the account.
		/// An IndexOutOfRangeException is thrown if the index is out of range (count property)</remarks>
		/// 
		/// <param name="pos">Zero based index of account to retrieve</param>
		/// 
		/// <return>UserData object based on the index specified</return>
		public UserData this[int pos]
		{
			get
			{
				// Valid positions run from 0 to Count-1.
				if( pos < 0 || pos > UserArray.Count - 1)
				{
					throw new IndexOutOfRangeException("Out of range - User Collection");
				}
				
				return (UserData)UserArray[pos];
			}
			set
			{
				// The setter replaces the entry at that position.
				UserArray[pos] = value;
			}
		}


		/// <summary>Account indexer.</summary>
		/// 
		/// <remarks> This indexer allows you to retrieve UserData objects by user ID,
		/// but you must check for null return values as the user may not be in the collection</remarks>
		/// 
		/// <param name="strName">User ID of account to retrieve</param>
		/// 
		/// <return>UserData object based on the user ID specified</return>
		public UserData this[string strName]
		{
			get
			{
				foreach(UserData u in UserArray)
				{
					// Matching by user ID ignores case and returns the first match.
					if(String.Compare(u.UserID, strName, true) == 0)
					{
						return u;
					}
				}

				return null;
			}
			set
			{
				// The setter appends the value and ignores the name it was given.
				UserArray.Add(value);
			}
		}

		/// <summary>Deletes a user given a name.</summary>
		/// 
		/// <remarks> This fucntion will delete a user based on a string name, if its not in the collection then it does nothing</remarks>
		/// 
		/// <param name="strUser">UserName to find and delete</param>
		/// 
		public void DeleteUser(string strUser)
		{
			bool bFound = false;
			// Name and UserID both read the entry's user ID, so the removal below finds the same
			// entry as this lookup.
			UserData user = this[strUser];
			int ctrIndex = 0;

			foreach(UserData u in UserArray)
			{
				if(String.Compare(u.Name, strUser, true) == 0)
				{
					bFound = true;
					break;
				}
				ctrIndex++;
			}

			if(bFound)
			{
				UserArray.RemoveAt(ctrIndex);
			}

			if(user != null)
			{
				user.DeleteUser();
			}
		}

		
		/// <summary>
		/// Constructor builds the collection.
		/// </summary>
		/// 
		/// <remarks>
		///	Constructor tries to build the domain collection to begin with, this
		/// allows you to immediately access the collection by the count and indexer properties
		/// after a successful object construction.
		/// </remarks>
		///
		/// <param name="strHost">Domain/virtual server to get the accounts from</param> 
		///
		public UserCollection(string strHost)
		{
			strDomain = strHost;

			BuildUserCollection();
			
		}


		/// <summary>Builds the account collection.</summary>
		/// 
		/// <remarks>Function should be called once if the collection has been instantiated, though
		/// if it is called again it will rebuild the collection.</remarks>
		///
		/// <return>True on success false otherwise</return>
		public bool BuildUserCollection()
		{
			bool bReturned = false;
			UserArray.Clear();

			//data holder
			IMAILUSERDATA sUserData;

			// If the domain does not load, the collection is left empty and the method returns
			// false.
			DomainData domain = new DomainData(strDomain);
			
			if(!domain.IsDomainLoaded)
				return bReturned;		//no domain specified????
			
			int nHandle;

			sUserData = new IMAILUSERDATA();
				
			//the account #
			UserData u = new UserData();

			nHandle = GetFirstIMailUserEntry(ref u.sUserInfo, ref domain.sHostInfo, ref sUserData, "");
			
			// A negative handle means there are no entries; otherwise the handle returned by each
			// call is passed to the next one until -1 comes back.
			if(nHandle>=0)
			{
				
				bReturned = true;

				int nResult = 0;

				do
				{
					u.Domain = strDomain;

					// The entry is added to the list before it is marked as loaded; the same
					// object reference is updated after it has been added.
					UserArray.Add(u);
					u.IsUserLoaded = true;

					//create a new object cuz when you do u.function() it fix the pointers to the BSTR to the current object!!!!!!!!
					u = new UserData();					
					nResult = GetNextIMailUserEntry(ref u.sUserInfo, ref domain.sHostInfo, nHandle, ref sUserData, "");
					nHandle = nResult;

				}while(nResult!=-1);				
			}

			return bReturned;
		}		

		/// <summary>Adds a UserData object that has been built elsewhere.</summary>
		/// 
		/// <param name="user">object to add to the user array</param>
		///
		public void Add(ref UserData user)
		{
			UserArray.Add(user);
		}

		/// <summary>Number of accounts in the collection.</summary>
		/// 
		/// <returns>int The number of accounts in the collection</returns>
		public int Count
		{
			get
			{
				// UserArray is a public field, so it can be set to null from outside; in that case
				// the count reports 0.
				if(UserArray != null)
					return UserArray.Count;
				else
					return 0;
			}
		}

		/// <summary>Domain the collection as been loaded for.</summary>
		/// 
		/// <remarks>Domain the collection has been loaded for, it is not valid in the full accounts collection
		/// as you have to pull each sub collection one at a time.</remarks>
		/// 
		/// <returns>string The domain the collection was built for</returns>
		public string Domain
		{
			get
			{
				return strDomain;
			}
		}

		/// <summary>Implements the IEnumerator for the user collections.</summary>
		/// 
		/// <remarks>Uses the built in .NET ArrayList GetEnumerator.</remarks>
		/// <return>IEnumerator of users</return>
		public IEnumerator GetEnumerator()
		{
			return UserArray.GetEnumerator();
		}
	}
}
