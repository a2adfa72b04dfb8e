/*
 * Holds one mail filter rule read from a single text line: an optional "<name>", then conditions,
 * then ':' and a destination. The rule can be written back in the same form. Parse splits the line
 * into name, condition text and destination. Each "!AND!" or "!OR!" marker in the conditions
 * becomes its own RuleElement; every other chunk is read as a field letter, an optional '!', a
 * type character and the search text. UpdateDestination and the action properties keep at most one
 * of copy, forward, bounce and delete set, and with none set the action is Move. ToString rebuilds
 * the line from the element list and flags, ToDisplayString builds a readable summary, and both
 * store their result in strRule.
 */
using System;
using System.Collections;
using System.Text;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for Rules.
	/// </summary>
	public class Rules : System.MarshalByRefObject, System.Collections.IEnumerable
	{
		/// <summary>
		/// Conditions and AND/OR marker elements, in the order ToString writes them.
		/// </summary>
		public ArrayList ElementArray = new ArrayList();
		private string strRule = null;
		private string strName = null;
		private string strDestination = null;
		/// <summary>
		/// Raw condition text as Parse found it. Changing ElementArray does not update it, and
		/// ToString never reads it.
		/// </summary>
		private string strConditionsAll = null; 
		private bool bValid =false;
		/// <summary>
		/// At most one of copy, forward, bounce and delete is true. When all are false, the rule
		/// stores the message in strDestination (Move).
		/// </summary>
		private bool bCopy = false;
		private bool bForward = false;
		private bool bBounce = false;
		private bool bDelete = false;

		public Rules()
		{
			bValid = true;
			bCopy = bForward = bBounce = bDelete = false;
			strRule = "";
			strName = "";
			strDestination = "";
			strConditionsAll = "";
		}

		/// <summary>
		/// Rule must not be empty, since Parse reads its first character.
		/// </summary>
		public Rules(string Rule) {
			strRule = Rule;
			
			Parse();
		}

		public void RemoveCondition(int nIndex)
		{
			if(nIndex < ElementArray.Count)
			{
				ElementArray.RemoveAt(nIndex);
			}
		}

		/// <summary>
		/// Index 0 is reinserted at 0 and still returns true. An index at or past Count returns
		/// false.
		/// </summary>
		public bool MoveUp(int nIndex) {
			bool bRval = false;

			if(nIndex < ElementArray.Count)
			{
				RuleElement cTmp = (RuleElement) ElementArray[nIndex];
				ElementArray.RemoveAt(nIndex);
				nIndex--;
				if(nIndex < 0)
					nIndex = 0;
				ElementArray.Insert(nIndex,cTmp);
				bRval = true;
			}
			return bRval;
		}

		/// <summary>
		/// The last element stays in place. For example, with Count 3 and index 2, removal leaves
		/// Count 2, nIndex becomes 3 and is clamped back to 2.
		/// </summary>
		public bool MoveDown(int nIndex) {
			bool bRval = false;

			if(nIndex <= ElementArray.Count - 1)
			{
				RuleElement cTmp = (RuleElement) ElementArray[nIndex];
				ElementArray.RemoveAt(nIndex);
				nIndex++;
				if(nIndex > ElementArray.Count)
					nIndex = ElementArray.Count;
				ElementArray.Insert(nIndex,cTmp);
				bRval = true;
			}
			return bRval;
		}

		/// <summary>
		/// Chooses "Store in" or "Forward to" by whether the destination contains '@', not by
		/// bForward. The result also replaces strRule.
		/// </summary>
		public string ToDisplayString()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();

			foreach(RuleElement cTmpEle in ElementArray)
			{
				buf.Append(cTmpEle.ToDisplayString());
			}
			if(bCopy){
				buf.Append(" Copy to ");
				buf.Append(strDestination);
			}else if(bDelete){
				buf.Append(" Delete");
			}else if(bBounce){
				buf.Append(" Bounce");
			}else if(strDestination.IndexOf('@') < 0){
				buf.Append(" Store in " + strDestination);
			}else{
				buf.Append(" Forward to " + strDestination);
			}
			strRule = buf.ToString();
			return strRule;
		}

		/// <summary>
		/// Writes the form Parse reads. Forward and Move both write the bare destination, and Parse
		/// tells them apart by the '@'.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();

			if(strName.Length > 0)
			{
				buf.Append('<');
				buf.Append(strName);
				buf.Append('>');
			}
			foreach(RuleElement cTmpEle in ElementArray)
			{
				buf.Append(cTmpEle.ToString());
			}
			buf.Append(':');
			if(bCopy){
				buf.Append("!COPY!");
				buf.Append(strDestination);
			}else if(bDelete){
				buf.Append("NUL");
			}else if(bBounce){
				buf.Append("!BOUNCE!");
			}else{
				buf.Append(strDestination);
			}
			strRule = buf.ToString();
			return strRule;
		}

		/// <summary>
		/// Picks the smaller of two IndexOf results and treats negatives as not found. Minimum(7,3)
		/// is 3, Minimum(-1,4) is 4, and the result is -1 only when both are negative.
		/// </summary>
		private int Minimum(int x, int y)
		{
			if(x<0 && y<0)
			{
				return -1;
			}
			else if(x<0)
			{
				return y;
			}
			else if(y<0)
			{
				return x;
			}
			else if(x<y)
			{
				return x;
			}
			return y;
		}

		public RuleElement this[int pos]
		{
			get{ //get functions can only have 1 parameter and it must be an index
				if(pos < 0 || pos > ElementArray.Count-1)
				{
					throw new IndexOutOfRangeException("Out of range - Element Collection");
				}
				return (RuleElement) ElementArray[pos];
			}
			set{ //set function- can only have a value and an index.
				// Inserts before pos rather than replacing. On an empty list any position becomes
				// 0.
				if(ElementArray.Count == 0 && pos > 0)
				{
					pos = 0;
				}
				ElementArray.Insert(pos,value);
			}
		}

		private void Parse()
		{
			int nConditionsStart,nConditionsEnd;
			int nBracket=0;

			int nIndex = 0;
			// A leading '<' opens a name that ends at its matching '>', and nested pairs inside it
			// are kept. For "<R>F=joe:Inbox" the loop stops at 2, giving name "R" with conditions
			// from 3. With no closing '>', nIndex ends at Length-1.
			if(strRule.IndexOf('<',0,1) == 0)
			{
				nBracket=0;
				for(nIndex=1; nIndex < strRule.Length-1; nIndex++)
				{
					if(strRule.IndexOf('>',nIndex,1) >= 0) 
					{
						if(nBracket != 0){
							nBracket--;
						}
						else
						{
							break;
						}
					}
					if(strRule.IndexOf('<',nIndex,1) >= 0)
					{
						nBracket++;
					}
				}
				if(nIndex >0)
				{
					strName = strRule.Substring(1,nIndex-1);
					nConditionsStart = nIndex+1;
				}
				else
				{
					nConditionsStart = 0;
				}
			}
			else
			{
				strName = "";
				nConditionsStart = 0;
			}
			
			// The last ':' is the split point, so conditions may contain ':' but the destination
			// cannot.
			nIndex = strRule.LastIndexOf(':');
			// A ':' at index 0, one inside the name, or none, means no destination; the conditions
			// are then empty and the rule is invalid.
			if(nIndex > 0 && nIndex >= nConditionsStart)
			{
				strDestination = strRule.Substring(nIndex+1);
				UpdateDestination(strDestination);
				nConditionsEnd = nIndex;
			}
			else {
				strDestination = "";
				nConditionsEnd = nConditionsStart;	
			}
			bool bDone=false;
			bValid = true;
			string strThisPart = strRule.Substring(nConditionsStart,nConditionsEnd-nConditionsStart);
			strConditionsAll = strThisPart;
			if(strThisPart.Length < 1)
			{
				bDone = true;
				bValid = false;
			}
			// For "F=joe!AND!S=hi": "F=joe" is cut before the marker and added, the marker becomes
			// an AND element, and "S=hi" is added as the final chunk because no marker remains.
			while(bDone != true)
			{
				if(String.Compare(strThisPart,0,"!AND!",0,5)==0)
				{
					AddANDElement();
					strThisPart = strThisPart.Substring(5);
				}
				else if(String.Compare(strThisPart,0,"!OR!",0,4)==0)
				{
					AddORElement();
					strThisPart = strThisPart.Substring(4);
				}
				else
				{
					string strCondition;

					int nRealStart;
					int nAndSetting = strThisPart.IndexOf("!AND!",0);
					int nOrSetting = strThisPart.IndexOf("!OR!",0);
					nRealStart = Minimum(nAndSetting,nOrSetting);
					// No marker left means this chunk is the last one; the loop ends after it is
					// added.
					if(nRealStart < 0)
					{
						bDone = true;
					}
					if(nRealStart > 0)
					{
						strCondition = strThisPart.Substring(0,nRealStart);
					}
					else
					{
						strCondition = strThisPart;
					}
					if(nRealStart>0)
					{
						strThisPart = strThisPart.Substring(nRealStart);
					}

					// An empty chunk occurs after a trailing marker; nothing is added for it.
					if(strCondition.Length < 1)
					{
						bDone = true;
					}
					else
					{
						RuleElement cEle = new RuleElement();
						// The first character is the field letter. If the second is '!', the third
						// is the type and the match is negated; otherwise the second is the type.
						// "F!=joe" gives From, MatchCase, Contains false and text "joe". A
						// one-character chunk, or one like "F!", adds an element with only the
						// field set.
						AddSearchFromElement(ref cEle,strCondition[0]);
						if(strCondition.Length > 1)
						{
							if(strCondition[1] == '!')
							{
								if(strCondition.Length > 2)
								{
									AddSearchTypeElement(ref cEle,strCondition[2],true);
									AddSearchTextElement(ref cEle,strCondition.Substring(3));
								}
							}
							else
							{
								AddSearchTypeElement(ref cEle,strCondition[1],false);
								AddSearchTextElement(ref cEle,strCondition.Substring(2));
							}
						}
						ElementArray.Add(cEle);
					}
				}
			}

		}

		public void AddSearchFromElement(ref RuleElement cEle, char cFrom)
		{
			// Unknown letters set no field, yet Parse still adds the element.
			char cTmp = Char.ToUpper(cFrom);
			switch(cTmp){
				case 'F':
					cEle.From = true;
					break;
				case 'S':
					cEle.Subject = true;
					break;
				case 'N':
					cEle.Sender = true;
					break;
				case 'T':
					cEle.To = true;
					break;
				case 'C':
					cEle.CC = true;
					break;
				case 'B':
					cEle.Body = true;
					break;
				case 'H':
					cEle.Header = true;
					break;
				default:
					break;
			}
		}

		private void UpdateDestination(string strDest)
		{
			// All flags are cleared first, and comparisons ignore case. "!COPY!Saved" leaves the
			// destination "Saved". For bounce and nul, strDestination keeps the raw text Parse
			// gave it.
			bForward = false;
			bCopy = false;
			bDelete = false;
			bBounce = false;
			if(String.Compare(strDest,"!bounce!",true)==0)
			{
				bBounce = true;
			}
			else if(String.Compare(strDest,"nul",true)==0)
			{
				bDelete = true;
			}
			else if(String.Compare(strDest,0,"!COPY!",0,6,true)==0)
			{
				bCopy = true;
				strDestination = strDest.Substring(6);
			}
			else if(strDest.IndexOf('@') >= 0)
			{
				strDestination = strDest;
				bForward = true;
			}
			else
			{
				strDestination = strDest;
			}
		}

		public void AddSearchTypeElement(ref RuleElement cEle, char cType, bool bNot)
		{
			// Only '=' sets MatchCase; any other character clears it. A '!' before the type clears
			// Contains.
			cEle.MatchCase = (cType == '=');
			cEle.Contains = !bNot;
		}

		public void AddSearchTextElement(ref RuleElement cEle, string strSearch)
		{
			cEle.SearchText = strSearch;
		}

		/// <summary>
		/// Returns the index of the new element.
		/// </summary>
		public int AddANDElement() {
			RuleElement cEle = new RuleElement();
			cEle.AND = true;
			ElementArray.Add(cEle);
			return ElementArray.Count-1;
		}
		public int AddORElement() {
			RuleElement cEle = new RuleElement();
			cEle.OR = true;
			ElementArray.Add(cEle);
			return ElementArray.Count-1;
		}
		public int AddElement() {
			RuleElement cEle = new RuleElement();
			ElementArray.Add(cEle);
			return ElementArray.Count-1;
		}
		public int AddElement(RuleElement cEle) {
			ElementArray.Add(cEle);
			return ElementArray.Count-1;
		}
	
		public bool IsValid { get{ return bValid; } }
		public string Destination { get{ return strDestination; } set{ strDestination = value; } }
		/// <summary>
		/// Setting any action flag to false does nothing. Setting one to true clears the other
		/// three.
		/// </summary>
		public bool Forward { 
			get{ 
				return bForward; 
			} 
			set{
				if(value)
				{
					bForward = value;
					bCopy = false;
					bBounce = false;
					bDelete = false;
				}
			}
		}
		public bool Copy { 
			get{
				return bCopy; 
			} 
			set{ 
				if(value){
					bForward = false;
					bCopy = value;
					bBounce = false;
					bDelete = false;
				}
			} 
		}
		public bool Bounce { 
			get{ 
				return bBounce;
			} 
			set{ 
				if(value){
					bForward = false;
					bCopy = false;
					bBounce = value;
					bDelete = false;
				}
			} 
		}
		public bool Delete { 
			get{ 
				return bDelete; 
			} 
			set{ 
				if(value){
					bForward = false;
					bCopy = false;
					bBounce = false;
					bDelete = value;
				}
			} 
		}
		/// <summary>
		/// True only when no other action flag is set. Setting it to true clears all four.
		/// </summary>
		public bool Move { 
			get{
				if(bDelete==false && bCopy == false && bForward==false
					&& bBounce == false)
				{
					return true;
				}
				else
				{
					return false;
				}
			} 
			set{
				if(value){
					bForward = false;
					bCopy = false;
					bBounce = false;
					bDelete = false;
				}
			} 
		}

		
		public string Name  { get{ return strName; } set{ strName = value; } }
		public string ConditionString  { get{ return strConditionsAll; } set{ strConditionsAll = value; } }
		public int ElementCount { get { return ElementArray.Count; } }
		public string Action { 
			get{ 
				if(bCopy)
					return "Copy";
				else if(bForward)
					return "Forward";
				else if(bBounce)
					return "Bounce";
				else if(bDelete)
					return "Delete";
				else
					return "Move";
			}
			set{
				// Matching is exact and case-sensitive; any other text, including "move", selects
				// Move.
				if(value.CompareTo("Copy")==0)
				{
					Copy = true;
				}
				else if(value.CompareTo("Forward")==0)
				{
					Forward = true;
				}
				else if(value.CompareTo("Bounce")==0)
				{
					Bounce = true;
				}
				else if(value.CompareTo("Delete")==0)
				{
					Delete = true;
				}
				else
				{
					Move = true;
				}
			}
		}
		public System.Collections.IEnumerator GetEnumerator() {
			return(ElementArray.GetEnumerator());
		}
	}
}
