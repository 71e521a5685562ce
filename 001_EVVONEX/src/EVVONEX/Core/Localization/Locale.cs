/*
 * Lists five locales: English, French, Italian, German and Spanish.
 */
namespace EVVONEX.Core.Localization{
  public enum Locale{
    English, French, Italian, German, Spanish
  };
}
