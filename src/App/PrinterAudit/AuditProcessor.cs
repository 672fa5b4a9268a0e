/*
 * Post-processes one printer's audit data after collection, reading two SNMP tables through the
 * given ResolveContext and rewriting records held in the data's Groups dictionary. Collect first
 * walks one table for per-agent ignore values, then runs the passes in a set order: mark
 * unaffiliated supplies, match walked agent indices to supply records and correct their indices
 * and levels, split correlated agents into a new group, build and number labels, rewrite a
 * description for some models, hand off to a cartridge processor, and number one group's records.
 * The passes share only the Groups contents and a static mapping table loaded once from an
 * embedded resource.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using NetToolWorks.Snmp;
using Zenvivia.Printing;

namespace App.PrinterAudit
{
    /// <summary>
    /// Runs a fixed sequence of passes over one printer's audit data. Every pass edits records
    /// in Groups in place, and CreateCorrelatedAgentRecords also adds a group.
    /// </summary>
    public sealed class AuditProcessor : IAuditHandler
    {
        /// <summary>
        /// Logger kept only to hand to CartridgeAuditProcessor during Collect.
        /// </summary>
        Logger deviceLogger;
        /// <summary>
        /// Set once from the constructor; when it is null, Collect skips the cartridge pass.
        /// </summary>
        readonly SerializableDictionary<string, Zenvivia.Printing.PrinterProcessors.StuffedCartridges.StuffedCartridge> StuffedCartridges;

        /// <summary>
        /// Loaded once for the type and read only by SetCorrectedAgentIndex; its keys are three
        /// values joined by a looked-up separator, and its values are cast to string arrays when
        /// read.
        /// </summary>
        private static readonly Hashtable deviceInstanceIfMappings;

        /// <summary>
        /// Runs once before the type is first used; if loading or the Hashtable cast fails, every
        /// later use of the type throws TypeInitializationException.
        /// </summary>
        static AuditProcessor()
        {
            deviceInstanceIfMappings = (Hashtable)PrintingUtil.LoadEmbeddedObject(PrintingUtil.EmbeddedDataResourcePrefix + StringTable.Lookup(2256));
        }

        /// <summary>
        /// The dictionary is taken by ref but only read and stored here; the parameter is never
        /// reassigned.
        /// </summary>
        public AuditProcessor(ref SerializableDictionary<string, Zenvivia.Printing.PrinterProcessors.StuffedCartridges.StuffedCartridge> stuffedCartridges, Logger logger)
        {
            this.deviceLogger = logger;
            this.StuffedCartridges = stuffedCartridges;
        }

        #region IAuditHandler Members

        /// <summary>
        /// Collect has no try of its own, so an exception from a pass without its own catch ends
        /// the method and every later pass is skipped; CreateCorrelatedAgentRecords and
        /// InjectAssertedMedia are such passes.
        /// </summary>
        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData printerAuditData, int timeout, string model, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            // Computed once and shared: AddMissingAgents checks it by position against the walked
            // agent list, and the cartridge pass receives the same list.
            List<int> ignoreValues = GetIgnoreValues(context, prefix, printerAuditData, model);

            // Runs on the records as collected, before AddMissingAgents rewrites agent indices and
            // levels.
            RemoveBadAffiliatedSuppliesAgent(printerAuditData);

            AddMissingAgents(context, prefix, printerAuditData, ignoreValues, model);

            // Sees the records as already changed by the passes above, since every pass edits the
            // records held in Groups in place.
            CreateCorrelatedAgentRecords(printerAuditData);

            // Builds labels and appends counters to repeated ones; a failure inside it is
            // swallowed, so Collect carries on.
            PrepareAuditData(printerAuditData);

            DeduplicateCorrelatedItems(model, printerAuditData);

            // A new cartridge processor is built on each call and given the same ignore list used
            // above.
            if (this.StuffedCartridges != null)
            {
                (new CartridgeAuditProcessor(this.StuffedCartridges, ignoreValues, this.deviceLogger)).ProcessAuditRecords(context, prefix, printerAuditData);
            }

            // Runs last, so its numbering follows the group's array order after every earlier
            // pass.
            InjectAssertedMedia(printerAuditData);
        }

        /// <summary>
        /// For each record in one group whose lowercased first text does not start with its
        /// lowercased second text, writes the first text, lowercased and with every occurrence of a
        /// looked-up substring removed, into a third field. For example, a first text "Cyan Toner"
        /// and a second text "black" give "cyan toner" minus that substring. Any exception ends the
        /// loop silently and keeps the writes already made.
        /// </summary>
        private void DeduplicateCorrelatedItems(string model, PrinterAuditData printerAuditData)
        {
            PrinterAuditData[] records;
            try
            {
                // Only models containing the looked-up text get this pass. A null model
                // throws here, and the catch below turns the pass into a no-op.
                if (!model.Contains(StringTable.Lookup(1653)))
                {
                    return;
                }

                // A missing group leaves the data untouched.
                if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(816), out records))
                {
                    foreach (PrinterAuditData record in records)
                    {
                        string description = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(824)]);
                        string otherDescription = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(828)]);

                        if (description != null && otherDescription != null)
                        {
                            // ToLower uses the current culture, so the prefix test below ignores
                            // case only as that culture maps letters.
                            description = description.ToLower();
                            otherDescription = otherDescription.ToLower();

                            if (!description.StartsWith(otherDescription))
                            {
                                // Replace removes every occurrence, and the stored text stays
                                // lowercased.
                                record[(AuditField)EmbeddedDataReader.ReadInt32(832)] = description.Replace(StringTable.Lookup(1696), "");
                            }
                        }
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Marks records in one group by setting a field to an embedded value whenever
        /// IsBadAffiliatedSupply returns true for the device and that record. The whole loop sits
        /// in one try, so an error on one record stops the marking of all later records without any
        /// report.
        /// </summary>
        private void RemoveBadAffiliatedSuppliesAgent(PrinterAuditData printerAuditData)
        {
            PrinterAuditData[] unaffiliatedConsumables;
            try
            {
                if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(840), out unaffiliatedConsumables))
                {
                    foreach (PrinterAuditData unaffiliatedConsumable in unaffiliatedConsumables)
                    {
                        if (IsBadAffiliatedSupply(printerAuditData, unaffiliatedConsumable))
                        {
                            unaffiliatedConsumable[(AuditField)EmbeddedDataReader.ReadInt32(848)] = EmbeddedDataReader.ReadInt32(852);
                        }
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Decides from the device record and one supply record, returning embedded flags at each
        /// exit. It leaves early when the device lacks either of two fields, when the device name
        /// or model text is empty, or when the supply's value is set and nonzero; only past those
        /// checks are the name and model prefixes compared.
        /// </summary>
        private bool IsBadAffiliatedSupply(PrinterAuditData printerAuditData, PrinterAuditData supply)
        {
            if (!printerAuditData.HasField((AuditField)EmbeddedDataReader.ReadInt32(860)) || !printerAuditData.HasField((AuditField)EmbeddedDataReader.ReadInt32(864)))
            {
                return EmbeddedDataReader.ReadInt32(868) != 0;
            }

            // Convert.ToString turns a null field into an empty string, which the IsNullOrEmpty
            // test below catches.
            string deviceName = Convert.ToString(printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(872)]);
            string deviceModel = Convert.ToString(printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(876)]);
            object supplyValue = supply[(AuditField)EmbeddedDataReader.ReadInt32(880)];

            // && binds tighter than ||, so the supply test is "set and nonzero"; a set value that
            // is not a boxed int makes the cast throw, and the caller's catch then ends its loop.
            if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(deviceModel) || supplyValue != null && (int)supplyValue != 0)
            {
                return EmbeddedDataReader.ReadInt32(884) != 0;
            }

            // Prefix tests compare the lowercased name and model with the looked-up texts as they
            // stand, using culture-sensitive StartsWith(string).
            if (deviceName.ToLower().StartsWith(StringTable.Lookup(1721)))
            {
                // Any one of these four model prefixes leads to the same embedded flag.
                if (deviceModel.ToLower().StartsWith(StringTable.Lookup(1732)) ||
                    deviceModel.ToLower().StartsWith(StringTable.Lookup(1745)) ||
                    deviceModel.ToLower().StartsWith(StringTable.Lookup(1758)) ||
                    deviceModel.ToLower().StartsWith(StringTable.Lookup(1771)))
                {
                    return EmbeddedDataReader.ReadInt32(888) != 0;
                }

                // Otherwise the result is whether the model starts with a fifth prefix.
                return deviceModel.ToLower().StartsWith(StringTable.Lookup(1784));
            }

            // Every device name without the first prefix gets this flag.
            return EmbeddedDataReader.ReadInt32(892) != 0;
        }

        /// <summary>
        /// Numbers the records by their position in the group's array, so three records get 0,
        /// 1 and 2. Running it again writes the same numbers. There is no catch here, so a failure
        /// escapes Collect.
        /// </summary>
        private void InjectAssertedMedia(PrinterAuditData printerAuditData)
        {
            PrinterAuditData[] records;
            // A missing group leaves the data untouched; each written value is the loop position
            // as a boxed int.
            if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(896), out records))
            {
                for (int i = 0; i < records.Length; i++)
                {
                    records[i][(AuditField)EmbeddedDataReader.ReadInt32(904)] = i;
                }
            }
        }

        /// <summary>
        /// Groups records by two field values joined by a separator; values 3 and 1 give "3", the
        /// separator, then "1". Populate then picks at most one record per group. A new group
        /// holding every record it did not pick is added to Groups, and the source group itself is
        /// not changed.
        /// </summary>
        private void CreateCorrelatedAgentRecords(PrinterAuditData printerAuditData)
        {
            PrinterAuditData[] records;

            if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(912), out records))
            {
                Dictionary<string, List<PrinterAuditData>> mappings = new Dictionary<string, List<PrinterAuditData>>();

                foreach (PrinterAuditData record in records)
                {
                    // Records that lack either field never enter a bucket, so Populate never picks
                    // them and they all land in the new group.
                    if (record[(AuditField)EmbeddedDataReader.ReadInt32(920)] != null)
                    {
                        if (record[(AuditField)EmbeddedDataReader.ReadInt32(924)] != null)
                        {
                            // The key joins two field values with a looked-up separator; records
                            // that share both values share a bucket, kept in array order.
                            string index_agentType = string.Concat(
                                Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(928)]),
                                StringTable.Lookup(1797),
                                Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(932)]));

                            if (!mappings.ContainsKey(index_agentType))
                            {
                                mappings.Add(index_agentType, new List<PrinterAuditData>());

                                mappings[index_agentType].Add(record);
                            }
                            else
                            {
                                mappings[index_agentType].Add(record);
                            }
                        }
                    }
                }

                List<PrinterAuditData> buffered;
                List<PrinterAuditData> resultSet = new List<PrinterAuditData>();

                // Dictionary key order is not fixed, but resultSet only feeds the removals below,
                // so the order of the picks does not change the outcome.
                foreach (string index_agentType in mappings.Keys)
                {
                    buffered = mappings[index_agentType];

                    Populate(resultSet, buffered);
                }

                // Copying the array keeps the source group as it was.
                List<PrinterAuditData> remainingConsumables = new List<PrinterAuditData>(records);

                foreach (PrinterAuditData element in resultSet)
                {
                    // Each picked record is removed once from the copy.
                    remainingConsumables.Remove(element);
                }

                // The new group holds the unpicked source records in their original array order.
                printerAuditData.Groups.Add((AuditGroup)EmbeddedDataReader.ReadInt32(940), remainingConsumables.ToArray());
            }
        }

        /// <summary>
        /// True only when the first field is set and the compared values lie within the two
        /// embedded bounds, both bounds inclusive. A value that is not a boxed int makes the cast
        /// throw InvalidCastException. CreateCorrelatedAgentRecords has no catch, so that exception
        /// escapes Collect.
        /// </summary>
        private static bool IsValidLifeCyleUsedState(PrinterAuditData element)
        {
            if (element[(AuditField)EmbeddedDataReader.ReadInt32(944)] != null)
            {
                if ((int)element[(AuditField)EmbeddedDataReader.ReadInt32(948)] >= EmbeddedDataReader.ReadInt32(952))
                {
                    if ((int)element[(AuditField)EmbeddedDataReader.ReadInt32(956)] <= EmbeddedDataReader.ReadInt32(960))
                    {
                        return EmbeddedDataReader.ReadInt32(964) != 0;
                    }
                }
            }
            return EmbeddedDataReader.ReadInt32(968) != 0;
        }

        /// <summary>
        /// One-sided form of IsValidLifeCyleUsedState: the true case needs the field set and the
        /// compared value at or above one embedded bound. As there, a compared value that is not a
        /// boxed int throws InvalidCastException.
        /// </summary>
        private static bool IsValidLifeCyleUsedStateEx(PrinterAuditData element)
        {
            if (element[(AuditField)EmbeddedDataReader.ReadInt32(972)] != null)
            {
                if ((int)element[(AuditField)EmbeddedDataReader.ReadInt32(976)] >= EmbeddedDataReader.ReadInt32(980))
                {
                    return EmbeddedDataReader.ReadInt32(984) != 0;
                }
            }
            return EmbeddedDataReader.ReadInt32(988) != 0;
        }

        /// <summary>
        /// Returns one embedded flag when the field holds any value and another when it is null;
        /// the value itself is never inspected.
        /// </summary>
        private static bool HasNotNullAssertedCSSerial(PrinterAuditData element)
        {
            if (element[(AuditField)EmbeddedDataReader.ReadInt32(992)] != null)
            {
                return EmbeddedDataReader.ReadInt32(996) != 0;
            }
            return EmbeddedDataReader.ReadInt32(1000) != 0;
        }

        /// <summary>
        /// Acts only on a non-null bucket whose size equals an embedded count. Up to four tiers of
        /// tests run in order: IsValidLifeCyleUsedState, then the one-sided check with the non-null
        /// field test, then the one-sided check alone, then the field test alone. In each tier, if
        /// the first tested record passes, a pass by the second assigns endLoop and a failure adds
        /// one record; if only the second passes, one record is added. After each tier the method
        /// returns once either flag is true.
        /// </summary>
        private static void Populate(List<PrinterAuditData> resultSet, List<PrinterAuditData> queryResults)
        {
            bool continueLoop = EmbeddedDataReader.ReadInt32(1004) != 0;
            bool endLoop = EmbeddedDataReader.ReadInt32(1008) != 0;

            if (queryResults != null)
            {
                // Each index read below must be less than this count, or List indexing throws
                // ArgumentOutOfRangeException, and no catch between here and Collect stops it.
                if (queryResults.Count == EmbeddedDataReader.ReadInt32(1012))
                {
                    if (IsValidLifeCyleUsedState(queryResults[EmbeddedDataReader.ReadInt32(1016)]))
                    {
                        if (IsValidLifeCyleUsedState(queryResults[EmbeddedDataReader.ReadInt32(1020)]))
                        {
                            endLoop = EmbeddedDataReader.ReadInt32(1024) != 0;
                        }
                        else
                        {
                            resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1028)]);
                            continueLoop = EmbeddedDataReader.ReadInt32(1032) != 0;
                        }
                    }
                    else if (IsValidLifeCyleUsedState(queryResults[EmbeddedDataReader.ReadInt32(1036)]))
                    {
                        resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1040)]);
                        continueLoop = EmbeddedDataReader.ReadInt32(1044) != 0;
                    }

                    if (continueLoop || endLoop)
                    {
                        return;
                    }

                    // Second tier: a record counts as passing only when the one-sided check and
                    // the non-null field test both hold.
                    if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1048)]) &&
                        HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1052)]))
                    {
                        if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1056)]) &&
                            HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1060)]))
                        {
                            endLoop = EmbeddedDataReader.ReadInt32(1064) != 0;
                        }
                        else
                        {
                            resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1068)]);
                            continueLoop = EmbeddedDataReader.ReadInt32(1072) != 0;
                        }
                    }
                    else if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1076)]) &&
                             HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1080)]))
                    {
                        resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1084)]);
                        continueLoop = EmbeddedDataReader.ReadInt32(1088) != 0;
                    }

                    if (continueLoop || endLoop)
                    {
                        return;
                    }

                    // Third tier drops the field test and uses the one-sided check alone.
                    if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1092)]))
                    {
                        if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1096)]))
                        {
                            endLoop = EmbeddedDataReader.ReadInt32(1100) != 0;
                        }
                        else
                        {
                            resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1104)]);
                            continueLoop = EmbeddedDataReader.ReadInt32(1108) != 0;
                        }
                    }
                    else if (IsValidLifeCyleUsedStateEx(queryResults[EmbeddedDataReader.ReadInt32(1112)]))
                    {
                        resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1116)]);
                        continueLoop = EmbeddedDataReader.ReadInt32(1120) != 0;
                    }

                    if (continueLoop || endLoop)
                    {
                        return;
                    }

                    // Last tier uses only the non-null field test; if neither record passes any
                    // tier, nothing from this bucket is added.
                    if (HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1124)]))
                    {
                        if (HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1128)]))
                        {
                            endLoop = EmbeddedDataReader.ReadInt32(1132) != 0;
                        }
                        else
                        {
                            resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1136)]);
                            continueLoop = EmbeddedDataReader.ReadInt32(1140) != 0;
                        }
                    }
                    else if (HasNotNullAssertedCSSerial(queryResults[EmbeddedDataReader.ReadInt32(1144)]))
                    {
                        resultSet.Add(queryResults[EmbeddedDataReader.ReadInt32(1148)]);
                        continueLoop = EmbeddedDataReader.ReadInt32(1152) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Runs four steps over one group: fill missing labels, prefix labels in large key buckets,
        /// append counters to repeated labels, then FormatLabels. All four steps share one try, so
        /// an exception anywhere abandons the remaining records and steps and keeps the writes
        /// already made. A missing group leaves the data untouched.
        /// </summary>
        public void PrepareAuditData(PrinterAuditData printerAuditData)
        {
            PrinterAuditData[] records;

            if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(1156), out records))
            {
                try
                {
                    foreach (PrinterAuditData record in records)
                    {
                        // Only records whose target field is empty are filled, so values set
                        // elsewhere are kept.
                        if (record[(AuditField)EmbeddedDataReader.ReadInt32(1164)] == null)
                        {
                            string label = "";

                            if (record[(AuditField)EmbeddedDataReader.ReadInt32(1168)] != null)
                            {
                                // IsDefined accepts a member name as a string or a number of the
                                // enum's underlying type; a value of any other type throws
                                // ArgumentException, and the shared catch then ends the pass.
                                if (Enum.IsDefined(typeof(ConsumableTypes), record[(AuditField)EmbeddedDataReader.ReadInt32(1172)]))
                                {
                                    // The value is parsed through its string form, so a stored
                                    // number such as 2 is read as "2" and gives the member defined
                                    // for 2, whose name becomes the label.
                                    ConsumableTypes consumableType = (ConsumableTypes)Enum.Parse(typeof(ConsumableTypes), Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1176)]));
                                    label = consumableType.ToString();
                                }
                            }

                            if (record[(AuditField)EmbeddedDataReader.ReadInt32(1180)] != null)
                            {
                                // With a prefix value P and a type name N, the label becomes P,
                                // the separator, then N; with no type name the label ends in the
                                // separator.
                                label = string.Concat(record[(AuditField)EmbeddedDataReader.ReadInt32(1184)], StringTable.Lookup(1234), label);
                            }

                            record[(AuditField)EmbeddedDataReader.ReadInt32(1188)] = label;
                        }
                    }

                    // Buckets records by the text of one field; records with that field null are
                    // left out.
                    Dictionary<string, List<PrinterAuditData>> groups = new Dictionary<string, List<PrinterAuditData>>();

                    foreach (PrinterAuditData record in records)
                    {
                        if (record[(AuditField)EmbeddedDataReader.ReadInt32(1200)] != null)
                        {
                            if (!groups.ContainsKey(Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1204)])))
                            {
                                groups.Add(Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1208)]), new List<PrinterAuditData>());

                                groups[Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1212)])].Add(record);
                            }
                            else
                            {
                                groups[Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1216)])].Add(record);
                            }
                        }
                    }

                    foreach (string key in groups.Keys)
                    {
                        List<PrinterAuditData> group = groups[key];

                        if (group != null)
                        {
                            // Only buckets larger than an embedded size are given prefixes.
                            if (group.Count > EmbeddedDataReader.ReadInt32(1224))
                            {
                                foreach (PrinterAuditData element in group)
                                {
                                    if (element[(AuditField)EmbeddedDataReader.ReadInt32(1228)] != null)
                                    {
                                        if (element[(AuditField)EmbeddedDataReader.ReadInt32(1232)] != null)
                                        {
                                            // Both sides are lowercased first, so a label that
                                            // already starts with the prefix text, in any case, is
                                            // not prefixed twice.
                                            if (!Convert.ToString(element[(AuditField)EmbeddedDataReader.ReadInt32(1236)]).ToLower()
                                                .StartsWith(Convert.ToString(element[(AuditField)EmbeddedDataReader.ReadInt32(1240)]).ToLower()))
                                            {
                                                // The prefix is lowercased before ToTitleCase
                                                // because that method leaves all-capital words
                                                // unchanged; "BLACK" becomes "black" and then
                                                // "Black".
                                                element[(AuditField)EmbeddedDataReader.ReadInt32(1244)] = string.Concat(
                                                    CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Convert.ToString(element[(AuditField)EmbeddedDataReader.ReadInt32(1248)]).ToLower()),
                                                    StringTable.Lookup(1234),
                                                    Convert.ToString(element[(AuditField)EmbeddedDataReader.ReadInt32(1252)]));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Counts repeated label texts in array order. The first record with a given
                    // text only stores the embedded start value and keeps its text; each later one
                    // raises the count by an embedded step and gets the separator and the new
                    // count appended, so with start s and step d the second and third copies end
                    // in s+d and s+2d.
                    Dictionary<string, int> labelCounts = new Dictionary<string, int>();

                    foreach (PrinterAuditData record in records)
                    {
                        if (record[(AuditField)EmbeddedDataReader.ReadInt32(1260)] != null)
                        {
                            if (!labelCounts.ContainsKey(Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1264)])))
                            {
                                labelCounts[Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1268)])] = EmbeddedDataReader.ReadInt32(1272);
                            }
                            else
                            {
                                string labelKey = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1276)]);
                                labelCounts[labelKey] = labelCounts[labelKey] + EmbeddedDataReader.ReadInt32(1280);

                                record[(AuditField)EmbeddedDataReader.ReadInt32(1284)] = string.Concat(
                                    Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1288)]),
                                    StringTable.Lookup(1234),
                                    labelCounts[Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1292)])]);
                            }
                        }
                    }

                    // Runs inside the same try, so a formatting error is swallowed too.
                    FormatLabels(records);
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Public and without its own catch, so a caller other than PrepareAuditData sees any
        /// exception. For each record whose guard field is set, five rewrites run in order: one
        /// replacement, a chain of removals with Trim, a regular-expression removal, then two more
        /// chains of removals with Trim. Convert.ToString turns a null field into an empty string,
        /// so a rewrite over an unset field stores an empty string.
        /// </summary>
        public static void FormatLabels(PrinterAuditData[] records)
        {
            foreach (PrinterAuditData record in records)
            {
                if (record[(AuditField)EmbeddedDataReader.ReadInt32(1304)] != null)
                {
                    // Replace swaps every occurrence, comparing ordinally.
                    record[(AuditField)EmbeddedDataReader.ReadInt32(1308)] = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1312)])
                        .Replace(StringTable.Lookup(1800), StringTable.Lookup(1821));

                    // Trim runs after the removals, so whitespace that a removed word leaves at
                    // either end is dropped too.
                    record[(AuditField)EmbeddedDataReader.ReadInt32(1316)] = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1320)])
                        .Replace(StringTable.Lookup(1842), "")
                        .Replace(StringTable.Lookup(1869), "")
                        .Replace(StringTable.Lookup(1876), "")
                        .Trim();

                    // The looked-up text is used as a regular-expression pattern, so its special
                    // characters act as pattern syntax; an invalid pattern throws
                    // ArgumentException.
                    record[(AuditField)EmbeddedDataReader.ReadInt32(1324)] = Regex.Replace(Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1328)]), StringTable.Lookup(1883), "");

                    record[(AuditField)EmbeddedDataReader.ReadInt32(1332)] = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1336)])
                        .Replace(StringTable.Lookup(1890), "")
                        .Replace(StringTable.Lookup(1899), "")
                        .Trim();

                    record[(AuditField)EmbeddedDataReader.ReadInt32(1340)] = Convert.ToString(record[(AuditField)EmbeddedDataReader.ReadInt32(1344)])
                        .Replace(StringTable.Lookup(1908), "")
                        .Replace(StringTable.Lookup(1917), "")
                        .Trim();
                }
            }
        }

        /// <summary>
        /// Matches the walked agent indices to the supply records by position, then fixes each
        /// record's index and level. The pass is skipped entirely for a matching device model or
        /// one of the listed model texts. When the walk gives too few indices, SetMarkdbxType runs
        /// instead.
        /// </summary>
        private void AddMissingAgents(ResolveContext context, string prefix, PrinterAuditData printerAuditData, List<int> agentIndexIgnorables, string model)
        {
            PrinterAuditData[] suppliesAgents;

            // Devices matched by PrintingUtil skip the pass before any SNMP walk.
            if (PrintingUtil.MatchesDeviceModel(model, printerAuditData))
            {
                return;
            }

            // These checks sit outside the try below, so a null model that gets past the
            // device-model check throws out of Collect.
            if (model.Contains(StringTable.Lookup(1926)) ||
                model.Contains(StringTable.Lookup(1963)) ||
                model.Contains(StringTable.Lookup(1998)))
            {
                return;
            }

            if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(1352), out suppliesAgents))
            {
                // Any exception from the walk or the corrections ends the pass silently and keeps
                // the changes already made.
                try
                {
                    // For some models the walked list is padded to one entry per record.
                    List<int> agentIndexReadables = ReadAgentIndices(context, prefix, suppliesAgents, model);

                    // A list that is too short routes to SetMarkdbxType instead of the index and
                    // level corrections.
                    if (agentIndexReadables != null && agentIndexReadables.Count > EmbeddedDataReader.ReadInt32(1356))
                    {
                        // Starts at an embedded value and is raised before each use, so it is the
                        // position in the walked list for the current record.
                        int readableAgentsEnumerationId = EmbeddedDataReader.ReadInt32(1360);

                        foreach (PrinterAuditData agent in suppliesAgents)
                        {
                            readableAgentsEnumerationId += EmbeddedDataReader.ReadInt32(1368);

                            // Records past the end of the list are skipped, but the loop goes on
                            // to the next record.
                            if (agentIndexReadables.Count >= readableAgentsEnumerationId + EmbeddedDataReader.ReadInt32(1372))
                            {
                                // May overwrite this list entry in place; the read further down
                                // then sees the corrected index.
                                SetCorrectedAgentIndex(printerAuditData, agentIndexReadables, readableAgentsEnumerationId, agent);

                                if (agentIndexIgnorables != null)
                                {
                                    if (agentIndexIgnorables.Count >= readableAgentsEnumerationId + EmbeddedDataReader.ReadInt32(1376))
                                    {
                                        // Needs its own bound check because the ignore list comes
                                        // from a different walk and can be shorter.
                                        if (agentIndexIgnorables[readableAgentsEnumerationId] == EmbeddedDataReader.ReadInt32(1380) && agent[(AuditField)EmbeddedDataReader.ReadInt32(1384)] != null)
                                        {
                                            if ((int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1388)] > EmbeddedDataReader.ReadInt32(1392))
                                            {
                                                // || stops at a null field, so the cast runs only on
                                                // a set value.
                                                if (agent[(AuditField)EmbeddedDataReader.ReadInt32(1396)] == null || (int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1400)] < EmbeddedDataReader.ReadInt32(1404))
                                                {
                                                    // The copy takes the place of the level corrections
                                                    // for this record, and continue skips the break
                                                    // checks below.
                                                    agent[(AuditField)EmbeddedDataReader.ReadInt32(1408)] = agent[(AuditField)EmbeddedDataReader.ReadInt32(1412)];
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }

                                // break ends the loop for every later record, not just this one.
                                if (!agent.HasField((AuditField)EmbeddedDataReader.ReadInt32(1416)))
                                {
                                    break;
                                }

                                // A present but null field also ends the whole loop.
                                if (agent[(AuditField)EmbeddedDataReader.ReadInt32(1420)] == null)
                                {
                                    break;
                                }

                                int readableAgentIndex = agentIndexReadables[readableAgentsEnumerationId];

                                // Level corrections apply only to a non-empty record whose walked
                                // index equals an embedded value.
                                if (!agent.IsEmpty && readableAgentIndex == EmbeddedDataReader.ReadInt32(1424))
                                {
                                    if (agent[(AuditField)EmbeddedDataReader.ReadInt32(1428)] != null)
                                    {
                                        // With an embedded constant C and a field value v, the
                                        // stored value is C − v; the cast needs v to be a boxed
                                        // int.
                                        agent[(AuditField)EmbeddedDataReader.ReadInt32(1432)] = EmbeddedDataReader.ReadInt32(1436) - (int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1440)];
                                    }
                                    else if (agent.HasField((AuditField)EmbeddedDataReader.ReadInt32(1444)))
                                    {
                                        if (agent.HasField((AuditField)EmbeddedDataReader.ReadInt32(1448)) && agent[(AuditField)EmbeddedDataReader.ReadInt32(1452)] != null)
                                        {
                                            if (agent[(AuditField)EmbeddedDataReader.ReadInt32(1456)] != null)
                                            {
                                                if ((int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1460)] > EmbeddedDataReader.ReadInt32(1464))
                                                {
                                                    if ((int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1468)] >= EmbeddedDataReader.ReadInt32(1472))
                                                    {
                                                        // Reached only after two bound checks pass; field
                                                        // values a and b store a − b.
                                                        agent[(AuditField)EmbeddedDataReader.ReadInt32(1476)] =
                                                            (int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1480)] - (int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1484)];
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        SetMarkdbxType(suppliesAgents, model);
                    }
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Acts only for models with the looked-up text. It rewrites one field on agents
        /// where another field equals an embedded value. An error stops the loop and keeps the
        /// writes made so far.
        /// </summary>
        private void SetMarkdbxType(PrinterAuditData[] agents, string model)
        {
            if (model.Contains(StringTable.Lookup(2049)))
            {
                try
                {
                    foreach (PrinterAuditData agent in agents)
                    {
                        if (agent[(AuditField)EmbeddedDataReader.ReadInt32(1496)] != null)
                        {
                            // Both the embedded comparison and the second field's null check must
                            // hold before the inner branch reads that field as an int.
                            if (EmbeddedDataReader.ReadInt32(1500) == (int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1504)] && agent[(AuditField)EmbeddedDataReader.ReadInt32(1508)] != null)
                            {
                                if ((int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1512)] == EmbeddedDataReader.ReadInt32(1516))
                                {
                                    agent[(AuditField)EmbeddedDataReader.ReadInt32(1520)] = EmbeddedDataReader.ReadInt32(1524);
                                }
                                else if ((int)agent[(AuditField)EmbeddedDataReader.ReadInt32(1528)] == 0)
                                {
                                    agent[(AuditField)EmbeddedDataReader.ReadInt32(1532)] = EmbeddedDataReader.ReadInt32(1536);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Looks up the device and agent in deviceInstanceIfMappings and, when the stored entry
        /// matches both the agent's value and the walked index, replaces the walked index in
        /// agentIndexReadables with a parsed corrected one. Values A, B and C give the key A,
        /// separator, B, separator, C. Nothing changes when a field is null, the key is absent or
        /// either string comparison fails.
        /// </summary>
        private static void SetCorrectedAgentIndex(PrinterAuditData printerAuditData, List<int> agentIndexReadables, int readableAgentsEnumerationId, PrinterAuditData agent)
        {
            int readableAgentsIndexValue = agentIndexReadables[readableAgentsEnumerationId];

            if (printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1544)] != null)
            {
                if (printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1548)] != null && agent[(AuditField)EmbeddedDataReader.ReadInt32(1552)] != null)
                {
                    if (deviceInstanceIfMappings.ContainsKey(string.Concat(
                        printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1564)],
                        StringTable.Lookup(1234),
                        printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1576)],
                        StringTable.Lookup(1234),
                        agent[(AuditField)EmbeddedDataReader.ReadInt32(1588)])))
                    {
                        // The cast to string[] throws InvalidCastException for any other stored
                        // type, and the caller's catch then ends the whole pass.
                        string[] mapping = (string[])deviceInstanceIfMappings[string.Concat(
                            printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1600)],
                            StringTable.Lookup(1234),
                            printerAuditData[(AuditField)EmbeddedDataReader.ReadInt32(1612)],
                            StringTable.Lookup(1234),
                            agent[(AuditField)EmbeddedDataReader.ReadInt32(1624)])];

                        // string.Equals compares ordinally; a null agent field becomes an empty
                        // string through Convert.ToString.
                        if (string.Equals(Convert.ToString(agent[(AuditField)EmbeddedDataReader.ReadInt32(1628)]), mapping[EmbeddedDataReader.ReadInt32(1632)]))
                        {
                            // The walked number is compared as text, so 7 matches only "7"; a
                            // stored "07" does not match.
                            if (string.Equals(readableAgentsIndexValue.ToString(), mapping[EmbeddedDataReader.ReadInt32(1636)]))
                            {
                                // TryParse always assigns its out value, so this start value is
                                // never used; a failed parse leaves the list entry as it was.
                                int correctedIndex = EmbeddedDataReader.ReadInt32(1640);
                                if (int.TryParse(mapping[EmbeddedDataReader.ReadInt32(1644)], out correctedIndex))
                                {
                                    // The list is shared with AddMissingAgents, which reads this
                                    // entry right after the call returns.
                                    agentIndexReadables[readableAgentsEnumerationId] = correctedIndex;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For the listed model texts, the list is padded with a fill value up to one entry per
        /// record; it is never trimmed. Other hosts keep exactly what the walk returned.
        /// </summary>
        private List<int> ReadAgentIndices(ResolveContext context, string prefix, PrinterAuditData[] agents, string model)
        {
            List<int> agentIndices = ReadAgentIndicesFromMIBWalk(context, prefix);

            if (model.Contains(StringTable.Lookup(2084)) || model.Contains(StringTable.Lookup(2119)))
            {
                // If the walk gave 2 entries for 4 records, two fill values are appended; a list
                // that is already as long or longer is left as it is.
                for (int i = agentIndices.Count; i < agents.Length; i++)
                {
                    agentIndices.Add(EmbeddedDataReader.ReadInt32(1648));
                }
            }

            return agentIndices;
        }

        /// <summary>
        /// Walks one SNMP table with GetNext from its base OID, collecting one int per row until a
        /// reply falls outside the table or no reply comes. Each failed request gets one retry with
        /// a longer timeout. Errors stop the walk quietly, and the entries gathered so far are
        /// returned.
        /// </summary>
        private List<int> ReadAgentIndicesFromMIBWalk(ResolveContext context, string prefix)
        {
            int supplyIndex = 0;
            List<int> supplyIndices = new List<int>();
            string tableOid = StringTable.Lookup(2154);
            SnmpErrorStatus snmpErrorStatus;
            SnmpVariableWrapper snmpVariableWrapper = null;
            string currentAgentIndex = tableOid;

            try
            {
                do
                {
                    snmpVariableWrapper = null;
                    try
                    {
                        // An exception counts as no reply and leads to the retry below.
                        snmpVariableWrapper = context.GetNext(prefix + currentAgentIndex, out snmpErrorStatus);
                    }
                    catch { }

                    if (snmpVariableWrapper == null || snmpVariableWrapper.Data == null)
                    {
                        // The timeout is scaled by an embedded factor for one retry and restored
                        // in finally, even when the retry throws, so later requests use the
                        // caller's timeout.
                        int originalTimeout = context.Timeout;

                        try
                        {
                            context.Timeout = context.Timeout * EmbeddedDataReader.ReadInt32(1656);
                            snmpVariableWrapper = context.GetNext(prefix + currentAgentIndex, out snmpErrorStatus);
                        }
                        catch
                        { }
                        finally
                        {
                            context.Timeout = originalTimeout;
                        }
                    }

                    // A reply whose OID does not start with the table OID means the walk has left
                    // the table.
                    if (snmpVariableWrapper == null ||
                        snmpVariableWrapper.Data == null ||
                        !Convert.ToString(snmpVariableWrapper.Oid).StartsWith(tableOid))
                    {
                        break;
                    }

                    // The next GetNext starts from the OID just returned; without this step the
                    // same row would be read again.
                    currentAgentIndex = Convert.ToString(snmpVariableWrapper.Oid);

                    // A row whose data does not parse as an int still adds an embedded fill value,
                    // so list positions stay aligned with table rows.
                    if (int.TryParse(Convert.ToString(snmpVariableWrapper.Data), out supplyIndex))
                    {
                        supplyIndices.Add(supplyIndex);
                    }
                    else
                    {
                        supplyIndices.Add(EmbeddedDataReader.ReadInt32(1660));
                    }

                    if (snmpVariableWrapper.Data == null)
                    {
                        break;
                    }
                } while (Convert.ToString(snmpVariableWrapper.Oid).StartsWith(tableOid));
            }
            catch (System.Exception)
            {
            }
            return supplyIndices;
        }

        /// <summary>
        /// Runs the same GetNext walk as ReadAgentIndicesFromMIBWalk over another table, but only
        /// when the agent group exists; otherwise it returns an empty list. Each row adds its
        /// parsed int or an embedded fill value, so entries line up with table rows by position.
        /// </summary>
        private List<int> GetIgnoreValues(ResolveContext context, string prefix, PrinterAuditData printerAuditData, string model)
        {
            List<int> returnValue = new List<int>();
            PrinterAuditData[] agents;
            int agentIndex = 0;

            if (printerAuditData.Groups.TryGetValue((AuditGroup)EmbeddedDataReader.ReadInt32(1664), out agents))
            {
                string tableOid = StringTable.Lookup(2205);
                SnmpErrorStatus snmpErrorStatus;
                SnmpVariableWrapper snmpVariableWrapper = null;
                string currentOid = tableOid;

                try
                {
                    do
                    {
                        snmpVariableWrapper = null;
                        try
                        {
                            snmpVariableWrapper = context.GetNext(prefix + currentOid, out snmpErrorStatus);
                        }
                        catch { }

                        if (snmpVariableWrapper == null || snmpVariableWrapper.Data == null)
                        {
                            int originalTimeout = context.Timeout;

                            try
                            {
                                // The same single retry with a scaled timeout as in the other
                                // walk; the finally restores the caller's timeout.
                                context.Timeout = context.Timeout * EmbeddedDataReader.ReadInt32(1668);
                                snmpVariableWrapper = context.GetNext(prefix + currentOid, out snmpErrorStatus);
                            }
                            catch
                            { }
                            finally
                            {
                                context.Timeout = originalTimeout;
                            }
                        }

                        if (snmpVariableWrapper == null ||
                            snmpVariableWrapper.Data == null ||
                            !Convert.ToString(snmpVariableWrapper.Oid).StartsWith(tableOid))
                        {
                            break;
                        }

                        // Moves the walk cursor to the row just read.
                        currentOid = Convert.ToString(snmpVariableWrapper.Oid);

                        if (int.TryParse(Convert.ToString(snmpVariableWrapper.Data), out agentIndex))
                        {
                            returnValue.Add(agentIndex);
                        }
                        else
                        {
                            returnValue.Add(EmbeddedDataReader.ReadInt32(1672));
                        }

                        if (snmpVariableWrapper.Data == null)
                        {
                            break;
                        }
                    } while (Convert.ToString(snmpVariableWrapper.Oid).StartsWith(tableOid));
                }
                catch (System.Exception)
                {
                }

                // Padded under the same model texts as ReadAgentIndices, so both lists reach the
                // record count together and AddMissingAgents finds an entry in each.
                if (model.Contains(StringTable.Lookup(2084)) || model.Contains(StringTable.Lookup(2119)))
                {
                    for (int i = returnValue.Count; i < agents.Length; i++)
                    {
                        returnValue.Add(EmbeddedDataReader.ReadInt32(1676));
                    }
                }
            }

            return returnValue;
        }

        #endregion
    }

}
