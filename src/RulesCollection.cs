/*
 * Keeps an ordered list of Rules read from a rules file, one rule per line, and writes them back
 * in list order. The path is either the user's directory plus rules.ima or taken straight from the
 * caller. The constructors read the file at once, and SaveRules overwrites it with each rule's
 * ToString output. MoveUp, MoveDown and the indexer setter change the list order and so the
 * written order.
 */
using System;
using System.Collections;
using System.IO;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for RulesCollection.
	/// </summary>
	public class RulesCollection : System.MarshalByRefObject, System.Collections.IEnumerable
	{
		ArrayList RulesArray = new ArrayList();
		private string strFileName;

		public RulesCollection(string strUser, string strDomain) {
			UserData cUser = new UserData(strDomain, strUser);
			// If the user is not loaded, strFileName stays null and the list stays empty.
			if(cUser.IsUserLoaded == true)
			{
				strFileName = cUser.UserDir + '\\' + "rules.ima";
				LoadRules();
			}
		}

		public RulesCollection(string TopDir) {
			// TopDir is used as the full file path, not as a directory.
			strFileName = TopDir;
			LoadRules();
		}

		public int AddRule() {
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			// The number is Count+1, so after a removal it can repeat an existing name; RenameAll
			// renumbers them.
			buf.Append("Rule ");
			buf.Append(RulesArray.Count+1);
			Rules cTmpRule = new Rules();
			cTmpRule.Name = buf.ToString();
			RulesArray.Add(cTmpRule);
			return RulesArray.Count-1;
		}
		public int AddRule(Rules cRule) {
			RulesArray.Add(cRule);
			return RulesArray.Count - 1;
		}
		public bool MoveUp(int nIndex) {
			bool bRval = false;

			// Same clamping as Rules.MoveUp: index 0 stays put and still returns true.
			if(nIndex < RulesArray.Count)
			{
				Rules cTmp = (Rules) RulesArray[nIndex];
				RulesArray.RemoveAt(nIndex);
				nIndex--;
				if(nIndex < 0)
					nIndex = 0;
				RulesArray.Insert(nIndex,cTmp);
				bRval = true;
			}
			return bRval;
		}

		public bool MoveDown(int nIndex) {
			bool bRval = false;

			if(nIndex <= RulesArray.Count - 1)
			{
				Rules cTmp = (Rules) RulesArray[nIndex];
				RulesArray.RemoveAt(nIndex);
				nIndex++;
				if(nIndex > RulesArray.Count)
					nIndex = RulesArray.Count;
				RulesArray.Insert(nIndex,cTmp);
				bRval = true;
			}
			return bRval;
		}

		public void RenameAll()
		{
			// Renumbers in list order, from "Rule 1" to "Rule n".
			int i=1;
			foreach(Rules cTmpRule in RulesArray)
			{
				string strName = "Rule " + i++;
				cTmpRule.Name = strName;
			}
		}

		public bool Remove(int nIndex)
		{
			if(nIndex >= 0 && nIndex < RulesArray.Count)
			{
				RulesArray.RemoveAt(nIndex);
				return true;
			}
			else
			{
				return false;
			}
		}
		public Rules this[int pos]
		{
			get{ //get functions can only have 1 parameter and it must be an index
				if(pos < 0 || pos > RulesArray.Count-1)
				{
					throw new IndexOutOfRangeException("Out of range - Rules Collection");
				}
				return (Rules) RulesArray[pos];
			}
			set{ //set function- can only have a value and an index.
				// Inserts before pos rather than replacing the rule there.
				RulesArray.Insert(pos,value);
			}
		}

		private bool LoadRules() {
			bool bRval = false;
			if(!File.Exists(strFileName))
				return bRval;

			// A failure to read or parse is thrown to the caller, so no rule is dropped unseen.
			StreamReader sRead=null;
			try{
				sRead = File.OpenText(strFileName);
				string strBuf;
				while((strBuf = sRead.ReadLine()) != null)
				{
					// Lines under five characters are skipped. Invalid rules are dropped but still
					// make the method return true, and a missing file returns false.
					if(strBuf.Length >= 5)
					{
						Rules cRule = new Rules(strBuf);
						if(cRule.IsValid)
						{
							RulesArray.Add(cRule);
						}
						bRval = true;
					}
				}
			}catch{
				throw;
			}finally{
				if(sRead != null)
					sRead.Close();
			}

			return bRval;
		}

		public int RulesCount 
		{ 
			get
			{ 
				return(RulesArray.Count);
			} 
		}

		public bool SaveRules()
		{
			StreamWriter sWrite = null;
			bool bRval = false;
			try{
				// Overwrites the whole file; if an exception is thrown midway, the file may be
				// left partly written, and false is returned.
				sWrite = File.CreateText(this.strFileName);
				if(sWrite != null)
				{
					bRval = true;
					foreach(Rules cTmpRule in RulesArray)
					{
						// Each ToString call also refreshes the rule's stored text.
						sWrite.WriteLine(cTmpRule.ToString());
					}
				}
			}catch{
				bRval = false;
			}
			if(sWrite != null)
				sWrite.Close();
			return bRval;
		}

		public System.Collections.IEnumerator GetEnumerator() {
			return(RulesArray.GetEnumerator());
		}
	}
}
