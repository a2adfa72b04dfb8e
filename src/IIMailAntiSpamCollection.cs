namespace IMailAPI_NET
{
	/// <summary>
	/// Interface class for anti-spam exception and url black list collection.
	/// </summary>
	public interface IIMailAntiSpamCollection
	{
		/// <summary>
		/// Common shape of the anti-spam collections: load, save and clear a file-backed list for a
		/// domain.
		/// </summary>
		int Count {get;}
        
		bool Load();
		bool Save();
		bool Clear();

        string FilePath { get; }
        string DomainName { set; }
		
	}

}
