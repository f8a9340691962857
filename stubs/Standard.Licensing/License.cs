// Stand-in for Standard.Licensing (not served here): the licence read from its XML form (<License> with Id, Type, Quantity, Expiration, Customer, ProductFeatures, Signature).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing
{
    /// <summary>Kind of licence; the numeric values travel as JSON (Trial = 1, Standard = 2).</summary>
    public enum LicenseType
    {
        Trial = 1,
        Standard = 2
    }

    /// <summary>The licensee as written in the &lt;Customer&gt; element.</summary>
    public class Customer
    {
        public string Name { get; }
        public string Company { get; }
        public string Email { get; }

        internal Customer(XElement element)
        {
            Name = element?.Element("Name")?.Value;
            Company = element?.Element("Company")?.Value;
            Email = element?.Element("Email")?.Value;
        }
    }

    /// <summary>Name/value pairs of an element such as &lt;ProductFeatures&gt; (&lt;Feature name="…"&gt;value&lt;/Feature&gt;).</summary>
    public class LicenseAttributes
    {
        private readonly XElement _element;

        internal LicenseAttributes(XElement element)
        {
            _element = element;
        }

        public IDictionary<string, string> GetAll()
        {
            var all = new Dictionary<string, string>();
            if (_element == null)
                return all;
            foreach (var feature in _element.Elements("Feature"))
            {
                var name = feature.Attribute("name")?.Value;
                if (name != null)
                    all[name] = feature.Value;
            }
            return all;
        }
    }

    /// <summary>A licence loaded from XML; it can only be read and verified, not created or signed.</summary>
    public class License
    {
        private readonly XElement _xml;

        private License(XElement xml)
        {
            _xml = xml;
            Id = Text("Id") is string id ? Guid.Parse(id) : Guid.Empty;
            Type = Text("Type") is string type ? Enum.Parse<LicenseType>(type, false) : LicenseType.Trial;
            Quantity = Text("Quantity") is string quantity ? int.Parse(quantity, CultureInfo.InvariantCulture) : 0;
            // RFC1123 text in UTC; converted to local time like any DateTime.Parse with AssumeUniversal.
            Expiration = Text("Expiration") is string expiration
                ? DateTime.Parse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal)
                : DateTime.MaxValue;
            Customer = new Customer(xml.Element("Customer"));
            ProductFeatures = new LicenseAttributes(xml.Element("ProductFeatures"));
        }

        public Guid Id { get; }
        public LicenseType Type { get; }
        public int Quantity { get; }
        public DateTime Expiration { get; }
        public Customer Customer { get; }
        public LicenseAttributes ProductFeatures { get; }

        /// <summary>Reads a licence from its XML text; malformed XML or values throw.</summary>
        public static License Load(string xmlString)
        {
            return new License(XElement.Parse(xmlString, LoadOptions.None));
        }

        private string Text(string name)
        {
            var element = _xml.Element(name);
            return element == null || string.IsNullOrEmpty(element.Value) ? null : element.Value;
        }

        /// <summary>
        /// True if &lt;Signature&gt; (base64, DER-encoded ECDSA over SHA-512) matches the UTF-8 bytes of the unformatted
        /// &lt;License&gt; element without its &lt;Signature&gt; child, for the given base64 SubjectPublicKeyInfo key.
        /// Any problem (missing signature, bad base64, bad key) counts as not verified.
        /// </summary>
        internal bool VerifySignature(string publicKey)
        {
            try
            {
                var signatureText = _xml.Element("Signature")?.Value;
                if (string.IsNullOrEmpty(signatureText))
                    return false;

                var unsigned = new XElement(_xml);
                unsigned.Elements("Signature").Remove();
                var data = Encoding.UTF8.GetBytes(unsigned.ToString(SaveOptions.DisableFormatting));

                using var ecdsa = ECDsa.Create();
                ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return ecdsa.VerifyData(data, Convert.FromBase64String(signatureText),
                    HashAlgorithmName.SHA512, DSASignatureFormat.Rfc3279DerSequence);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
