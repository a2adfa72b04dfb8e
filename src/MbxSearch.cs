/*
 * Gathers mailbox search criteria through write-only properties, turns them into a string of IMAP
 * SEARCH style keys, and hands that string to the native SearchStart entry point of mailbox.dll.
 * The four-argument SearchMbx builds the string from the current fields and then calls the
 * five-argument overload. That overload packs the mailbox, pattern, result path and paging values
 * into a SearchHelper and returns the native result. Criteria stay in the fields between calls, so
 * a reused instance keeps earlier settings until they are overwritten.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace IMailAPI_NET
{
		//	Wrapper for Post Office Search			
		public class MbxSearch:MarshalByRefObject
		{
		
			/// <summary>
			/// The native call takes the helper by reference and returns a uint, which SearchMbx
			/// casts to int; a result of 0xFFFFFFFF would therefore come back as -1.
			/// </summary>
			[DllImport("mailbox.dll", EntryPoint = "SearchStart")]
			private static extern uint SearchStart(ref SearchHelper sHlp);
			
			/// <summary>
			/// This builder is a field; BuildSearchString empties it first, so each SearchMbx call
			/// sends only the criteria set at that time.
			/// </summary>
			StringBuilder strSearch = new StringBuilder();
			/// <summary>
			/// A string criterion counts as set only when its length is above zero, so an empty
			/// string leaves that key out of the search string.
			/// </summary>
			string strBCC = String.Empty;
			string strBeforeDate = String.Empty;
			string strBody = String.Empty;
			string strCC = String.Empty;
			string strFrom = String.Empty;
			string strHeaderValue = String.Empty;
			string strHeaderText = String.Empty;
			string strOnDate = String.Empty;
			string strSentBefore = String.Empty;
			string strSentSince = String.Empty;
			string strSince = String.Empty;
			string strSenton = String.Empty;
			string strSubject = String.Empty;
			string strText = String.Empty;
			string strTo = String.Empty;
			string CharSet = String.Empty;
			/// <summary>
			/// Each flag adds its bare keyword when true; there is no check between opposing flags,
			/// so Seen and UnSeen can both be emitted.
			/// </summary>
			private bool bAll;
			private bool bAnswered;
			private bool bDeleted;
			private bool bDraft;
			private bool bFlagged;
			private bool bOld;
			private bool bNew;
			private bool bRecent;
			private bool bSeen;
			private bool bUnanswered;
			private bool bUndeleted;
			private bool bUndraft;
			private bool bUnflagged;
			private bool bUnseen;
			/// <summary>
			/// Size limits are emitted only when greater than zero, so zero or a negative value
			/// leaves out LARGER or SMALLER.
			/// </summary>
			private int nLarger;
			private int nSmaller;
		
			public MbxSearch()
			{
			}
		
			// Search Criteria Properties
			public bool ALL 
			{
				// Every property has only a setter, so callers cannot read back what they set, and
				// each value applies to every later search on this instance.
				set { bAll = value; }
			}
		
			public bool Answered 
			{
				set { bAnswered = value; }
			}
		
			public string BCC 
			{
				set { strBCC = value; }
			}
		
			public string Before 
			{
				set { strBeforeDate = value; }
			}
		
			public string Body 
			{
				set { strBody = value; }
			}
		
			public string CC 
			{
				set { strCC = value; }
			}
		
			public bool Deleted 
			{
				set { bDeleted = value; }
			}
		
			public bool Draft 
			{
				set { bDraft = value; }
			}
		
			public bool Flagged 
			{
				set { bFlagged = value; }
			}
		
			public string From 
			{
				set { strFrom = value; }
			}
		
			public string HeaderValue 
			{
				set { strHeaderValue = value; }
			}
		
			public string HeaderText 
			{
				set { strHeaderText = value; }
			}
		
			public int Larger 
			{
				set { nLarger = value; }
			}
		
			public bool New 
			{
				set { bNew = value; }
			}
		
			public bool Old 
			{
				set { bOld = value; }
			}
		
			public string On 
			{
				set { strOnDate = value; }
			}
		
			public bool Recent 
			{
				set { bRecent = value; }
			}
		
			public bool Seen 
			{
				set { bSeen = value; }
			}
		
			public string Sentbefore 
			{
				set { strSentBefore = value; }
			}
		
			public string Senton 
			{
				set { strSenton = value; }
			}
		
			public string SentSince 
			{
				set { strSentSince = value; }
			}
		
			public string Since 
			{
				set { strSince = value; }
			}
		
			public int Smaller 
			{
				set { nSmaller = value; }
			}
		
			public string Subject 
			{
				set { strSubject = value; }
			}
		
			public string Text 
			{
				set { strText = value; }
			}
		
			public string To 
			{
				set { strTo = value; }
			}
		
			public string Charset 
			{
				set { CharSet = value; }
			}

			public bool UnAnswered
			{
				set { bUnanswered = value; }
			}

			public bool UnDeleted 
			{
				set { bUndeleted = value; }
			}

			public bool UnDraft 
			{
				set { bUndraft = value; }
			}

			public bool UnSeen 
			{
				set { bUnseen = value; }
			}
		
			public bool UnFlagged 
			{
				set { bUnflagged = value; }
			}
			
			/// <summary>
			/// Uses the pattern exactly as given and ignores the criteria fields, which lets a
			/// caller pass a ready-made search string.
			/// </summary>
			public int SearchMbx(string strMailbox, string strPattern, string strResultPath, int nMaxResponses,
			int nStartIndex)
			{
				SearchHelper sh = new SearchHelper();
				sh.strMailbox = strMailbox;
				sh.strSearchPattern = strPattern;
				sh.strResultsPath = strResultPath;
				sh.nMaxResponses = nMaxResponses;
				sh.nStartIndex = nStartIndex;
		
				return ((int)SearchStart(ref sh));
			}
		
			public int SearchMbx(string strMailbox, string strResultPath, int nMaxResponses,
			int nStartIndex)
			{
				// The string must be rebuilt here because it is a shared field; building it first
				// makes the pattern match the properties set at this moment.
				BuildSearchString();
				string strPattern = strSearch.ToString();
		
				return SearchMbx(strMailbox, strPattern, strResultPath, nMaxResponses,
						   nStartIndex);
			}
			
			/// <summary>
			/// Keys are appended in a fixed order that does not depend on the order of the property
			/// calls, and each key ends with a space, so the result has a trailing space. For
			/// example, From set to a@b, Larger set to 1000 and UnSeen set to true yield FROM "a@b"
			/// LARGER "1000" UNSEEN with a space after UNSEEN.
			/// </summary>
			private void BuildSearchString()
			{
				strSearch.Length = 0;

				if (bAll)
				{
					strSearch.Append("ALL ");
				}

				if (bAnswered)
				{
					strSearch.Append("ANSWERED ");
				}
			
				if (strBCC.Length > 0)
				{
					// Values are placed between double quotes as given, with no escaping applied.
					strSearch.Append("BCC \"");
					strSearch.Append(strBCC);
					strSearch.Append("\" ");
				}
			
				if (strBeforeDate.Length > 0)
				{
					strSearch.Append("BEFORE \"");
					strSearch.Append(strBeforeDate);
					strSearch.Append("\" ");
				}
			
				if (strBody.Length > 0)
				{
					strSearch.Append("BODY \"");
					strSearch.Append(strBody);
					strSearch.Append("\" ");
				}
			
				if (strCC.Length > 0)
				{
					strSearch.Append("CC \"");
					strSearch.Append(strCC);
					strSearch.Append("\" ");
				}
			
				if (bDeleted)
				{
					strSearch.Append("DELETED ");
				}
			
				if (bDraft)
				{
					strSearch.Append("DRAFT ");
				}
			
				if (bFlagged)
				{
					strSearch.Append("FLAGGED ");
				}
			
				if (strFrom.Length > 0)
				{
					strSearch.Append("FROM \"");
					strSearch.Append(strFrom);
					strSearch.Append("\" ");
				}
			
				// Only the header value decides whether HEADER is emitted; the header text is
				// always quoted after it, so an empty text gives HEADER "X" "".
				if (strHeaderValue.Length > 0)
				{
					strSearch.Append("HEADER \"");
					strSearch.Append(strHeaderValue);
					strSearch.Append("\" \"");
					strSearch.Append(strHeaderText);
					strSearch.Append("\" ");
				}
			
				if (nLarger > 0)
				{
					strSearch.Append("LARGER \"");
					// Append(int) writes the number as decimal digits, and the quotes wrap it like
					// any string value.
					strSearch.Append(nLarger);
					strSearch.Append("\" ");
				}
			
				if (bNew)
				{
					strSearch.Append("NEW ");
				}
			
			
				if (bOld)
				{
					strSearch.Append("OLD ");
				}
			
				if (strOnDate.Length > 0)
				{
					strSearch.Append("ON \"");
					strSearch.Append(strOnDate);
					strSearch.Append("\" ");
				}
			
				if (bRecent)
				{
					strSearch.Append("RECENT ");
				}
			
				if (bSeen)
				{
					strSearch.Append("SEEN ");
				}
			
				if (strSentBefore.Length > 0)
				{
					strSearch.Append("SENTBEFORE \"");
					strSearch.Append(strSentBefore);
					strSearch.Append("\" ");
				}
			
				if (strSenton.Length > 0)
				{
					strSearch.Append("SENTON \"");
					strSearch.Append(strSenton);
					strSearch.Append("\" ");
				}
			
				if (strSentSince.Length > 0)
				{
					strSearch.Append("SENTSINCE \"");
					strSearch.Append(strSentSince);
					strSearch.Append("\" ");
				}
			
				if (strSince.Length > 0)
				{
					strSearch.Append("SINCE \"");
					strSearch.Append(strSince);
					strSearch.Append("\" ");
				}
			
				if (nSmaller > 0)
				{
					strSearch.Append("SMALLER \"");
					strSearch.Append(nSmaller);
					strSearch.Append("\" ");
				}
			
				if (strSubject.Length > 0)
				{
					strSearch.Append("SUBJECT \"");
					strSearch.Append(strSubject);
					strSearch.Append("\" ");
				}
			
				if (strText.Length > 0)
				{
					strSearch.Append("TEXT \"");
					strSearch.Append(strText);
					strSearch.Append("\" ");
				}
			
				if (strTo.Length > 0)
				{
					strSearch.Append("TO \"");
					strSearch.Append(strTo);
					strSearch.Append("\" ");
				}
			
				// The UN-prefixed flags come last, after all string and size criteria.
				if (bUnanswered)
				{
					strSearch.Append("UNANSWERED ");
				}
			
				if (bUndeleted)
				{
					strSearch.Append("UNDELETED ");
				}
			
				if (bUndraft)
				{
					strSearch.Append("UNDRAFT ");
				}
			
				if (bUnflagged)
				{
					strSearch.Append("UNFLAGGED ");
				}
			
				if (bUnseen)
				{
					strSearch.Append("UNSEEN ");
				}
			}
		}
}
