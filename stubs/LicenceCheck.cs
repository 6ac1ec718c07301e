// Stand-in for the licence check (the key format and the signing key, which the project does
// not hold): it refuses every key.
internal partial class Module1
{
	internal static unsafe ZaltefenLicense* APConnectionControllerValidateAndReturnLicense(sbyte* key)
	{
		return null;
	}
}
