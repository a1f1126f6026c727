/*
 * Reads a license log XML document into LicenseEntry objects, and merges flat LicenseVm rows into
 * a result list where container-only product codes are grouped. ReadLicenseEntries treats the
 * first root element as the container, reads its Serial and MinimumWizard attributes, then builds
 * one entry per Product child that has a parseable Code, stamping each with the container serial.
 * MergeEntries drops codes ending in 1 and copies the rest. It groups container-only codes by
 * identical identifying fields, so each 1010 entry ends up carrying the count entries of its
 * group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

namespace LicenseWizard.LicenseLog
{
  public class FileReader
  {
    /// <summary>
    /// Attribute lookups turn these strings into names with no namespace.
    /// </summary>
    public static readonly string SerialAtt = "Serial";
    public static readonly string MinVersionAtt = "MinimumWizard";
    public static readonly string ProductElem = "Product";
    public static readonly string CodeAtt = "Code";
    public static readonly string NameAtt = "Name";
    public static readonly string ExpirationUtcAtt = "ExpirationUtc";
    public static readonly string MinMaintenanceUtcAtt = "MinMaintenanceUtc";
    public static readonly string MaxMaintenanceUtcAtt = "MaxMaintenanceUtc";
    public static readonly string TokenIdAtt = "TokenId";
    public static readonly string QuantityAtt = "Quantity";

    public List<LicenseEntry> ReadLicenseEntries(Stream stream, out Version minWizardVersion)
    {
      // Stays null when there is no root element or the version attribute is absent or
      // unparseable.
      minWizardVersion = null;
      var ret = new List<LicenseEntry>();
      // XDocument.Load throws on malformed XML and nothing here catches it, so the caller sees the
      // exception.
      var xDoc = XDocument.Load(stream);
      var container = xDoc.Elements().FirstOrDefault();
      if (container == null)
        return ret;
      var containerSerial = container.Attribute(SerialAtt)?.Value;

      // A missing attribute becomes "", which TryParse rejects, so the out value is reset to null.
      if (!Version.TryParse(container.Attribute(MinVersionAtt)?.Value ?? "", out minWizardVersion))
        minWizardVersion = null;
      foreach (var productElem in container.Elements())
      {
        // Only the local name is compared, so a namespaced Product is accepted; any other child
        // element is ignored.
        if (ProductElem.Equals(productElem.Name.LocalName))
        {
          // Products without a parseable Code are skipped with no error.
          var code = XmlTools.TryGetUInt(productElem, CodeAtt);
          if (code != null)
          {
            var name = productElem.Attribute(NameAtt)?.Value;
            var expiration = XmlTools.TryGetDateTimeUtc(productElem, ExpirationUtcAtt);
            var min = XmlTools.TryGetDateTimeUtc(productElem, MinMaintenanceUtcAtt);
            var max = XmlTools.TryGetDateTime(productElem, MaxMaintenanceUtcAtt);
            var tokenId = productElem.Attribute(TokenIdAtt)?.Value;
            var quantity = XmlTools.TryGetUInt(productElem, QuantityAtt);

            // Absent or empty attributes leave the LicenseEntry defaults untouched.
            var entry = new LicenseEntry(code.Value);
            if(!string.IsNullOrEmpty(name))
              entry.Name = name;
            if (expiration != null)
              entry.Expiration = expiration.Value;
            if (min != null)
              entry.MinMaintenance = min.Value;
            if (max != null)
              entry.MaxMaintenance = max.Value;
            if(!string.IsNullOrEmpty(tokenId))
              entry.TokenId = tokenId;
            if (quantity != null)
              entry.Total = quantity.Value;

            // Every entry gets the root's serial, which is null when the root has no Serial
            // attribute.
            entry.Container = containerSerial;
            ret.Add(entry);
          }
        }
      }
      return ret;
    }
    public string ReadContainerSerial(Stream stream)
    {
      var xDoc = XDocument.Load(stream);
      var container = xDoc.Elements().FirstOrDefault();
      if (container == null)
        return null;
      return container.Attribute(SerialAtt)?.Value;

    }

    /// <summary>
    /// Snapshot of a license's identifying fields; later container-only licenses with all seven
    /// fields equal join this group, and it collects their count entries.
    /// </summary>
    class ContainerState
    {
      public ContainerState(LicenseVm license)
      {
        m_Container = license.Container;
        m_Server = license.Server;
        m_TokenId = license.TokenId;
        m_Expiration = license.Expiration;
        m_MaxMaintenance = license.MaxMaintenance;
        m_MinMaintenance = license.MinMaintenance;
        m_NetworkAllowed = license.NetworkAllowed;
      }
      private string m_Container;
      private string m_Server;
      private string m_TokenId;
      private DateTime? m_Expiration;
      private DateTime? m_MaxMaintenance;
      private DateTime? m_MinMaintenance;
      private bool m_NetworkAllowed;
      public LicenseEntry MvCount;
      public LicenseEntry CvCount;
      public LicenseEntry DvCount;
      public LicenseEntry StepperCount;
      public LicenseEntry MonitorCount;
      public MpcLicenseEntry MpcLicense;

      /// <summary>
      /// Nullable dates use lifted ==, so two nulls count as equal.
      /// </summary>
      public bool BelongsToState(LicenseVm license)
      {
        if (license.Container != m_Container)
          return false;
        if (license.Server != m_Server)
          return false;
        if (license.TokenId != m_TokenId)
          return false;
        if (license.Expiration != m_Expiration)
          return false;
        if (license.MaxMaintenance != m_MaxMaintenance)
          return false;
        if (license.MinMaintenance != m_MinMaintenance)
          return false;
        if (license.NetworkAllowed != m_NetworkAllowed)
          return false;
        return true;
      }
    }
    /// <summary>
    /// Strips a trailing " (Main)" case-insensitively, e.g. "Pro (MAIN)" becomes "Pro"; null or
    /// empty names are returned unchanged.
    /// </summary>
    protected static string CookName(string name)
    {
      var postfix = " (Main)";
      if (!string.IsNullOrEmpty(name) && name.EndsWith(postfix, StringComparison.InvariantCultureIgnoreCase))
        return name.Substring(0, name.Length - postfix.Length);
      return name;
    }
    public List<LicenseVm> MergeEntries(IReadOnlyList<LicenseVm> rawEntries)
    {
      var containers = new List<ContainerState>();
      var ret = new List<LicenseVm>();
      // These codes are not listed on their own: 1010 heads a group and the others become its
      // counts.
      bool isContainerOnly(uint code)
      {
        switch (code)
        {
          case 1010:
          case 1015:
          case 1016:
          case 1017:
          case 1120:
          case 1130:
            return true;
          default:
            return false;
        }
      }
      foreach (var license in rawEntries)
      {
        // Codes ending in 1, such as 1011 or 1121, are dropped entirely.
        if(license.ProductCode % 10 == 1)
        {
          continue;
        }

        var entry = new LicenseEntry(license.ProductCode);
        entry.CopyFrom(license);
        entry.Name = CookName(entry.Name);
        if (!isContainerOnly(license.ProductCode))
        {
          ret.Add(entry);
          continue;
        }

        ContainerState state = null; // it's a part of container
        // A new state is created only when none matches, so at most one state can match; the
        // reverse order just checks recent groups first.
        foreach (var containerState in containers.Reverse<ContainerState>())
        {
          if (containerState.BelongsToState(license))
          {
            state = containerState;
            break;
          }
        }
        if (state == null)
        {
          state = new ContainerState(license);
          containers.Add(state);
        }
        // 1010 gets its own MpcLicenseEntry copy and the plain entry is discarded; count codes
        // reach the result only through this entry. If a group holds two 1010 rows, both are
        // listed but only the last keeps the counts.
        if (license.ProductCode == 1010)
        {
          var mpcEntry = new MpcLicenseEntry(license.ProductCode);
          mpcEntry.CopyFrom(license);
          mpcEntry.Name = CookName(mpcEntry.Name);
          state.MpcLicense = mpcEntry;
          ret.Add(mpcEntry);
        }
        else if(license.ProductCode == 1015)
          state.MvCount = entry;
        else if (license.ProductCode == 1016)
          state.CvCount = entry;
        else if (license.ProductCode == 1017)
          state.DvCount = entry;
        else if (license.ProductCode == 1120)
          state.StepperCount = entry;
        else if (license.ProductCode == 1130)
          state.MonitorCount = entry;
      }

      // Counts are wired after the loop, so they attach whether they came before or after their
      // 1010 row; groups with no 1010 contribute nothing to the result.
      foreach (var containerState in containers)
      {
        var license = containerState.MpcLicense;
        if (license != null)
        {
          license.MvCount = containerState.MvCount;
          license.CvCount = containerState.CvCount;
          license.DvCount = containerState.DvCount;
          license.StepperCount = containerState.StepperCount;
          license.MonitorCount = containerState.MonitorCount;
        }
      }
      return ret;
    }
  }
}
