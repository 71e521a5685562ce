/*
 * Screen positions for ads, with explicit codes 0 to 6, and a native ad type with one value.
 */
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5,
        Center = 6
    }

    public enum NativeAdType
    {
        CustomTemplate,
    }
}
