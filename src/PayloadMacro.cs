namespace NetLicenses
{
	/* The payload (patient simulator) that a license key is for */
	public enum PayloadMacro
	{
		None = 0,
		Adult = 1,
		Child = 2,
		Infant = 3
	}
}
