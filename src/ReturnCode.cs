namespace NetLicenses
{
	/* The result of adding a license key, see Licenses.returnCodeToString */
	public enum ReturnCode
	{
		Ok,
		KeyInUse,
		Expiration,
		Host,
		Program,
		Server,
		UnknownMacro,
		SignatureBad,
		Unreachable,
		Rejected
	}
}
