namespace NetLicenses
{
	/* The SimBox packages that a license key can unlock; the value is the key's package id */
	public enum Package
	{
		SimMan3Standard = 1,
		SimMan3Scenario_255 = 255,
		SimMan3Scenario_256 = 256,
		SimMan3Scenario_257 = 257,
		SimMan3Scenario_260 = 260,
		SimMan3Scenario_263 = 263,
		SimMan3Scenario_265 = 265,
		SimMan3Scenario_266 = 266,
		SimMan3Scenario_267 = 267,
		SimMan3Scenario_268 = 268,
		SimMan3Scenario_290 = 290
	}
}
