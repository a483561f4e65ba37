// Stand-in for the vendor's licence validation, which is not part of this source. It refuses
// every owner and key, so Barcode2D stays unlicensed: Save throws and nothing is drawn.
namespace Neodynamic.CF.Barcode2D
{
	internal static class AssemblyLicense
	{
		internal static bool ValidateComponentLicense(string value, string licenseData)
		{
			return false;
		}
	}
}
