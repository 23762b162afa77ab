/*
 * Builds web order XML for the tests and encrypts card fields so that GWOBase can decrypt them
 * with the order's reference number. Order wraps the bill and ship addresses from Address and
 * fills in comments, two items, a gift tender and an authorized card tender with its transaction
 * data. Its parameters let a test drop or change one part at a time.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ValleRio.Tests
{
    // Builds web order XML as the shop sends it, with card data encrypted the way GWOBase decrypts it
    internal static class OrderXml
    {
        public const string Reference = "2026ES-100042";

        public static string Encrypt(string text, string key = Reference)
        {
            using (Aes aes = Aes.Create())
            {
                // The key is the ASCII text padded with NUL bytes to 24 bytes, which makes this
                // AES-192. Reference has 13 characters and gets 11 NULs.
                aes.Key = Encoding.ASCII.GetBytes(key.PadRight(24, '\0'));
                aes.IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER__");
                // Zero padding fills the last 16-byte block with zero bytes. "12/27" is 5 bytes,
                // so it encrypts to 16 bytes, which is 24 base64 characters.
                aes.Padding = PaddingMode.Zeros;
                byte[] plain = Encoding.ASCII.GetBytes(text);
                using (MemoryStream ms = new MemoryStream())
                {
                    // The CryptoStream must be disposed before ToArray so that its final block is
                    // written. Disposing it also closes the MemoryStream, but ToArray still works
                    // on a closed MemoryStream.
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cs.Write(plain, 0, plain.Length);
                    // The ENCRYPTED: prefix marks a field as encrypted, which is why the
                    // not-base64 test keeps the prefix and corrupts only the rest.
                    return "ENCRYPTED:" + Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// The email can be overridden so that a ship address can differ from the billing one only
        /// in case.
        /// </summary>
        public static string Address(string type, string first, string city, string email = "jane@example.com") =>
            $@"<AddressInfo type=""{type}"" userlocalfield=""AccountNumber"" userremotefield=""Account"">
                 <Name><First>{first}</First><Last>Doe</Last></Name><Company>Doe Ltd</Company>
                 <Address1>1 High St</Address1><Address2>Flat 2</Address2><City>{city}</City><State>CA</State>
                 <Zip>90210</Zip><Country>US</Country><Phone>555-0100</Phone><Email>{email}</Email><Account>web-00000007</Account>
               </AddressInfo>";

        /// <summary>
        /// By default the options set the tax service and HQ edition. A null shipping adds a ship
        /// address for John in Shelbyville, while "" leaves it out. Api version 2 is accepted, a
        /// null cardNumber gets an encrypted card number, and postprocessing "1" marks the card as
        /// authorized only.
        /// </summary>
        public static string Order(string options = @"<Option name=""taxmodule"">NSCByProvider</Option><Option name=""Edition"">RMHHQ</Option>",
            string shipping = null, string apiVersion = "2", string cardNumber = null, string postProcessing = "1")
        {
            string transactionData = Encrypt("<root><AuthCode>XYZ</AuthCode><TransId>T-9</TransId></root>");
            // The CreditCard and its TransactionData are linked by the shared itemfiltervalue cc1.
            // The two tenders, 30.00 and 5.00, add up to the 35.00 total.
            return $@"<Order id=""Web{Reference}"" domain=""shop.example"" amazonorderid=""AMZ-1"">
                <NumericTime>1700000000</NumericTime>
                <Options>{options}</Options>
                {Address("bill", "Jane", "Springfield")}
                {shipping ?? Address("ship", "John", "Shelbyville")}
                <Comments WindowTitle=""Comments from Customer"">Leave at the door</Comments>
                <Comments WindowTitle=""Gift Message"">Happy birthday</Comments>
                <Comments WindowTitle=""Note"">x</Comments>
                <Item taxid=""3""><Id>101</Id><Code>ABC-1</Code><Description>Widget</Description><Unit-Price>12.50</Unit-Price>
                  <Unit-Tax>1.00</Unit-Tax><Quantity>2</Quantity><Taxable>yes</Taxable><DiscountCode>SPRING</DiscountCode></Item>
                <Item><Id>102</Id><Code>ABC-2</Code><Description>Gadget</Description><Unit-Price>5</Unit-Price>
                  <Unit-Tax>0</Unit-Tax><Quantity>1</Quantity><Taxable>NO</Taxable></Item>
                <Tender id=""8"" code=""gift"" cardnumber=""GC-123"">5.00</Tender>
                <CreditCard tenderid=""5"" code=""visa"" amount=""30.00"" itemfiltervalue=""cc1"" cardnumber=""{cardNumber ?? Encrypt("4111111111111111")}""
                  expiration=""{Encrypt("12/27")}"" cclastdigits=""1111"" cctype=""visa""/>
                <TransactionData itemfiltervalue=""cc1"" pluginid=""7"" apiversion=""{apiVersion}"" postprocessing=""{postProcessing}"">{transactionData}</TransactionData>
                <Total><Line type=""total"">35.00</Line><Line type=""tax"">2.50</Line><Line type=""shipping"">4.95</Line></Total>
                <Shipping>UPS Ground</Shipping>
              </Order>";
        }
    }
}
