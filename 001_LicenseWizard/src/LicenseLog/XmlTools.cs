/*
 * Extension helpers that read optional attributes as DateTime? or uint?. They return null instead
 * of throwing when the element or attribute is absent, its text is empty, or the text fails to
 * parse. The element overloads look up the attribute by name and then delegate to the attribute
 * overloads.
 */
using System;
using System.Xml.Linq;

namespace LicenseWizard.LicenseLog
{
    public static class XmlTools
    {
        public static DateTime? TryGetDateTime(this XAttribute att)
        {
            if (att == null || string.IsNullOrEmpty(att.Value)) return null;
            // DateTime.TryParse follows the current culture's date formats, so the same text can
            // parse differently on machines configured differently.
            if (DateTime.TryParse(att.Value, out DateTime expirationDate))
            {
                return expirationDate;
            }

            return null;
        }

        public static DateTime? TryGetDateTimeUtc(this XAttribute att)
        {
            var res = TryGetDateTime(att);
            if (res == null) return null;
            // Text without an offset parses with Unspecified kind, and ToUniversalTime then treats
            // it as local time.
            return res.Value.ToUniversalTime();
        }


        public static uint? TryGetUInt(this XAttribute att)
        {
            if (att == null || string.IsNullOrEmpty(att.Value)) return null;
            // Text such as -1, or any number above 4294967295, fails to parse and gives null.
            if (uint.TryParse(att.Value, out uint uintValue))
            {
                return uintValue;
            }

            return null;
        }

        public static DateTime? TryGetDateTime(this XElement elem, string attName)
        {
            if (elem == null) return null;
            var att = elem.Attribute(attName);
            if (att == null) return null;
            return att.TryGetDateTime();
        }

        public static DateTime? TryGetDateTimeUtc(this XElement elem, string attName)
        {
            var res = TryGetDateTime(elem, attName);
            if (res == null) return null;
            return res.Value.ToUniversalTime();
        }


        public static uint? TryGetUInt(this XElement elem, string attName)
        {
            if (elem == null) return null;
            var att = elem.Attribute(attName);
            if (att == null) return null;
            return att.TryGetUInt();
        }
    }
}
