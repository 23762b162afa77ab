using System;

namespace ValleRio
{
    /// <summary>
    /// Representation of a specific web order status
    /// </summary>
    public class WebOrder
    {
        /// <summary>
        /// String properties have no initializer, so they stay null until set, unlike posItem's
        /// empty-string defaults.
        /// </summary>
        public string orderNumber { get; set; }
        public DateTime orderDate { get; set; }
        public string customerName { get; set; }
        public string xml { get; set; }
        public string status { get; set; }
        public string sourceDomain { get; set; }
        public Int64 ID { get; set; }
    }

}
