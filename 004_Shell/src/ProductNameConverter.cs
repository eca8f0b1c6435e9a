/*
 * Turns a license type, a license mode and a flag word from a WPF multi-binding into a product
 * display name. Most types give the branded product name plus a type-specific suffix, while the
 * two cloud runtime types use the cloud product name instead. Pro, Pro20 and ProDemo choose
 * between two suffixes depending on whether the license counts as restricted.
 */
using System;
using Devices;

internal sealed class ProductNameConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] e, System.Type t, object x, System.Globalization.CultureInfo @as)
    {
        // Fewer than three values, or values that are not exactly a LicenseType, an int and a
        // uint, give an empty string; a boxed int in the third slot fails the uint test.
        if (e.Length < 3 || !(e[0] is LicenseType licenseType) || !(e[1] is int licenseMode) || !(e[2] is uint licenseFlags)) {
            return string.Empty;
        }
        string productName = BrandingResources.AppResources.ProductDisplayName;
        string cloudProductName = BrandingResources.AppResources.CloudProductDisplayName;
        // Restricted means mode 3 with the flag bit of value 2 clear: flags 5 give 5 & 2 = 0,
        // which is restricted, while flags 6 give 2, which is not; any other mode is never
        // restricted.
        bool isRestricted = licenseMode == 3 && (licenseFlags & 2u) != 2u;
        switch (licenseType) {
            case LicenseType.Pro:
                if (!isRestricted) {
                    return productName + StringDecoder.GetString(1375947815);
                }
                return productName + StringDecoder.GetString(1375947818);
            case LicenseType.Pro20:
                if (!isRestricted) {
                    return productName + StringDecoder.GetString(1375947837);
                }
                return productName + StringDecoder.GetString(1375947981);
            case LicenseType.ProR:
                return productName + StringDecoder.GetString(1375947993);
            case LicenseType.Free:
                return productName + StringDecoder.GetString(1375948023);
            case LicenseType.Basic:
                return productName + StringDecoder.GetString(1375948027);
            case LicenseType.BasicDemo:
                return productName + StringDecoder.GetString(1375947916);
            case LicenseType.ProDemo:
                if (!isRestricted) {
                    return productName + StringDecoder.GetString(1375947930);
                }
                return productName + StringDecoder.GetString(1375947946);
            case LicenseType.Expired:
                return productName + StringDecoder.GetString(1375947590);
            case LicenseType.WrongOEM:
                return productName + StringDecoder.GetString(1375947593);
            case LicenseType.UniQloudRuntime:
                return cloudProductName + StringDecoder.GetString(1375947624);
            case LicenseType.UniQloudRuntimeDemo:
                return cloudProductName + StringDecoder.GetString(1375947643);
            // Unlisted license types get a fixed string with no product name in front.
            default:
                return StringDecoder.GetString(1375932615);
        }
    }

    public object[] ConvertBack(object e, System.Type[] t, object x, System.Globalization.CultureInfo @as)
    {
        throw new System.NotSupportedException();
    }
}
