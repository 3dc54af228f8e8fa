/*
 * Builds a payment link. It writes invoice, letter or statement details as a compact XML fragment,
 * encrypts that XML with a StringCipher, and appends the ciphertext to the landing-page URL read
 * from Configuration. The format argument picks the root element, and only the invoice root also
 * carries the invoice number.
 */
using System;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Sage.cryptography;
using Sage.Intergration.SagePay.Payments;

namespace Sage.Expressions.Line50
{
    [FunctionLibrary]
    [ComVisible(false)]
    public class PayNow
    {
        public static string CreateSagePayButton(string sSagePayVendorId, string sCustomerRef, long invoiceNumber, double amount, DateTime date, string currency, string format,string companyID)
        {
            Configuration config = new Configuration();

            string url = config.ServerInfo.SagePayLandingPage;

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

            xmlTextWriter.Formatting = Formatting.None;

           
            // The format is lower-cased before matching, so "Invoice" and "INVOICE" both select
            // the invoice branch. The three branches differ only in the root element's name and in
            // the extra InvNo child.
            switch (format.ToLower())
            {
                case "invoice":
                    xmlTextWriter.WriteStartElement("Invoice");
                    xmlTextWriter.WriteElementString("InvNo", invoiceNumber.ToString());
                    break;
                case "letter":
                    xmlTextWriter.WriteStartElement("Letter");
                    break;
                case "statement":
                    xmlTextWriter.WriteStartElement("Statement");
                    break;
                default:
                    break;
            }

            xmlTextWriter.WriteElementString("Vendor", sSagePayVendorId);
            xmlTextWriter.WriteElementString("CustRef", sCustomerRef);
            // Amount is fixed to two decimals, so 12.5 becomes "12.50". This line and the date on
            // the next one are formatted with the current culture's separators and date pattern.
            xmlTextWriter.WriteElementString("Amount", amount.ToString("0.00"));
            xmlTextWriter.WriteElementString("Date", date.ToShortDateString());
            xmlTextWriter.WriteElementString("Currency", currency);
            xmlTextWriter.WriteElementString("Company", companyID);

            // Closes the root element opened in the switch. Close then flushes the writer, so
            // stringWriter holds the complete XML before it is encrypted.
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.Close();

            StringCipher cipher = new StringCipher();
            cipher.KeyFromHex = "3DA13796023B507366B965F2E0B76C0479BCF308AA001200E48A21DD24557AAA";
            cipher.IV = "E6207461E6FBB123C752C8ED1AF529C4";



            // The ciphertext is appended to the configured URL with no separator or parameter
            // name, so the configured page address must end exactly where the payload begins.
            url += cipher.Encrypt(stringWriter.ToString());
            
            return url;
        }
    }
}
