/*
 * Holds shared values for the extension: a tag for encrypted values, a highest API version, a
 * lookup request name and two XML attribute names for item filters.
 */
using System;
using System.Windows;
using RetailHero.POS;
namespace ValleRio
{
    // Constants that will be used within the extension
    abstract class Consts
    {
        protected Consts()
        {
        }

        internal static String TAG_ENCRYPTED    = "ENCRYPTED:";
        internal static int API_MAX_VERSION     = 2;
        internal String REQUEST_LOOKUP          = "lookup";
        public const string XML_ATTRIB_FILTERVALUE = "itemfiltervalue";
        public const string XML_ATTRIB_FILTERFIELD = "itemfilterfield";

    }
}
