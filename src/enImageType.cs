namespace IMailAPI_NET
{
	/// <summary>
	/// Image types of the anti-spam engine's premium filter.
	/// </summary>
	public enum enImageType
	{
		kGIFType,
		kJPGType,
		kJPEGType
	}
}
