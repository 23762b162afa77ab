/*
 * Checks two readers of ElriRiaWebOrder. LoadTableXML is fed a temp file that is deleted
 * afterwards, whether or not the asserts pass. SettingInt is fed through the static
 * GWOGlobal.settings, which the test sets and then clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ValleRio.Tests
{
    public class ElriRiaWebOrderTests
    {
        [Fact]
        public void LoadTableXML_ReadsThePropertiesAndSkipsComments()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<TABLES><PROPERTIES><!-- store --><PROPERTY NAME=\"StoreID\">12</PROPERTY>"
                + "<PROPERTY NAME=\"Mail\"><LABEL>Mail</LABEL><VALUE>on</VALUE></PROPERTY></PROPERTIES></TABLES>");
            try
            {
                ElriRiaWebOrder order = new ElriRiaWebOrder();
                order.LoadTableXML(path);

                // The XML names the property "StoreID" but it is read back as "storeid", so the
                // lookup ignores case.
                Assert.Equal("12", order.tableXmlProperties["storeid"]);
                // A property written as LABEL and VALUE children yields the VALUE text, not the
                // label.
                Assert.Equal("on", order.tableXmlProperties["Mail"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SettingInt_ReadsNumbersBeyondTheShortRange()
        {
            // GWOGlobal.settings is static and shared by every test, so it is reset to null in the
            // finally. The value 40000 is above the short maximum of 32767, so it would not
            // survive a 16-bit parse.
            GWOGlobal.settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "DefaultTransactionType", "40000" } };
            try
            {
                Assert.Equal(40000, new ElriRiaWebOrder().SettingInt("DefaultTransactionType"));
            }
            finally
            {
                GWOGlobal.settings = null;
            }
        }
    }
}
