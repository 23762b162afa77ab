/*
 * Shared enumerations: taxation mode, payment capture state, tender matching, transaction kinds,
 * and a bit-flag set of configured areas.
 */
using System;

namespace ValleRio
{
    public enum TaxationSystem 
    {
        Unknown,

        TaxExclusive,

        TaxInclusive,
    }
    public enum CaptureStates
    {
        AuthorizedAndCaptured,
        AuthorizedOnly
    }

    public enum TenderMatchMethod
    {
        ByID = 0,
        ByCode = 1
    }

    public enum TXNType
    {
        None = 0,
        Sale = 1,
        WorkOrder = 2,
        Quote = 3,
        BackOrder = 4,
        Refund = 5,
    }
    /// <summary>
    /// Values are powers of two so they combine with bitwise OR, and zero means nothing is
    /// configured.
    /// </summary>
    [Flags]
    internal enum ConfiguredItems { 
        NotConfigured=0,
        ConfiguredTransaction=1,
        ConfiguredTenders=2,
        ConfiguredItems=4
    }
}
