using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// Class for Anti-Spam Attachment Blocker
	/// </summary>
	public class IMailAB : MarshalByRefObject
	{
		/// <summary>
		/// types of Anti-Spam Attachment Blocker
		/// </summary>
		public enum Types{ Filename, MIME };

		/// <summary>
		/// actions of Anti-Spam Attachment Blocker
		/// </summary>
		public enum Actions{ Strip, Replace };

		/// <summary>
		/// Constructor of class IMailAB
		/// </summary>
		public IMailAB()
		{
			m_bEnable = false;
			m_lType = 0;
			m_lAction = 0;
			m_strContent = string.Empty;
		}

		/// <summary>
		/// Enable a Anti-Spam Attachment Blocker
		/// </summary>
		public bool Enable
		{
			get
			{
				return m_bEnable;
			}
			set
			{
				m_bEnable = value;
			}
		}

		/// <summary>
		/// Type of Anti-Spam Attachment Blocker
		/// 0 - Filename
		/// 1 - MIME
		/// </summary>
		public int Type
		{
			get
			{
				return m_lType;
			}
			set
			{
				m_lType = value;
			}
		}

		/// <summary>
		/// Action to take Anti-Spam Attachment Blocker encounter
		/// 0 - Strip
		/// 1 - Replace
		/// </summary>
		public int Action
		{
			get
			{
				return m_lAction;
			}
			set
			{
				m_lAction = value;
			}
		}

		/// <summary>
		/// Content of Anti-Spam Attachment Blocker
		/// </summary>
		public string Content
		{
			get
			{
				return m_strContent;
			}
			set
			{
				// Content is stored in lowercase, and setting it to null throws.
				m_strContent = value.ToLower();
			}
		}

		/// <summary>
		/// Compare with other Anti-Spam Attachment Blocker
		/// </summary>
		public bool Equals(IMailAB imailAB)
		{
			// Two blockers are equal when Type and Content match; Enable and Action are not
			// compared.
			return m_lType == imailAB.Type && String.Compare(m_strContent, imailAB.Content, true) == 0;
		}

		/// <summary>
		/// protected variable to hold the setting of whether this user is enabled or disabled.
		/// </summary>
		protected bool m_bEnable;

		/// <summary>
		/// protected variable to hold the setting of type of Anti-Spam Attachment Blocker
		/// </summary>
		protected int m_lType;

		/// <summary>
		/// protected variable to hold the setting of action of Anti-Spam Attachment Blocker
		/// </summary>
		protected int m_lAction;

		/// <summary>
		/// protected variable to hold the setting of content of Anti-Spam Attachment Blocker
		/// </summary>
		protected string m_strContent;
	}
}
