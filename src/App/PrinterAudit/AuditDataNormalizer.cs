/*
 * Builds anonymized copies of printer, machine and host names inside the audit data, writing only
 * to the Anonymized* fields and leaving the source fields as they are. The printer name passes
 * through a fixed chain: newline trim, space removal, an optional cut at the first dash, an
 * optional regex extraction, and caret removal. Each step works on the previous result. Machine
 * and host names are handled afterwards. The final caret-stripping step can overwrite the machine
 * name set earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Zenvivia.Printing;

namespace App.PrinterAudit
{
internal sealed class AuditDataNormalizer : IAuditHandler
{
	private Logger logger;

  internal AuditDataNormalizer(Logger logger)
  {
  	this.logger = logger;
  }

  /// <summary>
  /// Works only through the data indexer. Each branch first checks its source field for null, so a
  /// missing field is skipped and no anonymized value is written for it.
  /// </summary>
  void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData data, int timeout, string model, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
  {
      if (data[AuditField.MPS_PrinterName] != null)
      {
          string printerName = data[AuditField.MPS_PrinterName].ToString();
          // Trim removes only newline characters at the ends. The next line removes every space,
          // so "Office PC-Room2\r\n" becomes "OfficePC-Room2".
          printerName = printerName.Trim(Environment.NewLine.ToCharArray());
          printerName = printerName.Replace(" ", "");
          if (data[AuditField.MPS_RemotePrinterName] != null)
          {
              // The cut applies only when a remote name exists and has no "\\" in it.
              // "OfficePC-Room2" then becomes "OfficePC". With no remote name, the dash suffix is
              // kept.
              if (!(data[AuditField.MPS_RemotePrinterName].MPS_SafeToUpper().Contains(@"\\")))
              {
                  printerName = printerName.Split('-')[0];
              }
          }          
          data[AuditField.AnonymizedMPS_PrinterName] = printerName;
          
          // && binds tighter than ||, so each null check pairs with its own keyword test. A match
          // in any one of the four fields enables the pattern search.
          if (data[AuditField.MPS_MFPDisplayMessage] != null && data[AuditField.MPS_MFPDisplayMessage].MPS_SafeToUpper().Contains("POWER") ||
              data[AuditField.MPS_MFPDeviceErrorText] != null && data[AuditField.MPS_MFPDeviceErrorText].MPS_SafeToUpper().Contains("POWER") ||
              data[AuditField.MPS_MFPDeviceWarningText] != null && data[AuditField.MPS_MFPDeviceWarningText].MPS_SafeToUpper().Contains("LOW") ||
              data[AuditField.MPS_MFPDisplayMessage1] != null && data[AuditField.MPS_MFPDisplayMessage1].MPS_SafeToUpper().Contains("LOW"))
          {

                  // Patterns are tried in list order and the first match wins, so a broad early
                  // pattern can take a name before a more specific one is tried. Matching is
                  // unanchored and $0 keeps only the matched text: "ABCPOWERK123Z" matches the
                  // first pattern and yields "POWERK123".
                  List<string> strList = new List<string>();

                  strList.Add(@"POWER(\w)?\d{3}");
                  strList.Add(@"POWER(\w)?(A|L|M)\d{2}");
                  strList.Add(@"POWER(\w)?(H|M|P)\d{4}");
                  strList.Add(@"POWER(\w)?(K|R)\d{3}");
                  strList.Add(@"POWER(\w)?(C|D)(E|H|P)\d{2}");
                  strList.Add(@"POWER(\w)?(P|H)C\d{4}");
                  strList.Add(@"POWER(\w)?(W|G|B)\d{2}");
                  strList.Add(@"POWER(\w)?(M|Q)(C|S)\d{2}");
                  strList.Add(@"POWER(\w)?(C|L)L(B|S)\d{2}");
                  strList.Add(@"POWER(\w)?(C|M|F)R(D|G|K)\d{2}");
                  strList.Add(@"POWER(\w)?(C|M|F)S(S)\d{2}");
                  strList.Add(@"POWER(\w)?(C|M|F)T(D|G|K|W)\d{2}");
                  strList.Add(@"POWER(\w)?(C|M|F)W(C)\d{2}");
                  strList.Add(@"POWER(\w)?C(M|D|N)\d{2}");
                  strList.Add(@"POWER(\w)?C(P|X)\d{2}");
                  strList.Add(@"POWER(\w)?A(H|Q)(C|S)\d{2}");
                  strList.Add(@"POWER(\w)?C(R|H)(J|G|F)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)C(R|K|G)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)L(L|B|S)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)LD\d{2}");
                  strList.Add(@"POWER(\w)?(J|M|F)O(F|O)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)R(D|G|K)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)S(S)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)T(D|G|K|W)\d{3}");
                  strList.Add(@"POWER(\w)?(J|M|F)W(C)\d{3}");


                  foreach (string str in strList)
                  {

                      // The regex is case-sensitive and printerName has not been upper-cased, so a
                      // lowercase "power" never matches here.
                      Regex modelSN = new Regex(str);
                      Match scanner = modelSN.Match(printerName);
                      if (scanner.Success)
                      {
                          printerName = scanner.Result("$0");
                          data[AuditField.AnonymizedMPS_PrinterName] = printerName;
                          break;
                      }
                  }
          }

          // The name is upper-cased only in this branch, so "PowerK123^a" becomes "POWERK123A".
          if (printerName.MPS_SafeToUpper().Contains("^"))
          {
              printerName = printerName.MPS_SafeToUpper().Replace("^", "");
              data[AuditField.AnonymizedMPS_PrinterName] = printerName;
          }

          // Sits inside the printer-name block, so it is skipped when the printer name is null. It
          // substitutes the standard machine name only when that field exists.
          String machineNameAnon = data[AuditField.MPS_MachineName] != null ? data[AuditField.MPS_MachineName].ToString() : null;
          if (machineNameAnon != null && machineNameAnon.MPS_SafeToUpper().Contains("POWER"))
          {

            String machineName = data[AuditField.MPS_MachineName].ToString();

            if (machineName.MPS_SafeToUpper().Contains("POWER-PC") || machineName.MPS_SafeToUpper().Contains("POWER-LAPTOP"))
            {
                if (data[AuditField.MPS_StandardMachineName] != null)
                {
                    data[AuditField.AnonymizedMPS_MachineName] = data[AuditField.MPS_StandardMachineName];
                }
            }
            
          }
       }         
      
      if (data[AuditField.MPS_HostName] != null )
      {
          if (data[AuditField.MPS_HostName].MPS_SafeToUpper().Contains("UKP"))
          {
              // The host name is upper-cased first. The first listed prefix found is removed
              // wherever it occurs, then the loop stops: "PRN7.UKP03.LOCAL" becomes "PRN7.LOCAL".
              // If "UKP" appears but no listed prefix matches, nothing is written.
              string hostName = data[AuditField.MPS_HostName].MPS_SafeToUpper();
              string[] removeAddress = new[] { "UKP01.", "UKP02.", "UKP03.", "UKP04.", "UKP05.", "UKP06.", "UKP07.", "UKP." };
              for (int i = 0; i < removeAddress.Length; i++)
              {
                 string replaceName = removeAddress[i];
                 if (hostName.Contains(replaceName))
                 {
                    hostName = hostName.Replace(replaceName, "");
                    data[AuditField.AnonymizedMPS_HostName] = hostName;
                    break;
                 }
              }
          }
      }

      // Runs whether or not a printer name exists and keeps the original case. Because it comes
      // last, it replaces any standard machine name set above.
      if (data[AuditField.MPS_MachineName] != null)
      {
          if (data[AuditField.MPS_MachineName].ToString().Contains(@"^"))
          {
              Regex machineNameSN = new Regex(@"\^");
              data[AuditField.AnonymizedMPS_MachineName] = machineNameSN.Replace(data[AuditField.MPS_MachineName].ToString(), "");               
          }
      }

  }
}
}
