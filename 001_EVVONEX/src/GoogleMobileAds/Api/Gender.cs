/*
 * Gender values with explicit codes: unknown 0, male 1, female 2.
 */
namespace GoogleMobileAds.Api
{
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }
}
