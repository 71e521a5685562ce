/*
 * Three consent states: unknown, accepted or denied.
 */
namespace GoogleMobileAds.Api.Mediation.Vungle
{
   public enum VungleConsent
   {
      UNKNOWN,
      ACCEPTED,
      DENIED
   };
}
