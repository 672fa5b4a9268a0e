/*
 * Holds one printer's record as a serializable property bag: address, product ID, last-seen time,
 * USB flag, and SNMP and admin credentials. ToCsv can flatten all its public property values into
 * one delimited line.
 */
namespace Zenvivia.Printing
{
  using System;
  using System.Reflection;
	using System.Xml.Serialization;
  using App.PrinterAudit;

  [Serializable()]
  public class CacheItem
  {
    private string ipAddress;
    private string productID;
    private bool useSnmpv3;
    private bool isUsbDevice;
    private string snmpV3Username;
    private string snmpSecurityLevel;
    private string snmpV3AuthenticationKey;
    private string snmpV3AuthAlg;
    private string snmpV3PrivacyKey;
    private string snmpV3PrivAlg;
    private string snmpV3CtxName;
    private string communityName;
    private bool isReadablePwd=false;

    /// <summary>
    /// Stays at DateTime.MinValue until a caller sets it.
    /// </summary>
    private DateTime lastSeen = DateTime.MinValue;

    public CacheItem()
    {
    }

    public string IpAddress
    {
      set { ipAddress = value; }
      get { return ipAddress; }
    }
    public string ProductID
    {
      set { productID = value; }
      get { return productID; }
    }
    public DateTime LastSeen
    {
      set { lastSeen = value; }
      get { return lastSeen; }
    }
    public bool UseSnmpv3
    {
      set { useSnmpv3 = value; }
      get { return useSnmpv3; }
    }
    public bool IsUsbDevice
    {
      set { isUsbDevice = value; }
      get { return isUsbDevice; }
    }
    public string SnmpV3Username
    {
      set { snmpV3Username = value; }
      get { return snmpV3Username; }
    }
    public string SnmpSecurityLevel
    {
      set { snmpSecurityLevel = value; }
      get { return snmpSecurityLevel; }
    }
    public string SnmpV3AuthenticationKey
    {
      set { snmpV3AuthenticationKey = value; }
      get { return snmpV3AuthenticationKey; }
    }
    public string SnmpV3AuthAlg
    {
      set { snmpV3AuthAlg = value; }
      get { return snmpV3AuthAlg; }
    }
    public string SnmpV3PrivacyKey
    {
      set { snmpV3PrivacyKey = value; }
      get { return snmpV3PrivacyKey; }
    }
    public string SnmpV3PrivAlg
    {
      set { snmpV3PrivAlg = value; }
      get { return snmpV3PrivAlg; }
    }
    public string SnmpV3CtxName
    {
        set { snmpV3CtxName = value; }
        get { return snmpV3CtxName; }
    }
    public string CommunityName
    {
      set { communityName = value; }
      get { return communityName; }
    }
    public string RwCommunityName { get; set; }
    public string AdminUser { get; set; }
    public string AdminPassword { get; set; }
    public bool IsReadablePwd 
    {
      set { isReadablePwd = value; }
      get { return isReadablePwd; }
    }
    public string HpDeviceCredentialsData { get; set; }
    /// <summary>
    /// Walks the public properties by reflection, appending each value followed by a separator, so
    /// the line ends with a separator. Null values become empty text, and the order is whatever
    /// reflection returns. When excludeIp is true, the property whose name equals the looked-up
    /// string is skipped.
    /// </summary>
    public string ToCsv(bool excludeIp)
    {
        string csv = "";
        foreach (PropertyInfo prop in GetType().GetProperties())
        {
            if(excludeIp && prop.Name == StringTable.Lookup(1431))
                continue;
            csv = csv + prop.GetValue(this, null) + StringTable.Lookup(187);
        }
        return csv;
    }
  }
}
