/*
 * Wraps one SnmpVersion3Discovery instance, creating it on construction and releasing it in Close.
 * The instance is null when creation failed or after Close.
 */
namespace Zenvivia.Printing.Services
{
  using System;
  using NetToolWorks.Snmp;
  using System.Xml.Serialization;
  using System.Security;
  using NetToolWorks.Snmp.Management;
  using App.PrinterAudit;

  public class SnmpV3DiscoveryProvider
  {
    private SnmpVersion3Discovery _v3Discovery;

    /// <summary>
    /// If creation throws, the error is logged and V3Discovery stays null, so callers must check
    /// for null.
    /// </summary>
    public SnmpV3DiscoveryProvider(Logger logger)
    {
            if(this._v3Discovery == null)
            {
                try
                {
                this._v3Discovery = new SnmpVersion3Discovery();
                }catch(Exception e)
                {
                    logger.Warn("SnmpV3DiscoveryProvider: " + e.Message);
                }
            }
    }

    public SnmpVersion3Discovery V3Discovery
    {
      get { return this._v3Discovery; }
      set { this._v3Discovery = value; }
    }

    public void Close(Logger logger)
    {
      if (this._v3Discovery != null)
            {
                // Errors from closing are swallowed so the field is still cleared. A second Close
                // does nothing because of the null check.
                try { this._v3Discovery.Close(); }
                catch(Exception) {}
      }

      this._v3Discovery = null;
    }
  }
}
