using System;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace IMailAPI_NET
{
	/// <summary>
	/// class RuleElement can help generate a rule.dat element 
	/// </summary>
	public class RuleElement : MarshalByRefObject
	{
		/// <summary>
		/// Constructor of RuleElement
		/// </summary>
		public RuleElement()
		{
			// intialize variables
			strExtFile		= string.Empty;
			strSearchText	= string.Empty;

			// All flags start false, so a new element prints as "Does not contain" or "!~".
			bIsAnd			= bIsOr			= bExtFile		= false;
			bFrom			= bSubject		= bBody			= bHeader		= bSender		= bTo		= bCC			= false;
			bMatchCase		= bContains		= bNot			= bSearchText	= false;
		}

		/// <summary>
		/// Return a readable string for this object.
		/// </summary>
		public string ToDisplayString()
		{
			//Return readable string
			StringBuilder sbBuf = new StringBuilder();

			// The AND and OR connectors return only the keyword and ignore every other flag.
			if (bIsAnd)
				return " And ";
			if (bIsOr)
				return " or ";
			if (bFrom)
				sbBuf.Append("From ");
			if (bSubject)
				sbBuf.Append("Subject ");
			if (bSender)
				sbBuf.Append("Sender ");
			if (bHeader)
				sbBuf.Append("Header ");
			if (bBody)
				sbBuf.Append("Body ");
			if (bTo)
				sbBuf.Append("To ");
			if (bCC)
				sbBuf.Append("CC ");
			// Contains and MatchCase together pick one of four operators; the last branch always
			// matches when the others do not.
			if (bMatchCase && bContains)
				sbBuf.Append("Contains (CS) ");
			else if (bMatchCase && !bContains)
				sbBuf.Append("Does not contain (CS) ");
			else if (!bMatchCase && bContains)
				sbBuf.Append("Contains ");
			else if (!bMatchCase && !bContains)
				sbBuf.Append("Does not contain ");
			if (bExtFile)
			{
				sbBuf.Append("External File ");
				sbBuf.Append(strExtFile);
			}
			if (bSearchText)
			{
				sbBuf.Append(" " + strSearchText);
			}

			return sbBuf.ToString();
		}

		/// <summary>
		/// Return a compile-ready string format for Rule.dat
		/// </summary>
		public override string ToString()
		{
			// The format is location letter, operator, then either ":" with a file or the text,
			// for example a case-insensitive subject search for "win" gives "S~win". bNot is never
			// written.
			StringBuilder sbBuf = new StringBuilder();
			if (bIsAnd)
				return "!AND!";
			if (bIsOr)
				return "!OR!";
			if (bFrom)
				sbBuf.Append('F');
			if (bSubject)
				sbBuf.Append('S');
			if (bSender)
				sbBuf.Append('N');
			if (bHeader)
				sbBuf.Append('H');
			if (bBody)
				sbBuf.Append('B');
			if (bTo)
				sbBuf.Append('T');
			if (bCC)
				sbBuf.Append('C');
			if (bMatchCase && bContains)
				sbBuf.Append("=");
			else if (bMatchCase && !bContains)
				sbBuf.Append("!=");
			else if (!bMatchCase && bContains)
				sbBuf.Append("~");
			else if (!bMatchCase && !bContains)
				sbBuf.Append("!~");
			if (bExtFile)
			{
				sbBuf.Append(':');
				sbBuf.Append(strExtFile);
			}
			if (bSearchText)
			{
				sbBuf.Append(strSearchText);
			}

			return sbBuf.ToString();
		}

		/// <summary>
		/// Equivalent to !AND! keyword
		/// </summary>
		public bool AND
		{
			get
			{
				return bIsAnd;
			}
			set
			{
				//if boolean with true as value, and keyword is true, so or has to be false
				if (value)
				{
					bIsAnd = value;
					bIsOr = false;
				}
				else
				{
					bIsAnd = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to !OR! keyword
		/// </summary>
		public bool OR
		{
			get
			{
				return bIsOr;
			}
			set
			{
				//if boolean with true as value, and keyword is true, so and has to be false
				if (value)
				{
					bIsOr = value;
					bIsAnd = false;
				}
				else
				{
					bIsOr = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to F keyword
		/// </summary>
		public bool From
		{
			get
			{
				return bFrom;
			}
			// Only one search location can be set at a time, so setting one to true clears all the
			// others.
			set
			{
				//if boolean with true as value, like From keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = value;
					bTo = false;
					bSubject = false;
					bHeader = false;
					bBody = false;
					bSender = false;
				}
				else
				{
					bFrom = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to T keyword
		/// </summary>
		public bool To
		{
			get
			{
				return bTo;
			}
			set
			{
				//if boolean with true as value, like To keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = false;
					bTo = value;
					bSubject = false;
					bHeader = false;
					bBody = false;
					bSender = false;
				}
				else
				{
					bTo = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to S keyword
		/// </summary>
		public bool Subject
		{
			get
			{
				return bSubject;
			}
			set
			{
				//if boolean with true as value, like Subject keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = false;
					bTo = false;
					bSubject = value;
					bHeader = false;
					bBody = false;
					bSender = false;
				}
				else
				{
					bSubject = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to H keyword
		/// </summary>
		public bool Header
		{
			get
			{
				return bHeader;
			}
			set
			{
				//if boolean with true as value, like Header keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = false;
					bTo = false;
					bSubject = false;
					bHeader = value;
					bBody = false;
					bSender = false;
				}
				else
				{
					bHeader = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to N keyword
		/// </summary>
		public bool Sender
		{
			get
			{
				return bSender;
			}
			set
			{
				//if boolean with true as value, like Sender keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = false;
					bTo = false;
					bSubject = false;
					bHeader = false;
					bBody = false;
					bSender = value;
				}
				else
				{
					bSender = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to C keyword
		/// </summary>
		public bool CC
		{
			get
			{
				return bCC;
			}
			set
			{
				//if boolean with true as value, like CC keyword is true, all other has to be false.
				if (value)
				{
					bCC = value;
					bFrom = false;
					bTo = false;
					bSubject = false;
					bHeader = false;
					bBody = false;
					bSender = false;
				}
				else
				{
					bCC = value;
				}
			}
		}

		/// <summary>
		/// Equivalent to B keyword
		/// </summary>
		public bool Body
		{
			get
			{
				return bBody;
			}
			set
			{
				//if boolean with true as value, like Body keyword is true, all other has to be false.
				if (value)
				{
					bCC = false;
					bFrom = false;
					bTo = false;
					bSubject = false;
					bHeader = false;
					bBody = value;
					bSender = false;
				}
				else
				{
					bBody = value;
				}
			}
		}

		/// <summary>
		/// Default is not case sensitive.
		/// True is case sensitive.
		/// </summary>
		public bool MatchCase
		{
			get
			{
				return bMatchCase;
			}
			set
			{
				bMatchCase = value;
			}
		}

		/// <summary>
		/// False is does not contain.
		/// True is contains.
		/// </summary>
		public bool Contains
		{
			get
			{
				return bContains;
			}
			set
			{
				bContains = value;
			}
		}

		/// <summary>
		/// Reverse a boolean value of the element.
		/// </summary>
		public bool Not
		{
			get
			{
				return bNot;
			}
			set
			{
				bNot = value;
			}
		}


		/// <summary>
		/// Get and Set a filename to external file
		/// </summary>
		public string ExtFile
		{
			get
			{
				return strExtFile;
			}
			set
			{
				strExtFile = value;
				// Setting a file name always turns on the external-file flag, even when the name
				// is empty.
				bExtFile = true;
			}
		}

		/// <summary>
		/// Get or Set whether it has an external file associated with the rule.
		/// </summary>
		public bool IsExtFile
		{
			get
			{
				return bExtFile;
			}
			set
			{
				bExtFile = value;
			}
		}

		/// <summary>
		/// Return the character keyword for search location, that is the location to search for texts.
		/// </summary>
		public string SearchLocation
		{
			get
			{
				if ( bFrom )
					return "F";
				else if ( bSubject )
					return "S";
				else if ( bSender )
					return "N";
				else if ( bTo )
					return "T";
				else if ( bCC )
					return "C";
				else if ( bBody )
					return "B";
				else if ( bHeader )
					return "H";
				else
					return "";
			}
		}

		/// <summary>
		/// Return the search text.
		/// </summary>
		public string SearchText
		{
			get
			{
				return strSearchText;
			}
			set
			{
				//Extract Search Text
				if (value.Length > 0)
				{
					// A leading ':' marks an external file. Only its first line becomes the search
					// text, and bSearchText is cleared, so ToString writes only the file.
					if (value[0] == ':')
					{
						strExtFile = value.Substring(1);
						bExtFile = true;
						bSearchText = false;

						//This is an external file since it starts with a :
						//Open the file and set strSearchText to the text found
						try
						{
							StreamReader sr = System.IO.File.OpenText(strExtFile);
							string str;
							if ((str = sr.ReadLine()) != null)
								strSearchText = str;

							sr.Close();
						}
						catch
						{
							// An unreadable file leaves the search text empty but keeps the file
							// name and flag.
							strSearchText = string.Empty;
						}
					}
					else
					{
						// Plain text clears any external file, so the element uses only one of the
						// two sources.
						bExtFile = false;
						strExtFile = "";
						strSearchText = value;
						bSearchText = true;
					}
				}
			}
		}

		private bool bIsAnd;
		private bool bIsOr;
		private bool bExtFile;
		private string strExtFile;
		private bool bFrom;
		private bool bSubject;
		private bool bBody;
		private bool bHeader;
		private bool bSender;
		private bool bTo;
		private bool bCC;
		private bool bMatchCase;
		private bool bContains;
		private bool bNot;
		private bool bSearchText;
		private string strSearchText;
	}
}
