/*
 * Four named statuses, each pinned to an explicit integer value.
 */
namespace ValleRio
{
    public enum ExchangeStatusEnum
    {
        /// <summary>
        /// Zero is the enum default, so an unset status reads as Unprocessed.
        /// </summary>
        Unprocessed = 0,
        Processed = 1,
        Refunded = 2,
        Canceled = 3
    }
}
