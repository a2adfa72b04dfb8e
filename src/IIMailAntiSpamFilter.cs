/*
 * Contract for one domain's anti-spam filter settings, with a write-only domain name and Load and
 * Save returning success.
 */
namespace IMailAPI_NET
{
	/// <summary>
	/// Interface class for anti-spam filters.
	/// </summary>
	public interface IIMailAntiSpamFilter
	{
		int OnMatchAction
		{
			get;
			set;
		}

		bool EnableModifySubject
		{
			get;
			set;
		}

		string Subject
		{
			get;
			set;
		}

        string Recipient
        {
            get;
            set;
        }

        string DomainName { set; }
		
        bool Load();
		bool Save();

	}

}
