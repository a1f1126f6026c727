/*
 * Holds the three fixed texts that describe a long-running wizard step: a sub header, a longer
 * description and a short name. The values are checked once in the constructor and then only read,
 * so an instance never changes after it is built.
 */
using System;

namespace LicenseWizard
{
    public class LongAction
    {
        readonly string m_SubHeader;
        readonly string m_Description;
        readonly string m_ShortName;

        /// <summary>
        /// The checks run in parameter order, so when several arguments are null or empty, the
        /// subHeader one is the one reported.
        /// </summary>
        public LongAction(string subHeader, string description, string shortName)
        {
            if (string.IsNullOrEmpty(subHeader))
            {
                throw new ArgumentException("Sub header must not be empty", nameof(subHeader));
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentException("Description must not be empty", nameof(description));
            }

            if (string.IsNullOrEmpty(shortName))
            {
                throw new ArgumentException("Short name must not be empty", nameof(shortName));
            }

            m_SubHeader = subHeader;
            m_Description = description;
            m_ShortName = shortName;
        }

        public string SubHeader
        {
            get { return m_SubHeader; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string ShortName
        {
            get { return m_ShortName; }
        }
    }
}
