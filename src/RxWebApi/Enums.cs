/*
 * Enumerations for the API's production level, per-company feature switches and page type.
 */
using System;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Determines the demo or production level of the API
    /// </summary>
    public enum ApiProductionLevel
    {
        Production = 0,
        Staging = 1,
        Debug = 2
    }

    /// <summary>
    /// Each feature has its own bit, so a mask holds several at once: RxTransfer plus AutoRefill is
    /// 0x5, and None (0) sets no bit.
    /// </summary>
    [Flags]
    public enum FeatureMask
    {
        None                = 0x0,
        RxTransfer          = 0x1,
        RxAccount           = 0x2,
        AutoRefill          = 0x4,
        RefillPickupTime    = 0x8,
        Grocery             = 0x10,
        Offers              = 0x20,
        HomeDelivery        = 0x40,
        DisableWebUI        = 0x80
    }

    public enum PageType
    {
        Mobile      = 0,
        WebDesktop  = 1,
        WebMobile   = 2,
        MobileSmall = 3
    }
}
