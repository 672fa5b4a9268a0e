/*
 * Gathers a printer's audit record over SNMP, with a few HTTP page reads, as an IAuditHandler
 * whose Collect method is the only entry point. Collect sets the shared static input encoding,
 * then fills scalar fields of the PrinterAuditData passed in and rebuilds its row groups in one of
 * three ways: walking OID subtrees with GetNext, running indexed Get loops, or parsing one token
 * blob into typed records. Most group readers act only on groups already present in
 * auditData.Groups and use the row at index 0 as the template whose Fields every new row copies.
 * Every number, text, field and group id is read from embedded tables by integer key through the
 * small lookup helpers, and device settings such as Timeout and RetryEnabled are changed only
 * inside try/finally blocks that restore them. Nearly every read swallows its exceptions, so a
 * failed step leaves its fields unset and collection goes on with the next step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using NetToolWorks.Snmp;

using Zenvivia.Printing;

namespace App.PrinterAudit
{
    public sealed class PrinterAuditCollector : IAuditHandler
    {
        /// <summary>
        /// Four model names set once by the static constructor; Collect compares a model-name field
        /// against each with an exact, case-sensitive string.Equals to decide whether every row of
        /// the group it handles there gets a constant.
        /// </summary>
        private static readonly string[] SpecialModelNames;
        /// <summary>
        /// Loaded from an embedded resource by the static constructor; ApplyByteOrder treats each
        /// key as a regular expression matched against manufacturer plus model text, and each value
        /// as a separator-split list of model names that decides whether the bytes are reversed.
        /// </summary>
        private static readonly Hashtable ByteOrderTable;
        /// <summary>
        /// Static, so it is shared by every instance; each Collect call overwrites it with the
        /// device's InputEncoding before any helper that turns byte values into text reads it.
        /// </summary>
        private static Encoding _inputEncoding;
        /// <summary>
        /// Filled lazily by GetSupplyKeys; the position of each key in this array is the case
        /// number used by the switch in ReadSuppliesFromBlob, so reordering the array reassigns
        /// every case and every pruning rule.
        /// </summary>
        private static string[] _supplyKeys;
        private Logger _logger;

        public PrinterAuditCollector(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs once before the type is first used; if a string lookup or the resource load throws,
        /// the failure surfaces as a TypeInitializationException on that first use rather than
        /// inside Collect.
        /// </summary>
        static PrinterAuditCollector()
        {
            SpecialModelNames = new string[] { Text(16828), Text(16869), Text(16910), Text(16947) };
            ByteOrderTable = (Hashtable)PrintingUtil.LoadEmbeddedObject(PrintingUtil.EmbeddedDataResourcePrefix + Text(16990));
        }

        private static int Constant(int key)
        {
            // Every numeric setting in this class comes through here, read from embedded data by
            // its integer key, so calls with different keys are separate entries even where they
            // are used together.
            return EmbeddedDataReader.ReadInt32(key);
        }

        private static double DoubleConstant(int key)
        {
            // Returns the embedded double for the key; it is used where a raw count is divided to
            // give seconds.
            return EmbeddedDataReader.ReadDouble(key);
        }

        private static string Text(int key)
        {
            // OIDs, regular expressions, format strings, separators and names all come through
            // this lookup.
            return StringTable.Lookup(key);
        }

        private static AuditField Field(int key)
        {
            // The embedded integer is cast straight to AuditField with no range check, so a number
            // no member has becomes an unnamed enum value.
            return (AuditField)EmbeddedDataReader.ReadInt32(key);
        }

        private static AuditGroup Group(int key)
        {
            // The stored number is narrowed to a byte before the cast, so in the default unchecked
            // context only its low eight bits count: a stored 300 becomes group 44.
            return (AuditGroup)(byte)EmbeddedDataReader.ReadInt32(key);
        }

        /// <summary>
        /// Tries a direct Get on the entry for the given interface index first and falls back to
        /// walking the subtree. A direct result is used only when FormatMacAddress returns
        /// non-null, and any exception there is ignored so the walk still runs.
        /// </summary>
        private static string ReadMacAddress(ResolveContext device, string prefix, string rootOid, int interfaceIndex)
        {
            string result;
            try
            {
                // The interface index from FindInterfaceIndex is used only at or above this
                // threshold; below it the direct Get is skipped.
                if (interfaceIndex >= Constant(10280))
                {
                    // string.Concat over an object array formats the boxed index with its
                    // ToString, so the requested OID ends in the decimal index.
                    SnmpVariableWrapper variable = device.Get(string.Concat(new object[] { prefix, rootOid, Text(5100), interfaceIndex }));
                    if (variable != null)
                    {
                        string address = FormatMacAddress(variable, prefix);
                        if (address != null)
                        {
                            return address;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // currentOid is passed by reference so WalkMacAddress can move it forward; it is reset
            // to the root before the retry so the second walk starts over rather than where the
            // first one stopped.
            string currentOid = rootOid;
            try
            {
                result = WalkMacAddress(device, prefix, rootOid, ref currentOid);
            }
            catch (SocketException)
            {
                // Only a SocketException earns a retry: the walk is repeated once with
                // RetryEnabled set from a constant, and the finally block puts the device's own
                // setting back whatever happens.
                currentOid = rootOid;
                bool retryEnabled = device.RetryEnabled;
                try
                {
                    device.RetryEnabled = Constant(10304) != 0;
                    result = WalkMacAddress(device, prefix, rootOid, ref currentOid);
                }
                catch (Exception)
                {
                    result = null;
                }
                finally
                {
                    device.RetryEnabled = retryEnabled;
                }
            }
            catch (Exception)
            {
                // Any other failure, including the plain Exception WalkMacAddress throws at the
                // end of the subtree, yields null.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Loops over the subtree until FormatMacAddress gives a non-empty address. It has no exit
        /// besides that return or a throw, so leaving the subtree, a null reply or a value of the
        /// wrong SNMP type ends it with an exception the caller catches.
        /// </summary>
        private static string WalkMacAddress(ResolveContext device, string prefix, string rootOid, ref string currentOid)
        {
            while (true)
            {
                string oid = currentOid;
                // The prefix is prepended only when it contains Text(210); otherwise the bare OID
                // is requested.
                if (prefix.Contains(Text(210)))
                {
                    oid = prefix + currentOid;
                }
                if (prefix.Contains(Text(1560)))
                {
                    oid = oid + Text(12134);
                }

                SnmpVariableWrapper variable;
                SnmpErrorStatus status;
                // With a prefix containing Text(1560) each step is a plain Get on the OID plus a
                // suffix, not a GetNext, so progress depends on the returned Oid differing from
                // the one requested.
                if (prefix.Contains(Text(1560)))
                {
                    variable = device.Get(oid);
                }
                else
                {
                    variable = device.GetNext(oid, out status);
                }

                // The returned OID must begin with the root followed by one specific character, so
                // a sibling whose OID merely shares the root's leading text is rejected; the value
                // must also have one specific SNMP type.
                if (variable == null || !variable.Oid.StartsWith(rootOid + (char)Constant(10308)) || (int)variable.Type != Constant(10312))
                {
                    throw new Exception();
                }

                string address = FormatMacAddress(variable, prefix);
                if (!string.IsNullOrEmpty(address))
                {
                    return address;
                }
                // An entry that formatted to nothing is skipped by continuing the walk from its
                // OID.
                currentOid = variable.Oid;
            }
        }

        /// <summary>
        /// Turns an SNMP value into address text or null. Under a Text(210) prefix any non-empty
        /// string value is re-joined with a new separator and returned without length or content
        /// checks. Otherwise the raw bytes must have one exact length and each byte is formatted
        /// with Text(12174); a result equal to a reserved value, or starting or ending with
        /// rejected patterns, gives null.
        /// </summary>
        private static string FormatMacAddress(SnmpVariableWrapper variable, string prefix)
        {
            string emptyAddress = Text(12139);
            if (prefix.Contains(Text(210)))
            {
                if (!string.IsNullOrEmpty(variable.Data.ToString()))
                {
                    return string.Join(Text(5352), variable.Data.ToString().Split(new char[] { (char)Constant(10324) }));
                }
            }

            byte[] bytes = variable.AsBytes();
            if (bytes != null && bytes.Length == Constant(10328))
            {
                string[] parts = new string[bytes.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = string.Format(Text(12174), bytes[i]);
                }
                string address = string.Join(Text(5352), parts);
                if (address != emptyAddress)
                {
                    // Addresses that begin or end with Text(12187), or end with Text(12204), are
                    // dropped, which makes WalkMacAddress move on to the next entry.
                    if (address.StartsWith(Text(12187)) || address.EndsWith(Text(12187)) || address.EndsWith(Text(12204)))
                    {
                        return null;
                    }
                    return address;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the interface index whose table row is keyed by the device address. Under a
        /// Text(210) prefix the address text comes from FindLocalAddress when that returns
        /// something. The subtree is walked with GetNext and the walk stops at the first OID that
        /// ends with the address text and whose value parses as an int.
        /// </summary>
        private static int FindInterfaceIndex(ResolveContext device, string prefix, string rootOid)
        {
            // Returned unchanged when no row matches; ReadMacAddress compares the result with a
            // threshold to decide whether to try a direct Get.
            int index = Constant(10340);
            string address = device.Address.ToString();
            if (prefix.Contains(Text(210)))
            {
                string localAddress = FindLocalAddress(device, prefix, rootOid);
                if (!string.IsNullOrEmpty(localAddress))
                {
                    address = localAddress;
                }
            }

            SnmpErrorStatus status;
            SnmpVariableWrapper variable;
            string oid = rootOid;
            do
            {
                try
                {
                    variable = device.GetNext(prefix + oid, out status);
                    if (variable != null && variable.Data != null && variable.Oid.Contains(rootOid))
                    {
                        oid = variable.Oid;
                        if (oid.EndsWith(address))
                        {
                            // int.TryParse always writes its out argument, so a matching row whose
                            // value doesn't parse leaves index at 0 rather than at the default,
                            // and the walk goes on.
                            if (int.TryParse(variable.Data.ToString(), out index))
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failing request ends the search with whatever index is current.
                    break;
                }
                if (variable == null || variable.Data == null)
                {
                    break;
                }
            } while (variable.Oid.Contains(rootOid));
            return index;
        }

        /// <summary>
        /// Walks the subtree and rebuilds address text from trailing OID components. Each OID is
        /// split on a character and, when it has more than a set number of parts, the parts in a
        /// fixed window counted from the end are joined with Text(5100). The first result that is
        /// non-empty and lacks Text(12221) ends the walk; otherwise the text built from the last
        /// long-enough OID is returned, or an empty string when there was none.
        /// </summary>
        private static string FindLocalAddress(ResolveContext device, string prefix, string rootOid)
        {
            StringBuilder builder = new StringBuilder();
            SnmpErrorStatus status;
            SnmpVariableWrapper variable;
            string oid = rootOid;
            do
            {
                try
                {
                    variable = device.GetNext(prefix + oid, out status);
                    if (variable != null && variable.Data != null && variable.Oid.Contains(rootOid))
                    {
                        oid = variable.Oid;
                        string[] parts = oid.Split(new char[] { (char)Constant(10352) });
                        if (parts != null && parts.Length > Constant(10356))
                        {
                            // The builder is replaced for every OID that is long enough, so only
                            // the latest candidate survives.
                            builder = new StringBuilder();
                            for (int i = parts.Length - Constant(10360); i <= parts.Length - Constant(10368); i += Constant(10364))
                            {
                                builder.Append(parts[i] + Text(5100));
                            }
                            // Removes the trailing Text(5100) left after the last appended part.
                            builder.Remove(builder.Length - Constant(10372), Constant(10376));
                            if (!string.IsNullOrEmpty(builder.ToString()) && !builder.ToString().Contains(Text(12221)))
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    break;
                }
                if (variable == null || variable.Data == null)
                {
                    break;
                }
            } while (variable.Oid.Contains(rootOid));
            return builder.ToString();
        }

        /// <summary>
        /// Reads a table column by column. For each field the template row has and whose OID is
        /// non-empty, the OID's subtree is walked with GetNext and the nth value goes into row n,
        /// with rows created from the template's fields as needed, so columns line up only by walk
        /// order. The template always comes from Group(10380), whatever group the caller stores the
        /// result in. Nothing is stored here; null comes back when that group is missing, nothing
        /// was read, or an outer exception occurs.
        /// </summary>
        private PrinterAuditData[] CollectGroupTable(AuditField[] fields, string[] oids, ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            PrinterAuditData[] groupData;
            try
            {
                if (!auditData.Groups.TryGetValue(Group(10380), out groupData))
                {
                    return null;
                }

                List<PrinterAuditData> rows = new List<PrinterAuditData>();
                bool success = false;
                for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
                {
                    // Fields the template lacks and empty OID entries are skipped, so an empty
                    // string in the caller's array marks a column that is never walked.
                    if (!groupData[0].HasField(fields[fieldIndex]) || string.IsNullOrEmpty(oids[fieldIndex]))
                        continue;

                    int rowIndex = 0;
                    string rootOid = oids[fieldIndex];
                    string oid = rootOid;
                    SnmpVariableWrapper variable;
                    do
                    {
                        try
                        {
                            string requestOid = prefix + oid;
                            SnmpErrorStatus status;
                            variable = device.GetNext(requestOid, out status);
                            // Only for one particular field, and only when GetNext came back null,
                            // is the request repeated with GetBulk and longer timeouts.
                            variable = RetryWithLongerTimeout(device, requestOid, variable, fields[fieldIndex]);
                            if (variable == null || variable.Data == null || !variable.Oid.Contains(rootOid))
                                break;

                            oid = variable.Oid;
                            // The first column walked sets how many rows exist; a later column
                            // with more entries adds rows, while a shorter one leaves the
                            // remaining rows unset.
                            if (rowIndex >= rows.Count)
                            {
                                rows.Add(new PrinterAuditData(groupData[0].Fields));
                            }

                            // For this field the value is matched with a regular expression. On a
                            // match, the named group with two texts stripped and trimmed becomes
                            // the value, and when another named group captured more than a set
                            // number of times, all its captures joined by Text(7291) go into a
                            // second field. Without a match the text is decoded with
                            // PrintingUtil.DecodeEscapedText and the shared input encoding.
                            if ((int)fields[fieldIndex] == Constant(10404))
                            {
                                Match match = new Regex(Text(12240)).Match(variable.Data.ToString());
                                if (match.Success)
                                {
                                    rows[rowIndex][fields[fieldIndex]] = match.Groups[Text(12442)].Value.Replace(Text(12467), "").Replace(Text(12476), "").Trim();
                                    if (match.Groups[Text(12485)].Captures.Count > Constant(10408))
                                    {
                                        string joined = "";
                                        foreach (Capture capture in match.Groups[Text(12485)].Captures)
                                        {
                                            if (string.IsNullOrEmpty(joined))
                                            {
                                                joined = joined + capture.Value;
                                            }
                                            else
                                            {
                                                joined = joined + Text(7291) + capture.Value;
                                            }
                                        }
                                        rows[rowIndex][Field(10412)] = joined;
                                    }
                                }
                                else
                                {
                                    string text = variable.Data.ToString();
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        rows[rowIndex][fields[fieldIndex]] = PrintingUtil.DecodeEscapedText(text, _inputEncoding);
                                    }
                                }
                            }
                            else
                            {
                                rows[rowIndex][fields[fieldIndex]] = variable.Data;
                            }

                            // When the template has this field and the row's value for it is still
                            // unset, the row's position is stored so each row carries its index.
                            if (groupData[0].HasField(Field(10420)) && rows[rowIndex][Field(10424)] == null)
                            {
                                rows[rowIndex][Field(10428)] = rowIndex;
                            }
                            rowIndex++;
                            success = true;
                        }
                        catch (Exception)
                        {
                            // A failure ends only this column; columns already read are kept, and
                            // success stays true if any value was written.
                            break;
                        }
                    } while (variable.Data != null && variable.Oid.Contains(rootOid));
                }

                if (success)
                {
                    return rows.ToArray();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the original reply unless the field is the one singled out and the reply was
        /// null. Then GetBulk is tried with the timeout raised by a first multiplier and, if still
        /// null, by a second. Both multipliers apply to the saved original timeout, so they don't
        /// compound, and the finally block restores it even when GetBulk throws.
        /// </summary>
        private SnmpVariableWrapper RetryWithLongerTimeout(ResolveContext device, string oid, SnmpVariableWrapper variable, AuditField field)
        {
            SnmpErrorStatus status;
            SnmpVariableWrapper result = variable;
            int timeout = device.Timeout;

            if ((int)field == Constant(10444) && variable == null)
            {
                try
                {
                    try
                    {
                        device.Timeout = timeout * Constant(10448);
                        result = device.GetBulk(oid, out status);
                    }
                    catch
                    {
                    }
                    // A throw on the first attempt is swallowed, so the second attempt still runs.
                    if (result == null)
                    {
                        device.Timeout = timeout * Constant(10452);
                        result = device.GetBulk(oid, out status);
                    }
                }
                catch
                {
                }
                finally
                {
                    device.Timeout = timeout;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads fields by direct Get on consecutive indexes in [firstIndex, lastIndex) instead of
        /// walking, appending rows to a copied list of the existing rows. Rows already in the group
        /// are the same references, so their values change in place. The group's array is replaced
        /// only when at least one value was written; otherwise it keeps its old array.
        /// </summary>
        private static void ReadIndexedGroup(AuditGroup group, AuditField[] fields, string[] oids, ResolveContext device, string prefix, PrinterAuditData auditData, string model, int firstIndex, int lastIndex, AuditField indexField)
        {
            PrinterAuditData[] groupData;
            try
            {
                if (!auditData.Groups.TryGetValue(group, out groupData))
                    return;

                List<PrinterAuditData> rows = new List<PrinterAuditData>(groupData);
                bool success = false;
                for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
                {
                    if (!groupData[0].HasField(fields[fieldIndex]) || string.IsNullOrEmpty(oids[fieldIndex]))
                        continue;

                    // rowIndex starts at firstIndex so a later block fills rows after those of
                    // earlier blocks; it moves only on requests that don't hit the skip status.
                    int rowIndex = firstIndex;
                    string baseOid = prefix + oids[fieldIndex] + Text(5100);
                    for (int index = firstIndex; index < lastIndex; index++)
                    {
                        try
                        {
                            // The status is preset so that a Get that throws still leaves a
                            // defined status for the checks below.
                            SnmpErrorStatus status = (SnmpErrorStatus)Constant(10468);
                            SnmpVariableWrapper variable = null;
                            try
                            {
                                // The requested index is the loop index plus a constant offset.
                                variable = device.Get(baseOid + (index + Constant(10472)), out status);
                            }
                            catch
                            {
                            }

                            // This one status value skips the index without using up a row; any
                            // other error status ends the field.
                            if ((int)status == Constant(10476))
                                continue;
                            if (status != SnmpErrorStatus.SNMP_ERROR_NONE)
                                break;

                            // A reply with status none but a null wrapper throws here, and the
                            // catch below ends the field.
                            if (variable.Data != null)
                            {
                                if (rowIndex >= rows.Count)
                                {
                                    rows.Add(new PrinterAuditData(groupData[0].Fields));
                                }
                                rows[rowIndex][fields[fieldIndex]] = variable.Data;
                                success = true;
                                if (groupData[0].HasField(indexField) && rows[rowIndex][indexField] == null)
                                {
                                    rows[rowIndex][indexField] = rowIndex;
                                }
                            }
                            rowIndex++;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }

                if (success)
                {
                    auditData.Groups[group] = rows.ToArray();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the supply rows in blocks of indexed Gets. After each block the loop goes on only
        /// when the group now holds exactly firstIndex plus a set count of rows and
        /// PrintingUtil.HasEmptySupplyState reports true for the row at firstIndex; firstIndex then
        /// moves on by a constant. Any exception ends the reading but keeps what ReadIndexedGroup
        /// already stored.
        /// </summary>
        private void ReadSuppliesInBlocks(ResolveContext device, string prefix, PrinterAuditData auditData, string model)
        {
            PrinterAuditData[] supplies;
            try
            {
                int firstIndex = Constant(10504);
                bool hasMore;
                do
                {
                    AuditField[] fields = new AuditField[] { Field(10520), Field(10528), Field(10536), Field(10544), Field(10552), Field(10560) };
                    // The trailing empty string means ReadIndexedGroup never requests the sixth
                    // field.
                    string[] oids = new string[] { Text(12490), Text(12537), Text(12584), Text(12631), Text(12678), string.Empty };
                    ReadIndexedGroup(Group(10508), fields, oids, device, prefix, auditData, model, firstIndex, firstIndex + Constant(10592), Field(10596));

                    if (!auditData.Groups.TryGetValue(Group(10600), out supplies))
                        break;
                    if (supplies.Length != firstIndex + Constant(10604))
                        break;

                    hasMore = PrintingUtil.HasEmptySupplyState(supplies[firstIndex]);
                    firstIndex += Constant(10608);
                } while (hasMore);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the supply table through CollectGroupTable and then translates one numeric field
        /// through the map. Values not in the map, or not an int, are kept. Dictionary.Add throws on
        /// a repeated key, so the source values must be distinct.
        /// </summary>
        private void ReadSuppliesWithTypeMap(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            Dictionary<int, int> typeMap = new Dictionary<int, int>();
            typeMap.Add(Constant(10612), Constant(10616));
            typeMap.Add(Constant(10620), Constant(10624));
            typeMap.Add(Constant(10628), Constant(10632));
            typeMap.Add(Constant(10636), Constant(10640));
            typeMap.Add(Constant(10644), Constant(10648));
            typeMap.Add(Constant(10652), Constant(10656));
            typeMap.Add(Constant(10660), Constant(10664));
            typeMap.Add(Constant(10668), Constant(10672));
            typeMap.Add(Constant(10676), Constant(10680));
            typeMap.Add(Constant(10684), Constant(10688));
            typeMap.Add(Constant(10692), Constant(10696));
            typeMap.Add(Constant(10700), Constant(10704));

            AuditField[] fields = new AuditField[] { Field(10716), Field(10724), Field(10732), Field(10740), Field(10748), Field(10756) };
            string[] oids = new string[] { Text(12725), Text(12780), Text(12835), Text(12892), Text(12949), Text(13004) };
            // The rows come back from CollectGroupTable unsaved; they become the group only after
            // the mapping below, and a null result leaves the group as it was.
            PrinterAuditData[] rows = CollectGroupTable(fields, oids, device, prefix, auditData);
            if (rows != null)
            {
                foreach (PrinterAuditData row in rows)
                {
                    // The is-int test guards the unboxing casts, so values of other boxed types,
                    // strings included, are left as read.
                    if ((row[Field(10792)] is int) && typeMap.ContainsKey((int)row[Field(10792)]))
                    {
                        row[Field(10796)] = typeMap[(int)row[Field(10800)]];
                    }
                }
                auditData.Groups[Group(10808)] = rows;
            }
        }

        /// <summary>
        /// Reads configured fields for each row of Group(10812), numbering the rows consecutively
        /// after a starting constant. When the first row lacks a certain field nothing is read. The
        /// number returned by ReadConfiguredRow is passed into the next call, so numbering
        /// continues across rows.
        /// </summary>
        private void ReadConfiguredFields(ResolveContext device, string prefix, int timeout, PrinterAuditData auditData)
        {
            PrinterAuditData[] rows = null;
            if (auditData.Groups.TryGetValue(Group(10812), out rows))
            {
                if (rows != null && rows.Length > 0)
                {
                    if (!rows[0].HasField(Field(10824)))
                    {
                        return;
                    }
                }

                int rowNumber = Constant(10828);
                for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
                {
                    rowNumber = ReadConfiguredRow(device, prefix, timeout, rows, rowNumber, rowIndex);
                }
            }
        }

        /// <summary>
        /// Advances the row number by a step and reads every field listed by
        /// PrintingUtil.GetAuditFieldNames for this row. The page text starts empty for each row
        /// and is shared by reference among that row's fields, so a web page that returns text is
        /// fetched once per row.
        /// </summary>
        private int ReadConfiguredRow(ResolveContext device, string prefix, int timeout, PrinterAuditData[] rows, int rowNumber, int rowIndex)
        {
            PrinterAuditData row = rows[rowIndex];
            rowNumber += Constant(10840);
            string page = "";
            foreach (AuditField field in PrintingUtil.GetAuditFieldNames().Keys)
            {
                ReadConfiguredField(device, prefix, timeout, rowNumber, row, ref page, field);
            }
            return rowNumber;
        }

        private void ReadConfiguredField(ResolveContext device, string prefix, int timeout, int rowNumber, PrinterAuditData row, ref string page, AuditField field)
        {
            try
            {
                // The configured source text for the field is split by the Text(5103) pattern into
                // alternatives tried in order.
                string[] sources = Regex.Split(PrintingUtil.GetAuditFieldNames()[field], Text(5103));
                for (int i = 0; i < sources.Length; i++)
                {
                    string source = sources[i].Trim();
                    if (string.IsNullOrEmpty(source))
                        continue;

                    // Sources starting with Text(13059) are web page lookups and all others are
                    // OID format strings; the first alternative that succeeds ends the loop and
                    // later ones are never tried.
                    if (!source.StartsWith(Text(13059)))
                    {
                        if (!ReadFieldFromSnmp(prefix, device, source, rowNumber, row, field))
                        {
                            continue;
                        }
                        break;
                    }
                    if (ReadFieldFromWebPage(prefix, device, source, rowNumber, row, field, ref page, timeout))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A web source holds a URL format and a value key separated by the Text(13076) pattern; a
        /// source without that separator throws when parts[1] is read and returns false. The device
        /// address fills the URL's placeholder. Once the value lookup runs, its result, even null,
        /// is written to the row and true is returned.
        /// </summary>
        private bool ReadFieldFromWebPage(string prefix, ResolveContext device, string source, int rowNumber, PrinterAuditData row, AuditField field, ref string page, int timeout)
        {
            try
            {
                string[] parts = Regex.Split(source, Text(13076));
                parts[0] = parts[0].Trim();
                parts[1] = parts[1].Trim();
                if (!string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]))
                {
                    // An empty page is fetched again by the next field, so a fetch that returned
                    // nothing is retried field by field.
                    if (string.IsNullOrEmpty(page))
                    {
                        page = PrintingUtil.GetOverHttp(string.Format(parts[0], device.Address.ToString()), timeout);
                    }
                    string value = PrintingUtil.GetValueFromHpLEDM_Xml(parts[1], page, rowNumber);
                    row[field] = value;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Formats the row number into the source, so a source "1.2.{0}" for row 3 asks for prefix
        /// + "1.2.3", and stores the reply's data. For one field with an empty prefix, the raw
        /// bytes are stored as BitConverter.ToString output with each Text(5352) replaced by
        /// Text(1234).
        /// </summary>
        private bool ReadFieldFromSnmp(string prefix, ResolveContext device, string source, int rowNumber, PrinterAuditData row, AuditField field)
        {
            try
            {
                string oid = prefix + string.Format(source, rowNumber);
                SnmpErrorStatus status;
                SnmpVariableWrapper variable = device.Get(oid, out status);
                // A null reply or null data returns false so the next alternative source is tried.
                if (variable != null && variable.Data != null)
                {
                    if ((int)field == Constant(10892) && string.IsNullOrEmpty(prefix))
                    {
                        row[field] = BitConverter.ToString(variable.AsBytes()).Replace(Text(5352), Text(1234));
                    }
                    else
                    {
                        row[field] = variable.Data;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads three status columns through CollectGroupTable and merges them into the tray group
        /// by position. For each existing tray, a value from the status row at the same index is
        /// copied in only when the tray's own value is unset and the lower-cased status text
        /// doesn't contain Text(13282). Status rows past the existing trays are appended as new
        /// trays, with two fields set to constants when a field contains Text(13293).
        /// </summary>
        private void ReadTrayStatus(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            AuditField[] fields = new AuditField[] { Field(10912), Field(10920), Field(10928) };
            string[] oids = new string[] { Text(13081), Text(13148), Text(13215) };
            PrinterAuditData[] statusRows = CollectGroupTable(fields, oids, device, prefix, auditData);
            // Nothing changes when the status table couldn't be read or the tray group is absent.
            if (statusRows == null)
                return;

            PrinterAuditData[] trays = null;
            if (!auditData.Groups.TryGetValue(Group(10948), out trays))
                return;

            List<PrinterAuditData> trayList = new List<PrinterAuditData>(trays);
            int trayCount = trayList.Count;
            for (int i = 0; i < trayCount; i++)
            {
                if (trayList[i] != null && i < statusRows.Length && statusRows[i] != null)
                {
                    if (trayList[i][Field(10956)] == null && statusRows[i][Field(10960)] != null)
                    {
                        if (!statusRows[i][Field(10964)].ToString().ToLower().Contains(Text(13282)))
                        {
                            trayList[i][Field(10968)] = statusRows[i][Field(10972)];
                        }
                    }
                }
            }

            for (int i = trayCount; i < statusRows.Length; i++)
            {
                if (statusRows[i] != null)
                {
                    if (statusRows[i][Field(10980)] != null && statusRows[i][Field(10984)].ToString().ToLower().Contains(Text(13293)))
                    {
                        statusRows[i][Field(10988)] = Constant(10992);
                        statusRows[i][Field(10996)] = Constant(11000);
                    }
                    trayList.Add(statusRows[i]);
                }
            }
            // The merged list replaces the group; existing tray objects were already updated in
            // place.
            auditData.Groups[Group(11008)] = trayList.ToArray();
        }

        /// <summary>
        /// The four named trays are tried before the three optional ones; each adder re-reads the
        /// group, so every new tray's position is the count of trays present before it.
        /// </summary>
        private void ReadExtraTrays(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            AddTrayByName(device, prefix, auditData, Text(13316));
            AddTrayByName(device, prefix, auditData, Text(13327));
            AddTrayByName(device, prefix, auditData, Text(13336));
            AddTrayByName(device, prefix, auditData, Text(13351));
            AddFirstOptionalTray(device, prefix, auditData);
            AddSecondOptionalTray(device, prefix, auditData);
            AddThirdOptionalTray(device, prefix, auditData);
        }

        /// <summary>
        /// Writes the reply's data into the tray under the given field and reports success; a null
        /// reply, null data or any exception gives false.
        /// </summary>
        private static bool TryReadTrayValue(ResolveContext device, string oid, PrinterAuditData tray, AuditField field)
        {
            try
            {
                SnmpErrorStatus status;
                SnmpVariableWrapper variable = device.Get(oid, out status);
                if (variable != null && variable.Data != null)
                {
                    tray[field] = variable.Data;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds one named tray when two SNMP values exist for it. The name picks the index appended
        /// to both OIDs, and a name not in the list keeps a default that is skipped when it equals
        /// the skip constant. The tray gets the current tray count as its position, the lower-cased
        /// name, the name with Text(13514) appended and a constant, and is added only when
        /// ContainsTray finds no match among the existing trays.
        /// </summary>
        private void AddTrayByName(ResolveContext device, string prefix, PrinterAuditData auditData, string trayName)
        {
            PrinterAuditData[] trays;
            if (!auditData.Groups.TryGetValue(Group(11012), out trays))
                return;

            List<PrinterAuditData> trayList = new List<PrinterAuditData>(trays);
            int trayCount = trayList.Count;
            // The group must hold at least one row, since trays[0] supplies the field layout.
            PrinterAuditData tray = new PrinterAuditData(trays[0].Fields);
            bool found = false;
            int trayIndex = Constant(11024);

            if (trayName == Text(13316))
                trayIndex = Constant(11028);
            else if (trayName == Text(13327))
                trayIndex = Constant(11032);
            else if (trayName == Text(13336))
                trayIndex = Constant(11036);
            else if (trayName == Text(13351))
                trayIndex = Constant(11040);

            if (trayIndex != Constant(11044))
            {
                // The second read is attempted only when the first succeeded, and both must
                // succeed; otherwise the tray and any value already written into it are discarded.
                found = TryReadTrayValue(device, prefix + Text(13364) + trayIndex, tray, Field(11048));
                if (found)
                {
                    found = TryReadTrayValue(device, prefix + Text(13439) + trayIndex, tray, Field(11064));
                }
            }
            else
            {
                found = false;
            }

            if (found)
            {
                tray[Field(11084)] = trayCount;
                tray[Field(11088)] = trayName.ToLower();
                tray[Field(11092)] = trayName + Text(13514);
                tray[Field(11096)] = Constant(11100);
                if (!ContainsTray(auditData.Groups[Group(11104)], tray, Text(13525)))
                {
                    trayList.Add(tray);
                    auditData.Groups[Group(11108)] = trayList.ToArray();
                }
            }
        }

        /// <summary>
        /// Same shape as AddTrayByName but with fixed OIDs and the fixed name Text(13688), which is
        /// also the name checked by ContainsTray.
        /// </summary>
        private void AddFirstOptionalTray(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            PrinterAuditData[] trays;
            if (!auditData.Groups.TryGetValue(Group(11112), out trays))
                return;

            List<PrinterAuditData> trayList = new List<PrinterAuditData>(trays);
            int trayCount = trayList.Count;
            PrinterAuditData tray = new PrinterAuditData(trays[0].Fields);
            bool found = TryReadTrayValue(device, prefix + Text(13534), tray, Field(11124));
            if (found)
            {
                found = TryReadTrayValue(device, prefix + Text(13611), tray, Field(11140));
            }

            if (found)
            {
                tray[Field(11156)] = trayCount;
                tray[Field(11160)] = Text(13688);
                tray[Field(11164)] = Constant(11168);
                if (!ContainsTray(auditData.Groups[Group(11172)], tray, Text(13688)))
                {
                    trayList.Add(tray);
                    auditData.Groups[Group(11176)] = trayList.ToArray();
                }
            }
        }

        /// <summary>
        /// Same as AddFirstOptionalTray with its own OIDs and the name Text(13851).
        /// </summary>
        private void AddSecondOptionalTray(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            PrinterAuditData[] trays;
            if (!auditData.Groups.TryGetValue(Group(11180), out trays))
                return;

            List<PrinterAuditData> trayList = new List<PrinterAuditData>(trays);
            int trayCount = trayList.Count;
            PrinterAuditData tray = new PrinterAuditData(trays[0].Fields);
            bool found = TryReadTrayValue(device, prefix + Text(13697), tray, Field(11192));
            if (found)
            {
                found = TryReadTrayValue(device, prefix + Text(13774), tray, Field(11208));
            }

            if (found)
            {
                tray[Field(11224)] = trayCount;
                tray[Field(11228)] = Text(13851);
                tray[Field(11232)] = Constant(11236);
                if (!ContainsTray(auditData.Groups[Group(11240)], tray, Text(13851)))
                {
                    trayList.Add(tray);
                    auditData.Groups[Group(11244)] = trayList.ToArray();
                }
            }
        }

        /// <summary>
        /// Same as the other optional trays with its own OIDs; the stored name is Text(14016) while
        /// ContainsTray is asked about Text(14039).
        /// </summary>
        private void AddThirdOptionalTray(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            PrinterAuditData[] trays;
            if (!auditData.Groups.TryGetValue(Group(11248), out trays))
                return;

            List<PrinterAuditData> trayList = new List<PrinterAuditData>(trays);
            int trayCount = trayList.Count;
            PrinterAuditData tray = new PrinterAuditData(trays[0].Fields);
            bool found = TryReadTrayValue(device, prefix + Text(13862), tray, Field(11260));
            if (found)
            {
                found = TryReadTrayValue(device, prefix + Text(13939), tray, Field(11276));
            }

            if (found)
            {
                tray[Field(11292)] = trayCount;
                tray[Field(11296)] = Text(14016);
                tray[Field(11300)] = Constant(11304);
                if (!ContainsTray(auditData.Groups[Group(11308)], tray, Text(14039)))
                {
                    trayList.Add(tray);
                    auditData.Groups[Group(11312)] = trayList.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns true when some existing tray's name field contains the given name ignoring case
        /// and a second field has the same text as the new tray's. If the new tray has a value in a
        /// further field, the existing tray's value for it must also contain the new one ignoring
        /// case. An empty name never matches, and a null array gives false.
        /// </summary>
        private bool ContainsTray(PrinterAuditData[] trays, PrinterAuditData tray, string name)
        {
            if (trays == null)
                return false;

            bool exists = false;
            foreach (PrinterAuditData existing in trays)
            {
                if (string.IsNullOrEmpty(name) || existing[Field(11324)] == null)
                    continue;
                if (!existing[Field(11328)].ToString().ToLower().Contains(name.ToLower()))
                    continue;
                if (existing[Field(11332)] == null || tray[Field(11336)] == null)
                    continue;
                if (existing[Field(11340)].ToString() != tray[Field(11344)].ToString())
                    continue;

                if (tray[Field(11348)] != null)
                {
                    if (tray[Field(11352)] == null)
                        continue;
                    if (existing[Field(11356)] == null)
                        continue;
                    if (!existing[Field(11360)].ToString().ToLower().Contains(tray[Field(11364)].ToString().ToLower()))
                        continue;
                }
                exists = true;
                break;
            }
            return exists;
        }

        /// <summary>
        /// Builds the 28 record keys on the first call and caches them in the static field; a key's
        /// index here is its case number in ReadSuppliesFromBlob and its place in the pruning rules
        /// there.
        /// </summary>
        private static string[] GetSupplyKeys()
        {
            if (_supplyKeys == null)
            {
                _supplyKeys = new string[]
                {
                    Text(14123), Text(14128), Text(14133), Text(14138), Text(14143), Text(14148), Text(14153),
                    Text(14158), Text(14163), Text(14168), Text(14173), Text(14178), Text(14183), Text(14188),
                    Text(14193), Text(14198), Text(14203), Text(14208), Text(14213), Text(14218), Text(14223),
                    Text(14228), Text(14233), Text(14238), Text(14243), Text(14248), Text(14253), Text(14258)
                };
            }
            return _supplyKeys;
        }

        /// <summary>
        /// Parses one walked value into supply rows. The value becomes a token string, either from
        /// its decoded text (non-empty prefix) or from BitConverter.ToString of its bytes (empty
        /// prefix); tokens are extracted with the Text(7913) pattern and read as consecutive
        /// records of key, length and data. Each record whose key is in GetSupplyKeys becomes one
        /// row with the values its case sets, overlapping records are then pruned, and the rows
        /// replace the group. When no row is built the group is removed.
        /// </summary>
        private void ReadSuppliesFromBlob(ResolveContext device, string prefix, PrinterAuditData auditData, AuditField[] fields)
        {
            Dictionary<string, PrinterAuditData> supplies = new Dictionary<string, PrinterAuditData>();
            try
            {
                SnmpVariableWrapper variable = device.Walk(prefix + Text(14050));
                List<string> tokens = new List<string>();
                string hex = "";
                if (!string.IsNullOrEmpty(prefix))
                {
                    hex = _inputEncoding.GetString(variable.AsBytes());
                    // Only lines of exactly one set length are kept, joined by Text(1234); all
                    // other lines are dropped.
                    string[] lines = hex.Split(new char[] { (char)Constant(11388) });
                    hex = "";
                    foreach (string line in lines)
                    {
                        if (line.Length == Constant(11396))
                        {
                            hex = hex + line + Text(1234);
                        }
                    }
                    hex = hex.Trim();
                }
                else
                {
                    byte[] bytes = variable.AsBytes();
                    // BitConverter.ToString writes each byte as two uppercase hex digits separated
                    // by hyphens, and every Text(5352) in that string is then replaced by
                    // Text(1234).
                    hex = BitConverter.ToString(bytes);
                    hex = hex.Replace(Text(5352), Text(1234));
                }

                Regex tokenRegex = new Regex(Text(7913));
                Match match = tokenRegex.Match(hex);
                if (match.Success)
                {
                    tokens.Add(match.Value);
                    // NextMatch on the same Match returns the same following match each time, so
                    // the call in the condition and the one in the body advance by exactly one
                    // match per iteration.
                    while (match.NextMatch().Success)
                    {
                        match = match.NextMatch();
                        tokens.Add(match.Value);
                    }
                }
                // With no tokens at all this index is -1 and throws, which the outer catch turns
                // into an empty result and the group's removal.
                if (tokens[tokens.Count - 1].ToUpper() == Text(7952))
                {
                    tokens.RemoveAt(tokens.Count - 1);
                }

                int position = Constant(11412);
                int length = Constant(11416);
                int next = Constant(11420);
                // The first call places position, length and next at the first record; a token
                // list too short for that throws into the outer catch.
                AdvanceOffsets(ref tokens, ref position, ref length, ref next);
                int supplyNumber = Constant(11424);
                // Both the record's key and the start of the following record must lie inside the
                // list.
                while (position < tokens.Count && next < tokens.Count)
                {
                    string key = tokens[position].ToUpper();
                    bool recognized = false;
                    string colorName = "";
                    string typeName = "";
                    int supplyType = Constant(11432);
                    int level = Constant(11436);
                    int capacity = Constant(11440);
                    int levelUnit = Constant(11444);
                    int rawValue;

                    // An unknown key gives -1, matches no case and leaves recognized false, but
                    // the offsets still advance, so the record is simply skipped.
                    int caseIndex = key == null ? -1 : Array.IndexOf(GetSupplyKeys(), key);
                    switch (caseIndex)
                    {
                        // Cases 0 and 1 share colour and type text and differ only in the supply
                        // type constant; both read the level with ReadScaledValue.
                        case 0:
                            colorName = Text(14263);
                            level = ReadScaledValue(tokens, position, length);
                            typeName = Text(14284);
                            supplyType = Constant(11564);
                            recognized = true;
                            break;
                        case 1:
                            colorName = Text(14263);
                            level = ReadScaledValue(tokens, position, length);
                            typeName = Text(14284);
                            supplyType = Constant(11572);
                            recognized = true;
                            break;
                        case 2:
                            colorName = Text(14263);
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            typeName = Text(14284);
                            supplyType = Constant(11580);
                            recognized = true;
                            break;
                        case 3:
                            colorName = Text(14263);
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            typeName = Text(14284);
                            supplyType = Constant(11588);
                            recognized = true;
                            break;
                        // Cases 4 and 5, like cases 24 to 27, leave the type text empty, so the
                        // type field is never written for them.
                        case 4:
                            colorName = Text(14016);
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            supplyType = Constant(11596);
                            recognized = true;
                            break;
                        case 5:
                            colorName = Text(14016);
                            level = ReadScaledValue(tokens, position, length);
                            supplyType = Constant(11604);
                            recognized = true;
                            break;
                        case 6:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14295);
                            typeName = Text(14284);
                            supplyType = Constant(11612);
                            recognized = true;
                            break;
                        case 7:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14295);
                            supplyType = Constant(11620);
                            typeName = Text(14284);
                            recognized = true;
                            break;
                        case 8:
                            rawValue = ReadScaledValue(tokens, position, length);
                            // Multiplication comes before the integer division, so truncation
                            // happens once: 3 * 10 / 4 gives 7, while 3 / 4 * 10 would give 0.
                            level = rawValue * Constant(11628) / Constant(11632);
                            colorName = Text(14318);
                            supplyType = Constant(11636);
                            typeName = Text(14284);
                            recognized = true;
                            break;
                        case 9:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14337);
                            typeName = Text(14358);
                            supplyType = Constant(11644);
                            recognized = true;
                            break;
                        case 10:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14337);
                            supplyType = Constant(11652);
                            typeName = Text(14358);
                            recognized = true;
                            break;
                        case 11:
                            rawValue = ReadScaledValue(tokens, position, length);
                            // Same scaled ratio as case 8, with its own multiplier and divisor
                            // constants; cases 14 and 17 follow the same pattern.
                            level = rawValue * Constant(11660) / Constant(11664);
                            colorName = Text(14367);
                            supplyType = Constant(11668);
                            typeName = Text(14358);
                            recognized = true;
                            break;
                        case 12:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14384);
                            typeName = Text(14411);
                            supplyType = Constant(11676);
                            recognized = true;
                            break;
                        case 13:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14384);
                            supplyType = Constant(11684);
                            typeName = Text(14411);
                            recognized = true;
                            break;
                        case 14:
                            rawValue = ReadScaledValue(tokens, position, length);
                            level = rawValue * Constant(11692) / Constant(11696);
                            colorName = Text(14426);
                            supplyType = Constant(11700);
                            typeName = Text(14411);
                            recognized = true;
                            break;
                        case 15:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14449);
                            typeName = Text(14474);
                            supplyType = Constant(11708);
                            recognized = true;
                            break;
                        case 16:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14449);
                            supplyType = Constant(11716);
                            typeName = Text(14474);
                            recognized = true;
                            break;
                        case 17:
                            rawValue = ReadScaledValue(tokens, position, length);
                            level = rawValue * Constant(11724) / Constant(11728);
                            colorName = Text(14487);
                            supplyType = Constant(11732);
                            typeName = Text(14474);
                            recognized = true;
                            break;
                        case 18:
                            colorName = Text(14508);
                            level = ReadScaledValue(tokens, position, length);
                            typeName = Text(14358);
                            supplyType = Constant(11740);
                            recognized = true;
                            break;
                        case 19:
                            colorName = Text(14508);
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            typeName = Text(14358);
                            supplyType = Constant(11748);
                            recognized = true;
                            break;
                        case 20:
                            colorName = Text(14527);
                            level = ReadScaledValue(tokens, position, length);
                            typeName = Text(14411);
                            supplyType = Constant(11756);
                            recognized = true;
                            break;
                        case 21:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14527);
                            typeName = Text(14411);
                            supplyType = Constant(11764);
                            recognized = true;
                            break;
                        case 22:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14552);
                            typeName = Text(14474);
                            supplyType = Constant(11772);
                            recognized = true;
                            break;
                        case 23:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(14552);
                            typeName = Text(14474);
                            supplyType = Constant(11780);
                            recognized = true;
                            break;
                        case 24:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(13688);
                            supplyType = Constant(11788);
                            recognized = true;
                            break;
                        case 25:
                            ReadLevelAndCapacity(tokens, position, length, ref level, ref capacity, ref levelUnit);
                            colorName = Text(13688);
                            supplyType = Constant(11796);
                            recognized = true;
                            break;
                        case 26:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14575);
                            supplyType = Constant(11804);
                            recognized = true;
                            break;
                        case 27:
                            level = ReadScaledValue(tokens, position, length);
                            colorName = Text(14596);
                            supplyType = Constant(11812);
                            recognized = true;
                            break;
                    }

                    // A field is written only when the template has it and the value moved off its
                    // unset constant; the level is also dropped when it exceeds an upper bound.
                    if (recognized)
                    {
                        PrinterAuditData supply = new PrinterAuditData(fields);
                        if (supply.HasField(Field(11820)) && !string.IsNullOrEmpty(colorName))
                        {
                            supply[Field(11824)] = colorName;
                        }
                        if (supply.HasField(Field(11828)) && supplyType != Constant(11832))
                        {
                            supply[Field(11836)] = supplyType;
                        }
                        if (supply.HasField(Field(11840)) && !string.IsNullOrEmpty(typeName))
                        {
                            supply[Field(11844)] = typeName;
                        }
                        if (supply.HasField(Field(11848)) && capacity != Constant(11852))
                        {
                            supply[Field(11856)] = capacity;
                        }
                        if (supply.HasField(Field(11860)) && level != Constant(11864) && level <= Constant(11868))
                        {
                            supply[Field(11872)] = level;
                        }
                        if (supply.HasField(Field(11876)) && levelUnit != Constant(11880))
                        {
                            supply[Field(11884)] = levelUnit;
                        }
                        // The running record number is stored without a HasField check and counts
                        // every recognized record, including ones later overwritten or pruned.
                        supply[Field(11888)] = supplyNumber;
                        supplyNumber++;
                        // A repeated key replaces the earlier row, so the last record with a given
                        // key wins.
                        supplies[key] = supply;
                    }

                    try
                    {
                        // A failure to read the next record's length ends the loop but keeps every
                        // row already built.
                        AdvanceOffsets(ref tokens, ref position, ref length, ref next);
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (supplies.Count > 0)
            {
                // Keys are pruned by their place in GetSupplyKeys. In each triple at places 6–8,
                // 9–11, 12–14 and 15–17 the first key present wins and the later ones are removed;
                // in the pairs 4–5, 0–1, 18–19, 20–21, 22–23 and 24–25 the first removes the
                // second. Places 2, 3, 26 and 27 are never removed. Within each triple the first
                // key is read by ReadScaledValue, the second by ReadLevelAndCapacity and the third
                // as a scaled ratio.
                if (supplies.ContainsKey(Text(14153)))
                {
                    supplies.Remove(Text(14158));
                    supplies.Remove(Text(14163));
                }
                else if (supplies.ContainsKey(Text(14158)))
                {
                    supplies.Remove(Text(14163));
                }

                if (supplies.ContainsKey(Text(14168)))
                {
                    supplies.Remove(Text(14173));
                    supplies.Remove(Text(14178));
                }
                else if (supplies.ContainsKey(Text(14173)))
                {
                    supplies.Remove(Text(14178));
                }

                if (supplies.ContainsKey(Text(14183)))
                {
                    supplies.Remove(Text(14188));
                    supplies.Remove(Text(14193));
                }
                else if (supplies.ContainsKey(Text(14188)))
                {
                    supplies.Remove(Text(14193));
                }

                if (supplies.ContainsKey(Text(14198)))
                {
                    supplies.Remove(Text(14203));
                    supplies.Remove(Text(14208));
                }
                else if (supplies.ContainsKey(Text(14203)))
                {
                    supplies.Remove(Text(14208));
                }

                if (supplies.ContainsKey(Text(14143)))
                    supplies.Remove(Text(14148));
                if (supplies.ContainsKey(Text(14123)))
                    supplies.Remove(Text(14128));
                if (supplies.ContainsKey(Text(14213)))
                    supplies.Remove(Text(14218));
                if (supplies.ContainsKey(Text(14223)))
                    supplies.Remove(Text(14228));
                if (supplies.ContainsKey(Text(14233)))
                    supplies.Remove(Text(14238));
                if (supplies.ContainsKey(Text(14243)))
                    supplies.Remove(Text(14248));

                // The new array is filled in the dictionary's enumeration order, which isn't
                // guaranteed to follow insertion once entries have been removed, and the loop then
                // numbers the rows by array position.
                auditData.Groups[Group(11900)] = new PrinterAuditData[supplies.Count];
                supplies.Values.CopyTo(auditData.Groups[Group(11904)], 0);
                for (int i = 0; i < auditData.Groups[Group(11928)].Length; i++)
                {
                    auditData.Groups[Group(11916)][i][Field(11920)] = i;
                }
                return;
            }
            // With no recognized record the group is removed from auditData.Groups rather than
            // left with its old rows.
            auditData.Groups.Remove(Group(11932));
        }

        /// <summary>
        /// Replaces the group with a single row built from the template: a fixed name, the value of
        /// one walked OID and a constant. Any failure, a throwing walk included, leaves the group
        /// as it was.
        /// </summary>
        private void ReadSingleEntry(ResolveContext device, string prefix, PrinterAuditData auditData, PrinterAuditData[] groupRows)
        {
            try
            {
                List<PrinterAuditData> rows = new List<PrinterAuditData>();
                SnmpVariableWrapper variable = device.Walk(prefix + Text(14617));
                PrinterAuditData row = new PrinterAuditData(groupRows[0].Fields);
                row[Field(11940)] = Text(14668);
                row[Field(11944)] = variable.Data;
                row[Field(11948)] = Constant(11952);
                rows.Add(row);
                auditData.Groups[Group(11956)] = rows.ToArray();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Probes one OID: when it has data the option rows come from the device, otherwise a
        /// default set is written. A probe that throws counts as no data.
        /// </summary>
        private void ReadOptions(ResolveContext device, string prefix, int timeout, PrinterAuditData auditData, PrinterAuditData[] groupRows)
        {
            try
            {
                SnmpVariableWrapper variable = null;
                try
                {
                    variable = device.Walk(prefix + Text(14679));
                }
                catch
                {
                }

                if (variable != null && variable.Data != null)
                {
                    ReadOptionsFromDevice(device, prefix, auditData, groupRows);
                }
                else
                {
                    AddDefaultOptions(device, prefix, timeout, auditData, groupRows);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one row from up to four walked values, each left unset when missing, plus
        /// constant fields; one value is prefixed with Text(14785). The group is replaced by this
        /// single row, or left as it was when any walk throws.
        /// </summary>
        private void ReadOptionsFromDevice(ResolveContext device, string prefix, PrinterAuditData auditData, PrinterAuditData[] groupRows)
        {
            try
            {
                List<PrinterAuditData> rows = new List<PrinterAuditData>();
                PrinterAuditData row = new PrinterAuditData(groupRows[0].Fields);

                SnmpVariableWrapper variable = device.Walk(prefix + Text(14732));
                if (variable != null && variable.Data != null)
                {
                    row[Field(11964)] = Text(14785) + variable.Data.ToString();
                }

                variable = device.Walk(prefix + Text(14812));
                if (variable != null && variable.Data != null)
                {
                    row[Field(11968)] = variable.Data.ToString();
                }

                // This constant goes in only when the template has the field, unlike the last
                // constant below, which is written unconditionally.
                if (row.HasField(Field(11972)))
                {
                    row[Field(11976)] = Constant(11980);
                }

                variable = device.Walk(prefix + Text(14865));
                if (variable != null && variable.Data != null)
                {
                    row[Field(11984)] = variable.Data.ToString();
                }

                variable = device.Walk(prefix + Text(14918));
                if (variable != null && variable.Data != null)
                {
                    row[Field(11988)] = variable.Data.ToString();
                }

                row[Field(11992)] = Constant(11996);
                rows.Add(row);
                auditData.Groups[Group(12000)] = rows.ToArray();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes two fixed rows and, when HasOptionInstalled reports true, a third; a failure in
        /// that check, including a failed HTTP request, just omits the third row. The group is
        /// replaced in every case.
        /// </summary>
        private void AddDefaultOptions(ResolveContext device, string prefix, int timeout, PrinterAuditData auditData, PrinterAuditData[] groupRows)
        {
            List<PrinterAuditData> rows = new List<PrinterAuditData>();

            PrinterAuditData row = new PrinterAuditData(groupRows[0].Fields);
            row[Field(12008)] = Text(14971);
            row[Field(12012)] = Constant(12016);
            row[Field(12020)] = Constant(12024);
            row[Field(12028)] = Constant(12032);
            row[Field(12036)] = Constant(12040);
            rows.Add(row);

            row = new PrinterAuditData(groupRows[0].Fields);
            row[Field(12048)] = Text(14992);
            row[Field(12052)] = Constant(12056);
            row[Field(12060)] = Constant(12064);
            row[Field(12068)] = Constant(12072);
            row[Field(12076)] = Text(14284);
            row[Field(12080)] = Constant(12084);
            rows.Add(row);

            try
            {
                bool installed = HasOptionInstalled(device, prefix, timeout);
                if (installed)
                {
                    row = new PrinterAuditData(groupRows[0].Fields);
                    row[Field(12092)] = Text(15015);
                    row[Field(12096)] = Constant(12100);
                    row[Field(12104)] = Constant(12108);
                    row[Field(12112)] = Constant(12116);
                    row[Field(12120)] = Text(14284);
                    row[Field(12124)] = Constant(12128);
                    rows.Add(row);
                }
            }
            catch (Exception)
            {
            }
            auditData.Groups[Group(12132)] = rows.ToArray();
        }

        /// <summary>
        /// Asks SNMP first: a walked value equal to Text(15083) means installed. Otherwise a page
        /// is fetched over HTTP at a URL built around the device address, and the option counts as
        /// installed when the lower-cased page contains both marker texts. Exceptions from the HTTP
        /// request are not caught here and reach the caller.
        /// </summary>
        private bool HasOptionInstalled(ResolveContext device, string prefix, int timeout)
        {
            bool installed = false;
            SnmpVariableWrapper variable = null;
            try
            {
                variable = device.Walk(prefix + Text(15028));
            }
            catch (Exception)
            {
            }

            if (variable != null && !string.IsNullOrEmpty(Convert.ToString(variable.Data)))
            {
                if (variable.Data.ToString() == Text(15083))
                {
                    return true;
                }
            }

            string page = PrintingUtil.GetOverHttp(Text(6572) + device.Address + Text(15088), timeout);
            if (!string.IsNullOrEmpty(page))
            {
                page = page.ToLower();
                if (page.Contains(Text(15113).ToLower()) && page.Contains(Text(15138).ToLower()))
                {
                    installed = true;
                }
            }
            return installed;
        }

        /// <summary>
        /// Reads the record's value with ComputeDigest and compares it with two special values: the
        /// first sets only the capacity, the second sets capacity and level, and any other value
        /// leaves both as the caller set them. The level unit is set in every case, and the raw
        /// value is returned.
        /// </summary>
        private static int ReadLevelAndCapacity(List<string> tokens, int position, int length, ref int level, ref int capacity, ref int levelUnit)
        {
            int value = ComputeDigest(tokens, position, length);
            if (value == Constant(12148))
            {
                capacity = Constant(12152);
            }
            else if (value == Constant(12156))
            {
                capacity = Constant(12160);
                level = Constant(12164);
            }
            levelUnit = Constant(12168);
            return value;
        }

        /// <summary>
        /// Concatenates the data tokens from a set offset after position, for i from a start
        /// constant up to length inclusive, parses the joined text with Convert.ToInt32 in a
        /// constant base and divides by a constant with integer division. Convert.ToInt32 accepts
        /// only bases 2, 8, 10 and 16 and throws on text it can't parse or that is too long for an
        /// int, which ends the parse in ReadSuppliesFromBlob.
        /// </summary>
        private static int ReadScaledValue(List<string> tokens, int position, int length)
        {
            string hex = "";
            for (int i = Constant(12176); i <= length; i++)
            {
                hex = hex + tokens[position + Constant(12180) + i];
            }
            return Convert.ToInt32(hex, Constant(12188)) / Constant(12192);
        }

        /// <summary>
        /// Same token concatenation as ReadScaledValue, but the parsed number is returned unscaled;
        /// both rely on the record layout that AdvanceOffsets steps through.
        /// </summary>
        public static int ComputeDigest(List<string> tokens, int position, int length)
        {
            string hex = "";
            for (int i = Constant(12200); i <= length; i++)
            {
                hex = hex + tokens[position + Constant(12204) + i];
            }
            return Convert.ToInt32(hex, Constant(12212));
        }

        /// <summary>
        /// Walks each field's subtree like CollectGroupTable, but starts from the group's existing
        /// rows and stores the result itself. One field is turned from a raw count into a date
        /// after bootTime, another is decoded as text, and an unset index field is filled from the
        /// OID's last component. Rows whose checked field trims to Text(15153) are dropped; when
        /// nothing was read the group is removed.
        /// </summary>
        private static void WalkGroupWithDates(DateTime? bootTime, AuditGroup group, AuditField[] fields, string[] oids, ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            PrinterAuditData[] groupData;
            if (!auditData.Groups.TryGetValue(group, out groupData))
                return;

            List<PrinterAuditData> rows = new List<PrinterAuditData>(groupData);
            bool success = false;
            for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
            {
                if (!groupData[0].HasField(fields[fieldIndex]) || string.IsNullOrEmpty(oids[fieldIndex]))
                    continue;

                int rowIndex = 0;
                string rootOid = oids[fieldIndex];
                string oid = rootOid;
                SnmpErrorStatus status;
                SnmpVariableWrapper variable;
                do
                {
                    try
                    {
                        variable = device.GetNext(prefix + oid, out status);
                        if (variable == null || variable.Data == null || !variable.Oid.Contains(rootOid))
                            break;

                        oid = variable.Oid;
                        if (rowIndex >= rows.Count)
                        {
                            rows.Add(new PrinterAuditData(groupData[0].Fields));
                        }

                        if ((int)fields[fieldIndex] == Constant(12236))
                        {
                            uint seconds;
                            if (uint.TryParse(variable.Data.ToString(), out seconds))
                            {
                                // The date is set only with a known boot time and a count at or
                                // above the threshold; a divisor d and a count n give bootTime
                                // plus n/d seconds.
                                if (bootTime.HasValue && seconds >= (uint)Constant(12244))
                                {
                                    DateTime start = bootTime.Value;
                                    rows[rowIndex][fields[fieldIndex]] = start.AddSeconds(seconds / DoubleConstant(12248));
                                }
                            }
                        }
                        else if ((int)fields[fieldIndex] == Constant(12256))
                        {
                            string text = _inputEncoding.GetString(variable.AsBytes());
                            if (!string.IsNullOrEmpty(text))
                            {
                                rows[rowIndex][fields[fieldIndex]] = PrintingUtil.DecodeEscapedText(text, _inputEncoding);
                            }
                        }
                        else
                        {
                            rows[rowIndex][fields[fieldIndex]] = variable.Data;
                        }

                        if (rows[rowIndex] != null)
                        {
                            // The index field must be among the fields passed in, since its column
                            // is found with Array.IndexOf; otherwise the lookup throws and the
                            // catch ends this column.
                            if (rows[rowIndex][fields[Array.IndexOf(fields, Field(12260))]] == null)
                            {
                                // The text after the last occurrence of a separator character,
                                // offset by a constant, is parsed as the row's index.
                                string suffix = variable.Oid.Substring(variable.Oid.LastIndexOf((char)Constant(12264)) + Constant(12268));
                                int index;
                                if (int.TryParse(suffix, out index))
                                {
                                    rows[rowIndex][fields[Array.IndexOf(fields, Field(12272))]] = index;
                                }
                            }
                        }
                        success = true;
                        rowIndex++;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                } while (variable.Data != null && variable.Oid.Contains(rootOid));
            }

            // Rows are collected first and removed afterwards because a List can't be changed
            // while foreach enumerates it.
            List<PrinterAuditData> absentRows = new List<PrinterAuditData>();
            foreach (PrinterAuditData row in rows)
            {
                if (row[Field(12288)] != null && row[Field(12292)].ToString().Trim() == Text(15153))
                {
                    absentRows.Add(row);
                }
            }
            foreach (PrinterAuditData row in absentRows)
            {
                rows.Remove(row);
            }

            if (success)
            {
                auditData.Groups[group] = rows.ToArray();
                return;
            }
            // A walk that wrote nothing removes the group entirely, even though it existed on
            // entry.
            auditData.Groups.Remove(group);
        }

        /// <summary>
        /// Mirrors ReadSuppliesInBlocks for Group(12300)'s nine fields: indexed blocks continue
        /// until the row count stops matching the block arithmetic or
        /// PrintingUtil.HasEmptyAuditState is false for the row at firstIndex.
        /// </summary>
        private void ReadCountersInBlocks(ResolveContext device, string prefix, PrinterAuditData auditData, string model)
        {
            PrinterAuditData[] counters;
            try
            {
                int firstIndex = Constant(12296);
                bool hasMore;
                do
                {
                    AuditField[] fields = new AuditField[]
                    {
                        Field(12312), Field(12320), Field(12328), Field(12336), Field(12344),
                        Field(12352), Field(12360), Field(12368), Field(12376)
                    };
                    // The first and last fields have empty OIDs, so ReadIndexedGroup never
                    // requests them.
                    string[] oids = new string[]
                    {
                        string.Empty, Text(15162), Text(15209), Text(15256), Text(15303),
                        Text(15350), Text(15397), Text(15444), string.Empty
                    };
                    ReadIndexedGroup(Group(12300), fields, oids, device, prefix, auditData, model, firstIndex, firstIndex + Constant(12420), Field(12424));

                    if (!auditData.Groups.TryGetValue(Group(12428), out counters))
                        break;
                    if (counters.Length != firstIndex + Constant(12432))
                        break;

                    hasMore = PrintingUtil.HasEmptyAuditState(counters[firstIndex]);
                    firstIndex += Constant(12436);
                } while (hasMore);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the collection in a fixed order: scalar fields first, then the group readers, each
        /// gated by HasField or by the group being present, then colour mode and the capability
        /// flag, and finally removal of any placeholder group. Model-text prefixes and the SNMP
        /// prefix choose among alternative readers, and most steps swallow their own failures so
        /// the rest still run.
        /// </summary>
        void IAuditHandler.Collect(ResolveContext device, string prefix, PrinterAuditData auditData, int timeout, string model, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            PrinterAuditData[] existing;
            PrinterAuditData[] groupRows;
            // Set first because the decoding steps below, and helpers such as ReadSuppliesFromBlob
            // and WalkGroupWithDates, read this static field.
            _inputEncoding = device.InputEncoding;
            bool addedPlaceholder = false;

            // When the field is requested and Group(12452) is absent, a one-row placeholder with
            // seven fields is added; the flag records this so that MarkSupplies is skipped and the
            // placeholder is removed at the end.
            if (auditData.HasField(Field(12448)))
            {
                if (!auditData.Groups.TryGetValue(Group(12452), out existing))
                {
                    addedPlaceholder = true;
                    AuditField[] placeholderFields = new AuditField[]
                    {
                        Field(12480), Field(12488), Field(12496), Field(12504), Field(12512), Field(12520), Field(12528)
                    };
                    auditData.Groups.Add(Group(12460), new PrinterAuditData[] { new PrinterAuditData(placeholderFields) });
                }
            }

            if (auditData.HasField(Field(12532)))
            {
                // An address whose text equals Text(12221) gets a fixed name; any other goes
                // through reverse DNS, and when that throws the address text itself is stored.
                if (device.Address.ToString() == Text(12221))
                {
                    auditData[Field(12536)] = Text(15491);
                }
                else
                {
                    try
                    {
                        auditData[Field(12540)] = Dns.GetHostEntry(device.Address).HostName;
                    }
                    catch
                    {
                        auditData[Field(12544)] = device.Address.ToString();
                    }
                }
            }

            if (auditData.HasField(Field(12548)))
            {
                ReadMacAddressField(device, prefix, auditData);
            }

            // Both fields take their OID lists from fieldOids and keep the values of the first
            // root that returns any.
            if (auditData.HasField(Field(12552)))
            {
                ReadJoinedValues(device, prefix, auditData, fieldOids, Field(12556));
            }

            if (auditData.HasField(Field(12560)))
            {
                ReadJoinedValues(device, prefix, auditData, fieldOids, Field(12564));
            }

            if (auditData.HasField(Field(12568)))
            {
                // The serial is read only when no earlier step set it; under a Text(210) prefix it
                // is normalised with Text(15559) removed, which also turns it into a string.
                if (auditData[Field(12572)] == null)
                {
                    try
                    {
                        // A null reply throws on .Data and is swallowed, leaving the field unset.
                        object serial = device.Get(prefix + Text(15510)).Data;
                        if (serial != null)
                        {
                            if (prefix.Contains(Text(210)))
                            {
                                string serialText = serial.ToString();
                                serial = PrintingUtil.NormalizeSerialNumber(serialText).Replace(Text(15559), "");
                            }
                            auditData[Field(12576)] = serial;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Reads entries at consecutive indexes from a start constant until the status is no
            // longer none or a Get throws; each is decoded, suffixed with Text(2899), and all are
            // joined with Text(1234). There is no count limit besides the device's answer, and an
            // exception after the Get, such as a null reply, reaches the outer catch and drops
            // every entry read so far.
            if (auditData.HasField(Field(12580)))
            {
                try
                {
                    List<string> entries = new List<string>();
                    string baseOid = prefix + Text(15564);
                    int index = Constant(12584);
                    while (true)
                    {
                        SnmpErrorStatus status = (SnmpErrorStatus)Constant(12588);
                        SnmpVariableWrapper variable = null;
                        try
                        {
                            variable = device.Get(baseOid + index, out status);
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        if (status != SnmpErrorStatus.SNMP_ERROR_NONE)
                            break;

                        string text = _inputEncoding.GetString(variable.AsBytes());
                        if (!string.IsNullOrEmpty(text))
                        {
                            text = PrintingUtil.DecodeEscapedText(text, _inputEncoding);
                        }
                        entries.Add(text + Text(2899));
                        index++;
                    }
                    if (entries.Count > 0)
                    {
                        auditData[Field(12600)] = string.Join(Text(1234), entries.ToArray());
                    }
                }
                catch (Exception)
                {
                }
            }

            if (auditData.HasField(Field(12604)))
            {
                if (auditData[Field(12608)] == null)
                {
                    try
                    {
                        auditData[Field(12612)] = device.Get(prefix + Text(15617)).Data;
                    }
                    catch
                    {
                    }
                }
            }

            // Unlike the neighbouring fields, this one is overwritten even when already set.
            if (auditData.HasField(Field(12616)))
            {
                try
                {
                    auditData[Field(12620)] = device.Get(prefix + Text(15658)).Data;
                }
                catch
                {
                }
            }

            if (auditData.HasField(Field(12624)))
            {
                try
                {
                    SnmpVariableWrapper variable = device.Get(prefix + Text(15707));
                    // The bytes are copied into a fresh array of the reply's length, but only a
                    // constant count; a larger count throws and a smaller one leaves trailing
                    // zeros. ApplyByteOrder may then cut or reverse them, and new Guid(byte[])
                    // throws unless exactly 16 bytes remain, which leaves the field unset.
                    byte[] bytes = new byte[variable.AsBytes().Length];
                    Array.Copy(variable.AsBytes(), bytes, Constant(12628));
                    byte[] ordered = ApplyByteOrder(auditData, bytes);
                    auditData[Field(12632)] = new Guid(ordered);
                }
                catch (Exception)
                {
                }
            }

            if (auditData.Groups.TryGetValue(Group(12636), out groupRows))
            {
                // A prefix starting with Text(1560) reads supplies in indexed blocks only;
                // otherwise model checks pick the readers, and the generic table read, tray
                // readers and configured fields run only while AnySupplyEmpty is false.
                if (prefix.StartsWith(Text(1560)))
                {
                    ReadSuppliesInBlocks(device, prefix, auditData, model);
                }
                else
                {
                    if (PrintingUtil.MatchesDeviceModel(model, auditData))
                    {
                        ReadSuppliesFromBlob(device, prefix, auditData, groupRows[0].Fields);
                    }
                    if (model.StartsWith(Text(1926)) || model.StartsWith(Text(1963)))
                    {
                        ReadSingleEntry(device, prefix, auditData, groupRows);
                    }
                    if (model.StartsWith(Text(15756)))
                    {
                        ReadSuppliesWithTypeMap(device, prefix, auditData);
                    }
                    if (PrintingUtil.IsKnownDeviceName(model))
                    {
                        ReadOptions(device, prefix, timeout, auditData, groupRows);
                    }
                    if (!AnySupplyEmpty(auditData))
                    {
                        AuditField[] fields = new AuditField[] { Field(12652), Field(12660), Field(12668), Field(12676), Field(12684), Field(12692) };
                        string[] oids = new string[] { Text(12490), Text(12537), Text(12584), Text(12631), Text(12678), string.Empty };
                        // Reads the generic supply table; its rows replace the group only when
                        // something was read.
                        PrinterAuditData[] rows = CollectGroupTable(fields, oids, device, prefix, auditData);
                        if (rows != null)
                        {
                            auditData.Groups[Group(12724)] = rows;
                        }

                        if (model.StartsWith(Text(2084)) || model.StartsWith(Text(2119)))
                        {
                            try
                            {
                                ReadExtraTrays(device, prefix, auditData);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (model.StartsWith(Text(15789)))
                        {
                            try
                            {
                                ReadTrayStatus(device, prefix, auditData);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (model.StartsWith(Text(15824)))
                        {
                            try
                            {
                                ReadConfiguredFields(device, prefix, timeout, auditData);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // After either path a group is removed whenever AnySupplyEmpty reports false.
                if (!AnySupplyEmpty(auditData))
                {
                    auditData.Groups.Remove(Group(12728));
                }
            }

            // For each row, stopping at the first that lacks the field, an index above a threshold
            // selects a walked OID; the value, null when not fetched, is stored, and a walk that
            // throws also clears a second field. FillColorantNames then fills in missing colourant
            // names.
            if (auditData.Groups.TryGetValue(Group(12732), out groupRows))
            {
                foreach (PrinterAuditData row in groupRows)
                {
                    if (!row.HasField(Field(12740)))
                        break;

                    object value = null;
                    try
                    {
                        int index = Convert.ToInt32(row[Field(12744)]);
                        if (index > Constant(12748))
                        {
                            try
                            {
                                value = device.Walk(prefix + string.Format(Text(15855), index)).Data;
                            }
                            catch
                            {
                                row[Field(12752)] = null;
                            }
                        }
                        row[Field(12756)] = value;
                    }
                    catch
                    {
                    }
                }
                FillColorantNames(groupRows);
            }

            if (auditData.Groups.TryGetValue(Group(12764), out groupRows))
            {
                // Only for models containing Text(15914). The status-page counter is updated
                // first; rows then get a constant when another field equals Text(15957) and the
                // model-name field exactly matches one of SpecialModelNames; finally each row, up
                // to the first that lacks the field, gets a value read with increasing timeouts.
                if (model.Contains(Text(15914)))
                {
                    try
                    {
                        UpdateCounterFromStatusPage(device, prefix, groupRows);
                        if (auditData.HasField(Field(12768)) && auditData.HasField(Field(12772))
                            && string.Equals(auditData[Field(12776)] as string, Text(15957)))
                        {
                            string modelName = auditData[Field(12780)] as string;
                            for (int i = 0; i < SpecialModelNames.Length; i++)
                            {
                                if (string.Equals(modelName, SpecialModelNames[i]))
                                {
                                    foreach (PrinterAuditData row in groupRows)
                                    {
                                        if (!row.HasField(Field(12792)))
                                            break;
                                        row[Field(12796)] = Constant(12800);
                                    }
                                    break;
                                }
                            }
                        }

                        // Row numbers start after a constant and advance per row, so the nth row
                        // is paired with the nth number.
                        int rowNumber = Constant(12812);
                        foreach (PrinterAuditData row in groupRows)
                        {
                            if (!row.HasField(Field(12820)))
                                break;

                            rowNumber += Constant(12824);
                            object value = ReadWithIncreasingTimeout(device, prefix, rowNumber);
                            if (value != null)
                            {
                                if (prefix.Contains(Text(210)))
                                {
                                    string text = value.ToString();
                                    value = PrintingUtil.NormalizeSerialNumber(text);
                                }
                                row[Field(12828)] = value;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            if (auditData.Groups.TryGetValue(Group(12836), out groupRows))
            {
                // For models starting with Text(15962), rows whose type parses to one of two enum
                // values get a value from consecutive supply indexes, and only those rows advance
                // the index. When the value lies between two limits it is copied to a second field
                // and a third field gets a constant.
                if (model.StartsWith(Text(15962)))
                {
                    int supplyIndex = Constant(12840);
                    try
                    {
                        foreach (PrinterAuditData row in groupRows)
                        {
                            if (!row.HasField(Field(12848)))
                                break;
                            if (!row.HasField(Field(12852)))
                                break;

                            // Enum.Parse throws on text that is neither a member name nor a
                            // number, and that throw reaches the outer catch, ending the loop for
                            // all remaining rows.
                            ConsumableTypes type = (ConsumableTypes)Enum.Parse(typeof(ConsumableTypes), row[Field(12856)].ToString(), Constant(12860) != 0);
                            if ((int)type == Constant(12864) || (int)type == Constant(12868))
                            {
                                try
                                {
                                    supplyIndex += Constant(12876);
                                    row[Field(12872)] = device.Walk(prefix + string.Format(Text(15999), supplyIndex)).Data;
                                    // The unboxing cast throws when the value isn't a boxed int;
                                    // the inner catch then skips only this row.
                                    if (row[Field(12880)] != null && (int)row[Field(12884)] >= Constant(12888))
                                    {
                                        if ((int)row[Field(12892)] <= Constant(12896))
                                        {
                                            row[Field(12900)] = row[Field(12904)];
                                            row[Field(12908)] = Constant(12912);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            if (auditData.Groups.TryGetValue(Group(12920), out groupRows))
            {
                if (auditData.HasField(Field(12924)))
                {
                    try
                    {
                        auditData[Field(12928)] = device.Walk(prefix + Text(16072)).Data;
                    }
                    catch
                    {
                    }
                }

                if (auditData.HasField(Field(12932)))
                {
                    try
                    {
                        auditData[Field(12936)] = device.Walk(prefix + Text(16123)).Data;
                    }
                    catch
                    {
                    }
                }

                DateTime? bootTime = null;
                if (auditData.HasField(Field(12940)))
                {
                    try
                    {
                        int upTime;
                        // The boot time is now shifted by (c − u/d) seconds for a constant c,
                        // uptime u and divisor d. It is read back from the record so
                        // WalkGroupWithDates can date the rows, and any failure leaves it null so
                        // those dates are skipped.
                        if (int.TryParse(device.Walk(prefix + Text(16174)).Data.ToString(), out upTime))
                        {
                            auditData[Field(12948)] = DateTime.Now.AddSeconds(DoubleConstant(12952) - upTime / DoubleConstant(12960));
                            bootTime = (DateTime)auditData[Field(12968)];
                        }
                    }
                    catch
                    {
                        bootTime = null;
                    }
                }

                // As with supplies, a Text(1560) prefix switches to indexed block reads, which get
                // no boot time; otherwise the nine columns are walked and dated.
                if (prefix.StartsWith(Text(1560)))
                {
                    ReadCountersInBlocks(device, prefix, auditData, model);
                }
                else
                {
                    AuditField[] fields = new AuditField[]
                    {
                        Field(12984), Field(12992), Field(13000), Field(13008), Field(13016),
                        Field(13024), Field(13032), Field(13040), Field(13048)
                    };
                    string[] oids = new string[]
                    {
                        string.Empty, Text(15162), Text(15209), Text(15256), Text(15303),
                        Text(15350), Text(15397), Text(15444), Text(16215)
                    };
                    WalkGroupWithDates(bootTime, Group(12972), fields, oids, device, prefix, auditData);
                }
            }

            // The colour mode comes from the supply rows, or from the device when those give the
            // sentinel; it sets a boolean field that is still unset, with mode 0 picking one
            // constant and every other non-sentinel mode the other.
            int colorMode = DetermineColorMode(auditData);
            if (colorMode == Constant(13092))
            {
                colorMode = ReadColorModeFromDevice(device, prefix);
            }

            if (auditData.HasField(Field(13096)))
            {
                if (auditData[Field(13100)] == null && colorMode != Constant(13104))
                {
                    if (colorMode == 0)
                    {
                        auditData[Field(13108)] = Constant(13112) != 0;
                    }
                    else
                    {
                        auditData[Field(13116)] = Constant(13120) != 0;
                    }
                }
            }

            // Supplies are marked only for mode 0 and only when no placeholder group was added.
            if (!addedPlaceholder && colorMode == 0)
            {
                MarkSupplies(auditData);
            }

            if (auditData.HasField(Field(13124)))
            {
                if (auditData[Field(13128)] == null)
                {
                    ReadCapabilityFlag(device, prefix, auditData);
                }
            }

            // The placeholder added at the start is removed last, after every step that could read
            // it.
            if (addedPlaceholder)
            {
                auditData.Groups.Remove(Group(13132));
            }
        }

        /// <summary>
        /// Chooses the MAC address OIDs by two fields' texts: when one contains Text(16262) and
        /// another starts with Text(16277), only Text(16282) is tried, otherwise two OIDs in turn.
        /// The interface index is looked up once and shared by both tries, and the first non-empty
        /// address is stored.
        /// </summary>
        private static void ReadMacAddressField(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            List<string> oids = new List<string>();
            if (auditData[Field(13136)] != null
                && auditData[Field(13140)].ToString().ToLower().Contains(Text(16262))
                && auditData[Field(13144)] != null
                && auditData[Field(13148)].ToString().ToLower().StartsWith(Text(16277)))
            {
                oids.Add(Text(16282));
            }
            else
            {
                oids.Add(Text(16327));
                oids.Add(Text(16366));
            }

            int interfaceIndex = FindInterfaceIndex(device, prefix, Text(16419));
            foreach (string oid in oids)
            {
                string address = ReadMacAddress(device, prefix, oid, interfaceIndex);
                if (!string.IsNullOrEmpty(address))
                {
                    auditData[Field(13152)] = address;
                    break;
                }
            }
        }

        /// <summary>
        /// Prepares bytes for a Guid and orders them by manufacturer and model. When the
        /// upper-cased combined text contains Text(7081) and the data is longer than a limit, only
        /// the last bytes go into a fixed-size array; otherwise a constant count is copied into an
        /// array of the data's length, which throws when that count exceeds it. Then only the first
        /// ByteOrderTable pattern matching the text, with options from a constant, decides whether
        /// the whole array is reversed.
        /// </summary>
        public byte[] ApplyByteOrder(PrinterAuditData auditData, byte[] data)
        {
            byte[] result;
            // A missing manufacturer or model counts as empty text in the combined description.
            string manufacturer = auditData[Field(13156)] != null ? auditData[Field(13160)].ToString() : "";
            string modelName = auditData[Field(13164)] != null ? auditData[Field(13168)].ToString() : "";
            string description = manufacturer + modelName;

            if (description.ToUpper().Contains(Text(7081)) && data.Length > Constant(13172))
            {
                result = new byte[Constant(13176)];
                Array.Copy(data, data.Length - Constant(13180), result, Constant(13184), Constant(13188));
            }
            else
            {
                result = new byte[data.Length];
                Array.Copy(data, result, Constant(13192));
            }

            // Hashtable enumeration order is unspecified, so when several patterns match, which
            // one applies isn't fixed by the table's contents alone.
            foreach (string pattern in ByteOrderTable.Keys)
            {
                Regex regex = new Regex(pattern, (RegexOptions)Constant(13196));
                if (!regex.IsMatch(description))
                    continue;

                string[] values = ((string)ByteOrderTable[pattern]).Split(new char[] { (char)Constant(13208) });
                List<string> models = new List<string>(values.Length);
                models.AddRange(values);
                // A marker in the first entry turns the list into the set of models to reverse;
                // without it the list names models to keep and every other model is reversed. The
                // marker is removed before comparing, and the model match is exact and
                // case-sensitive.
                if (models[0].Contains(Text(16460)))
                {
                    models[0] = models[0].Replace(Text(16460), "");
                    if (models.Contains(modelName))
                    {
                        Array.Reverse(result);
                    }
                    break;
                }

                if (!models.Contains(modelName))
                {
                    Array.Reverse(result);
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Tries a Walk at the normal timeout, then a Get at the timeout times one constant, then a
        /// Get at the timeout times another, returning the first non-null data. Both multipliers
        /// apply to the saved original, the finally block restores it, and a throw on the last
        /// attempt gives null.
        /// </summary>
        private object ReadWithIncreasingTimeout(ResolveContext device, string prefix, int index)
        {
            int timeout = device.Timeout;
            object value = null;
            string oid = prefix + string.Format(Text(16475), index);
            try
            {
                try
                {
                    value = device.Walk(oid).Data;
                }
                catch
                {
                }
                if (value != null)
                {
                    return value;
                }

                device.Timeout = timeout * Constant(13224);
                try
                {
                    value = device.Get(oid).Data;
                }
                catch
                {
                }
                if (value != null)
                {
                    return value;
                }

                device.Timeout = timeout * Constant(13228);
                value = device.Get(oid).Data;
            }
            catch
            {
            }
            finally
            {
                device.Timeout = timeout;
            }
            return value;
        }

        /// <summary>
        /// Updates the first row only when the group has exactly a set number of rows, a field is
        /// set and a status field equals a constant; a counter read from the device's status text
        /// replaces the value when it is at or above a threshold. The status value must be a boxed
        /// int, otherwise the cast throws and nothing changes.
        /// </summary>
        private void UpdateCounterFromStatusPage(ResolveContext device, string prefix, PrinterAuditData[] rows)
        {
            try
            {
                if (rows.Length != Constant(13232) || rows[0][Field(13240)] == null)
                {
                    return;
                }

                int status = (int)rows[0][Field(13248)];
                if (status != Constant(13252))
                {
                    return;
                }

                int count = ReadCounterFromStatus(device, prefix);
                if (count >= Constant(13256))
                {
                    rows[0][Field(13264)] = count;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches the Text(16637) pattern against the decoded status text and parses its named
        /// group as an int; no match or an unparsable number gives a fixed constant. A walk that
        /// throws or returns null data is not caught here.
        /// </summary>
        private int ReadCounterFromStatus(ResolveContext device, string prefix)
        {
            SnmpVariableWrapper variable = device.Walk(prefix + Text(16566));
            Regex regex = new Regex(Text(16637));
            string text = PrintingUtil.DecodeEscapedText(variable.Data.ToString(), _inputEncoding);
            Match match = regex.Match(text);
            int value;
            if (match.Success)
            {
                string number = match.Groups[Text(16700)].Value;
                if (int.TryParse(number, out value))
                {
                    return value;
                }
            }
            return Constant(13268);
        }

        /// <summary>
        /// True as soon as one supply has an empty state according to
        /// PrintingUtil.HasEmptySupplyState. Without the group, or with a null record, the result
        /// is a constant read as a boolean.
        /// </summary>
        private static bool AnySupplyEmpty(PrinterAuditData auditData)
        {
            PrinterAuditData[] supplies = null;
            if (auditData != null)
            {
                auditData.Groups.TryGetValue(Group(13272), out supplies);
                if (supplies != null)
                {
                    bool found = false;
                    foreach (PrinterAuditData supply in supplies)
                    {
                        if (PrintingUtil.HasEmptySupplyState(supply))
                        {
                            found = true;
                            break;
                        }
                    }
                    return found;
                }
                return Constant(13292) != 0;
            }
            return Constant(13296) != 0;
        }

        /// <summary>
        /// Sets a field to Text(13316) on every colourant supply that has a value in the checked
        /// field; all other supplies are left unchanged.
        /// </summary>
        private static void MarkSupplies(PrinterAuditData auditData)
        {
            PrinterAuditData[] supplies;
            if (auditData.Groups.TryGetValue(Group(13300), out supplies))
            {
                foreach (PrinterAuditData supply in supplies)
                {
                    if (supply[Field(13308)] != null && IsColorantSupply(supply))
                    {
                        supply[Field(13312)] = Text(13316);
                    }
                }
            }
        }

        /// <summary>
        /// Scanning stops at the first colour supply. The black-only result requires black without
        /// any colour. With no colourant supply, or on a read failure, the sentinel is returned.
        /// </summary>
        private static int DetermineColorMode(PrinterAuditData auditData)
        {
            PrinterAuditData[] supplies;
            if (auditData.Groups.TryGetValue(Group(13320), out supplies))
            {
                try
                {
                    bool hasColor = false;
                    bool hasBlack = false;
                    bool hasColorant = false;
                    foreach (PrinterAuditData supply in supplies)
                    {
                        if (supply[Field(13340)] != null && IsColorantSupply(supply))
                        {
                            hasColorant = true;
                            if (IsColor(supply))
                            {
                                hasColor = true;
                                break;
                            }
                            if (IsBlack(supply))
                            {
                                hasBlack = true;
                            }
                        }
                    }

                    // With colourant supplies but neither black nor colour among them, the method
                    // also falls through to the sentinel.
                    if (hasColorant)
                    {
                        if (hasBlack && !hasColor)
                        {
                            return Constant(13360);
                        }
                        if (hasColor)
                        {
                            return Constant(13364);
                        }
                    }
                }
                catch
                {
                }
            }
            return Constant(13368);
        }

        /// <summary>
        /// A type text that is not an enum name is no colourant supply.
        /// </summary>
        private static bool IsColorantSupply(PrinterAuditData supply)
        {
            ConsumableTypes type;
            // Enum.TryParse also accepts numeric text, so a string of digits parses to that number
            // even when no member has it; the ignore-case flag comes from a constant.
            if (!Enum.TryParse(supply[Field(13372)].ToString(), Constant(13376) != 0, out type))
            {
                return false;
            }
            // Seven enum values count as colourant supplies; any other parsed type gives false.
            if ((int)type == Constant(13380) || (int)type == Constant(13384) || (int)type == Constant(13388)
                || (int)type == Constant(13392) || (int)type == Constant(13396) || (int)type == Constant(13400)
                || (int)type == Constant(13404))
            {
                return true;
            }
            return false;
        }

        private static bool IsBlack(PrinterAuditData supply)
        {
            // Compares against the enum member's name exactly as ToString returns it.
            return HasColorant(supply, ((ISO10180ColorantValues)Constant(13416)).ToString());
        }

        private static bool IsColor(PrinterAuditData supply)
        {
            // Seven enum members plus the extra text Text(16711) count as colour; the first match
            // ends the check.
            if (HasColorant(supply, ((ISO10180ColorantValues)Constant(13428)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13432)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13436)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13440)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13444)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13448)).ToString())
                || HasColorant(supply, ((ISO10180ColorantValues)Constant(13452)).ToString())
                || HasColorant(supply, Text(16711)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when either of two fields, trimmed and lower-cased, contains the colourant text;
        /// &amp;&amp; binds tighter than ||, so each half needs its own null check to pass. The
        /// colourant text itself is not lower-cased.
        /// </summary>
        private static bool HasColorant(PrinterAuditData supply, string colorant)
        {
            if (supply[Field(13464)] != null && supply[Field(13468)].ToString().Trim().ToLower().Contains(colorant)
                || supply[Field(13472)] != null && supply[Field(13476)].ToString().Trim().ToLower().Contains(colorant))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills a missing colourant name for every colourant supply that has a value in the
        /// checked field.
        /// </summary>
        private static void FillColorantNames(PrinterAuditData[] supplies)
        {
            foreach (PrinterAuditData supply in supplies)
            {
                if (supply[Field(13492)] != null && IsColorantSupply(supply))
                {
                    FillColorantName(supply);
                }
            }
        }

        /// <summary>
        /// Acts only when the name field is empty and the source field is set: the first enum name,
        /// in Enum.GetNames order, which is sorted by underlying value, found in the lower-cased
        /// source text is stored.
        /// </summary>
        private static void FillColorantName(PrinterAuditData supply)
        {
            if (supply[Field(13500)] == null && supply[Field(13504)] != null)
            {
                string[] names = Enum.GetNames(typeof(ISO10180ColorantValues));
                foreach (string name in names)
                {
                    if (supply[Field(13512)].ToString().Trim().ToLower().Contains(name))
                    {
                        supply[Field(13516)] = name;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first entry after one OID with GetNext: a value equal to one constant gives
        /// one mode, a value above another constant gives the other, and anything else, an error
        /// status or an exception gives the sentinel.
        /// </summary>
        private static int ReadColorModeFromDevice(ResolveContext device, string prefix)
        {
            try
            {
                List<string> oids = new List<string>();
                oids.Add(Text(16730));
                foreach (string oid in oids)
                {
                    SnmpErrorStatus status;
                    SnmpVariableWrapper variable = device.GetNext(prefix + oid, out status);
                    if (status != SnmpErrorStatus.SNMP_ERROR_NONE)
                        break;

                    int value;
                    if (!string.IsNullOrEmpty(variable.Data.ToString()) && variable.Oid.Contains(oid))
                    {
                        if (int.TryParse(variable.Data.ToString(), out value))
                        {
                            if (value == Constant(13524))
                            {
                                return Constant(13528);
                            }
                            if (value > Constant(13532))
                            {
                                return Constant(13536);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return Constant(13540);
        }

        /// <summary>
        /// Walks one subtree and records whether any value equals Text(708) or Text(714). The field
        /// is written only when at least one entry inside the subtree was seen; a failing request
        /// clears that, leaving the field unset even if entries were seen before.
        /// </summary>
        private static void ReadCapabilityFlag(ResolveContext device, string prefix, PrinterAuditData auditData)
        {
            string rootOid = Text(16777);
            string oid = rootOid;
            bool supported = false;
            bool found = false;
            SnmpErrorStatus status;
            SnmpVariableWrapper variable;
            do
            {
                try
                {
                    variable = device.GetNext(prefix + oid, out status);
                    if (variable == null || variable.Data == null || !variable.Oid.Contains(rootOid))
                        break;

                    found = true;
                    string value = variable.Data.ToString();
                    if (value == Text(708) || value == Text(714))
                    {
                        supported = true;
                        break;
                    }
                    oid = variable.Oid;
                }
                catch (Exception)
                {
                    found = false;
                    break;
                }
            } while (variable.Data != null && variable.Oid.Contains(rootOid));

            if (found)
            {
                auditData[Field(13564)] = supported;
            }
        }

        /// <summary>
        /// Finds the field's OID list in fieldOids by its audit field index and splits it by the
        /// Text(6482) pattern into alternative roots. Each root is walked in turn, and the first
        /// that yields any values stores them joined by Text(187); later roots are not read. A null
        /// list leaves the field untouched.
        /// </summary>
        private static void ReadJoinedValues(ResolveContext device, string prefix, PrinterAuditData auditData, string[] fieldOids, AuditField field)
        {
            int fieldIndex = PrintingUtil.GetAuditFieldIndex(field);
            string oidList = fieldOids[fieldIndex];
            if (oidList == null)
                return;

            string[] rootOids = Regex.Split(oidList, Text(6482));
            foreach (string rootOid in rootOids)
            {
                List<string> values = new List<string>();
                try
                {
                    string oid = rootOid;
                    SnmpErrorStatus status;
                    SnmpVariableWrapper variable;
                    do
                    {
                        try
                        {
                            variable = device.GetNext(prefix + oid, out status);
                            if (variable == null || variable.Data == null || !variable.Oid.Contains(rootOid))
                                break;

                            values.Add(variable.Data.ToString());
                            oid = variable.Oid;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    } while (variable.Data != null && variable.Oid.Contains(rootOid));
                }
                catch
                {
                }

                if (values != null && values.Count > 0)
                {
                    auditData[field] = string.Join(Text(187), values.ToArray());
                    break;
                }
            }
        }

        /// <summary>
        /// Moves to the next record: position becomes the old next plus a step, the record's length
        /// is parsed from the token at a set offset from position in a constant base, and next
        /// becomes position plus a header size plus that length, so a length token L at position p
        /// gives next = p + header + L. When position is past the list, length and next keep their
        /// old values, which ends the caller's loop.
        /// </summary>
        public static void AdvanceOffsets(ref List<string> tokens, ref int position, ref int length, ref int next)
        {
            position = next + Constant(13580);
            if (position < tokens.Count)
            {
                length = Convert.ToInt32(tokens[position + Constant(13584)], Constant(13588));
                next = position + Constant(13592) + length;
            }
        }
    }
}
