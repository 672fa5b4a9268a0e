/*
 * Turns each consumable record of a printer audit into a tracked cartridge estimate, kept in a
 * dictionary that the caller supplies and owns. ProcessAuditRecords hands each consumable to
 * ProcessConsumable. That method estimates a fractional level, reads a model value over SNMP,
 * derives capacities, and then finds or creates a StuffedCartridge under a hash key before
 * updating it. The constructor builds the digit map and loads the model table before any record is
 * processed, because capacity lookups use both. A cartridge moves from a phase that watches its
 * scaled level change to a phase that projects the level from a per-page rate, and it can be
 * removed from the dictionary in that second phase.
 */
namespace App.PrinterAudit
{
    using System.Collections.Generic;
    using System.Text;
    using System.Reflection;
    using Zenvivia.Printing; using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;
    using NetToolWorks.Snmp;
    using System;
    using System.IO;
    internal class CartridgeAuditProcessor
    {
        private Logger logger;
        /// <summary>
        /// Shared with the caller: entries are added when a cartridge is created and removed in
        /// phase 2, and the caller sees both changes.
        /// </summary>
        private SerializableDictionary<string, StuffedCartridge> cartridges;
        /// <summary>
        /// Maps one character to a digit string; GetCapacity needs it to decode storage-device
        /// values.
        /// </summary>
        private Dictionary<string, string> digitMap;
        /// <summary>
        /// Model table keyed by name and loaded once; it is empty if the embedded CSV cannot be
        /// read.
        /// </summary>
        private Dictionary<string, CartridgeModelInfo> models;
        /// <summary>
        /// Mode codes indexed by the consumable type value; codes 15 and 18 select the special
        /// rules in IsSpecialMode.
        /// </summary>
        private List<int> modes;
        /// <summary>
        /// Appended to the caller's oid together with the one-based consumable type, so oid .1.2
        /// with type 0 reads .1.2.modelData1.
        /// </summary>
        private string modelDataSuffix = ".modelData";
        public CartridgeAuditProcessor(SerializableDictionary<string, StuffedCartridge> cartridges, List<int> modes, Logger logger)
        {
            this.logger = logger;
            this.cartridges = cartridges;
            this.modes = modes;
            digitMap = CreateDigitMap();
            models = LoadModelData();
        }
        public void ProcessAuditRecords(ResolveContext context, string oid, PrinterAuditData printerData)
        {
            try
            {
                PrinterAuditData[] consumables;
                // A missing group leaves consumables null, and nothing is processed.
                printerData.Groups.TryGetValue(AuditGroup.PrinterConsumableData, out consumables);
                if (consumables != null)
                {
                    foreach (var consumableData in consumables)
                    {
                        // Each consumable catches its own exceptions, so one bad record does not
                        // stop the others.
                        ProcessConsumable(context, oid, printerData, consumableData);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void ProcessConsumable(ResolveContext context, string oid, PrinterAuditData printerData, PrinterAuditData consumableData)
        {
            try
            {
                // Records without a type tag are skipped entirely; tagged ones still need both a
                // type and a color.
                if (consumableData.HasField(AuditField.ConsumableTypeTag))
                {
                    if (!consumableData.HasField(AuditField.ConsumableType) || !consumableData.HasField(AuditField.ConsumableColor)) return;
                    int index = (int)consumableData[AuditField.ConsumableType];
                    // EstimateLevel throws when no usable level is present; the catch below then
                    // skips this consumable.
                    double level = EstimateLevel(consumableData);
                    // The value read here decides both the capacity source and the usability test,
                    // so it is read before either of them.
                    string oidValue = ReadOidValue(context, oid + modelDataSuffix + (index + 1 + ""));
                    int capacity = GetCapacity(oidValue, consumableData);
                    if (IsUsableConsumable(oidValue, consumableData, printerData))
                    {
                        consumableData[AuditField.ConsumableLevelRead] = "Normalized|Adjusted";
                        // A capacity of -1 means none could be derived, and the field is then left
                        // unset.
                        if (capacity != -1)
                        {
                            consumableData[AuditField.ConsumableMaxCapacityRead] = capacity;
                        }
                        var cartridge = GetOrCreateCartridge(printerData, consumableData, level, oidValue, capacity, context, oid, index);
                        if (cartridge != null)
                        {
                            UpdateCartridge(cartridge, printerData, consumableData, level, index);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Keys the cartridge by a hash of the printer and consumable data and returns an existing
        /// one whatever the level. A new one is built only for a non-negative level. If
        /// CreateCartridge returns null, that null is still stored under the key; FindCartridge
        /// then keeps returning null for it, so creation is tried again on the next record.
        /// </summary>
        private StuffedCartridge GetOrCreateCartridge(PrinterAuditData printerData, PrinterAuditData consumableData, double level, string oidValue, int capacity, ResolveContext context, string oid, int modeIndex)
        {
            string key = new AuditHashCalculator(printerData, consumableData).ComputeHash();
            var cartridge = FindCartridge(key);
            if (cartridge != null)
            {
                return cartridge;
            }
            if (IsValidLevel(level))
            {
                cartridge = this.CreateCartridge(key, printerData, consumableData, capacity, level, modeIndex);
                cartridges[key] = cartridge;
                return cartridge;
            }
            return null;
        }
        /// <summary>
        /// Returns null when either capacity is -1. SccMaxCapacity takes the GetCapacity value and
        /// MaxCapacity takes the color capacity. The starting scaled level is computed last because
        /// ScaleLevel reads both capacities from the new object.
        /// </summary>
        private StuffedCartridge CreateCartridge(string key, PrinterAuditData printerData, PrinterAuditData consumableData, int capacity, double level, int modeIndex)
        {
            int colorCapacity = GetColorCapacity(consumableData, modeIndex);
            if ((colorCapacity == -1) || (capacity == -1))
            {
                return null;
            }
            var scc = new StuffedCartridge();
            scc.UniqueId = key;
            scc.Phase = 1;
            scc.SccMaxCapacity = capacity;
            scc.MaxCapacity = colorCapacity;
            scc.ConsumableLevel = (int)consumableData[AuditField.ConsumableLevel];
            scc.InitialLevelPercentage = level;
            scc.LevelPercentage = scc.InitialLevelPercentage;
            // A missing total page count makes the baseline 0.
            if (printerData[AuditField.TotalPageCount] != null)
            {
                scc.InitialPageCountTotal = (int)printerData[AuditField.TotalPageCount];
            }

            else
            {
                scc.InitialPageCountTotal = 0;
            }

            scc.InitialSccLevelPercentage = ScaleLevel(scc, scc.InitialLevelPercentage);
            return scc;
        }
        /// <summary>
        /// Tries a walk first, then a get with twice the context's retry count, then a get with
        /// five times it, and keeps the first non-null result. Exceptions at each step are
        /// swallowed. Returns null when all three give nothing; otherwise it returns the trimmed
        /// text, and oids starting with .9 go through serial-number normalization first.
        /// </summary>
        private string ReadOidValue(ResolveContext context, string oid)
        {
            string text = null;
            SnmpVariableWrapper value = null;
            // Saved so that each escalated attempt can put the original count back.
            int retries = context.RetriesInt;
            try
            {
                value = context.Walk(oid);
            }
            catch
            {
            }
            if (value == null)
            {
                try
                {
                    try
                    {
                        context.RetriesInt = retries * 2;
                        value = context.Get(oid);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // The context is shared, so its retry count is restored in finally, even when
                    // Get throws.
                    context.RetriesInt = retries;
                }
            }
            if (value == null)
            {
                try
                {
                    try
                    {
                        context.RetriesInt = retries * 5;
                        value = context.Get(oid);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    context.RetriesInt = retries;
                }
            }
            if (value != null)
            {
                if (oid.StartsWith(".9", StringComparison.OrdinalIgnoreCase))
                {
                    string serial = value.Data.ToString();
                    text = PrintingUtil.NormalizeSerialNumber(serial);
                }

                else
                {
                    text = value.Data.ToString();
                }
            }
            else
            {
                return null;
            }
            return text.Trim();
        }
        /// <summary>
        /// In phase 1, a change in the scaled level resets the baseline page count and the recorded
        /// raw level. A level that stays unchanged over enough pages switches the cartridge to
        /// phase 2 with a fixed rate. In phase 2, the projected level is compared with the raw
        /// level last recorded in phase 1.
        /// </summary>
        private void UpdateCartridge(StuffedCartridge cartridge, PrinterAuditData printerData, PrinterAuditData consumableData, double level, int modeIndex)
        {
            int pageCount = (printerData[AuditField.TotalPageCount] != null) ? (int)printerData[AuditField.TotalPageCount] : 0;
            double estimated = 0.0;
            if (cartridge.Phase == 1)
            {
                estimated = this.ScaleLevel(cartridge, level);
                if (cartridge.SccLevelPercentage != estimated)
                {
                    cartridge.SccLevelPercentage = estimated;
                    cartridge.PageCountTotal = pageCount;
                    cartridge.LevelPercentage = level;
                }

                else if (this.HasPassedThreshold(cartridge, pageCount, modeIndex))
                {
                    cartridge.Phase = 2;
                    // The rate is the drop in scaled level per page since creation. A drop from
                    // 100 to 70 over pages 1000 to 4000 gives 30 / 3000 = 0.01. An equal page
                    // count gives no measured drop, so a rate of 0.
                    cartridge.Rate = (cartridge.PageCountTotal == cartridge.InitialPageCountTotal) ? 0.0 : (cartridge.InitialSccLevelPercentage - cartridge.SccLevelPercentage) / (cartridge.PageCountTotal - cartridge.InitialPageCountTotal);
                }
            }

            else
            {
                estimated = this.ProjectLevel(cartridge, level, pageCount);
                // Removal takes two readings: one that is not below LevelPercentage sets
                // IsRemovable, and a later one below it removes the cartridge from the shared
                // dictionary.
                if (estimated < cartridge.LevelPercentage)
                {
                    if (cartridge.IsRemovable)
                    {
                        cartridges.Remove(cartridge.UniqueId);
                    }

                    else
                    {
                        cartridge.IsRemovable = false;
                    }

                }
                else
                {
                    cartridge.IsRemovable = true;
                }
            }
            cartridge.ConsumableLevel = (int)consumableData[AuditField.ConsumableLevel];
            // A computed level of exactly 0 is not written back. Any other level is multiplied by
            // 100 and truncated, so 50.25 becomes 5025.
            if (estimated != 0.0)
            {
                consumableData[AuditField.ConsumableNormalizedAdjustedLevel] = (int)(estimated * 100);
            }
        }
        /// <summary>
        /// Counts the pages since the last level change. Outside the special modes the limit is
        /// MaxCapacity × 100, so MaxCapacity 20 needs more than 2000 pages; in the special modes
        /// the limit is a fixed 10000.
        /// </summary>
        private bool HasPassedThreshold(StuffedCartridge cartridge, int pageCount, int modeIndex)
        {
            if (!this.IsSpecialMode(modeIndex))
            {
                return pageCount - cartridge.PageCountTotal > cartridge.MaxCapacity * 100.0;
            }
            return pageCount - cartridge.PageCountTotal > 10000;
        }
        private StuffedCartridge FindCartridge(string key)
        {
            if (cartridges.ContainsKey(key))
            {
                return cartridges[key];
            }
            return null;
        }
        /// <summary>
        /// Returns the level as a fraction. A percent field of 45 gives 0.45; otherwise a
        /// normalized level of 300 over a max capacity of 1000 gives 0.3. A ratio above 1, or a
        /// record with neither source, throws.
        /// </summary>
        private double EstimateLevel(PrinterAuditData consumableData)
        {
            if (consumableData[AuditField.ConsumableLevelPercent] != null)
            {
                object value = consumableData[AuditField.ConsumableLevelPercent];
                double percent = (double)Convert.ChangeType(value, typeof(double));
                return percent / 100.0;
            }
            // HasNormalizedLevel requires a positive max capacity, so the division below never
            // divides by zero.
            if (HasNormalizedLevel(consumableData))
            {
                double ratio = Convert.ToDouble(consumableData[AuditField.ConsumableNormalizedAdjustedLevel]) / (int)consumableData[AuditField.ConsumableMaxCapacity];
                if (ratio >= 0.0)
                {
                    if (ratio <= 1.0)
                    {
                        return ratio;
                    }

                }
            }
            throw new System.Exception("inconsistent or missing audit data to estimate consumable level");
        }
        private static bool HasNormalizedLevel(PrinterAuditData consumableData)
        {
            if (consumableData[AuditField.ConsumableNormalizedAdjustedLevel] != null)
            {
                if (consumableData[AuditField.ConsumableMaxCapacity] != null)
                {
                    int normalizedLevel = (int)consumableData[AuditField.ConsumableNormalizedAdjustedLevel];
                    int maxCapacity = (int)consumableData[AuditField.ConsumableMaxCapacity];
                    if (normalizedLevel >= 0)
                    {
                        return maxCapacity > 0;
                    }

                    else
                    {
                        return false;
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Shrinks the shortfall from 100 by MaxCapacity / SccMaxCapacity: a level of 60 with
        /// MaxCapacity 2000 and SccMaxCapacity 4000 gives 100 − 40 × 0.5 = 80.
        /// </summary>
        private double ScaleLevel(StuffedCartridge cartridge, double level)
        {
            return 100.0 - (100.0 - level) * cartridge.MaxCapacity / cartridge.SccMaxCapacity;
        }
        /// <summary>
        /// Extrapolates from the phase-1 scaled level at the fixed rate over the pages since the
        /// baseline, capped at the current reading. A scaled level of 80, a rate of 0.01 and 1000
        /// more pages give 70, so a reading of 75 yields 70.
        /// </summary>
        private double ProjectLevel(StuffedCartridge cartridge, double level, int pageCount)
        {
            return System.Math.Min(level, cartridge.SccLevelPercentage - cartridge.Rate * (pageCount - cartridge.PageCountTotal));
        }
        /// <summary>
        /// An index outside modes throws, and the callers' exception handling absorbs it.
        /// </summary>
        private bool IsSpecialMode(int modeIndex)
        {
            int code = modes[modeIndex];
            if (code == 15 || code == 18)
            {
                return true;
            }

            else
            {
                return false;
            }

        }
        private bool IsValidLevel(double level)
        {
            return level >= 0;
        }
        /// <summary>
        /// Requires the printer level, the consumable name and the max capacity all to be present;
        /// a missing one throws on ToString and gives false. Storage-device values skip the model
        /// check, while other values need a capacity that IsKnownCapacity accepts.
        /// </summary>
        private bool IsUsableConsumable(string oidValue, PrinterAuditData consumableData, PrinterAuditData printerData)
        {
            try
            {
                string printerValue = printerData[AuditField.ConsumableLevel].ToString();
                string name = consumableData[AuditField.ConsumableName].ToString();
                string maxCapacity = consumableData[AuditField.ConsumableMaxCapacity].ToString();
                if (!IsStorageDeviceOid(oidValue))
                {
                    if (!IsKnownCapacity(name, maxCapacity)) return false;
                }
                return !string.IsNullOrEmpty(printerValue) && !string.IsNullOrEmpty(maxCapacity);
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool IsStorageDeviceOid(string oidValue)
        {
            if (oidValue != null)
            {
                if (oidValue.StartsWith(".storageDevices", StringComparison.OrdinalIgnoreCase))
                {
                    return oidValue.Length >= 3;
                }
            }
            return false;
        }
        /// <summary>
        /// True only when the capacity parses as a long, its formatted text passes the prefix test,
        /// and the name resolves to a model; a parse failure gives false.
        /// </summary>
        private bool IsKnownCapacity(string name, string capacity)
        {
            try
            {
                long number = long.Parse(capacity);
                if (number.ToString(StringTable.Lookup(341)).StartsWith(StringTable.Lookup(344), StringComparison.OrdinalIgnoreCase) && this.FindModel(name) != null)
                {
                    return true;
                }

                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Tries the exact name first, then the first key in enumeration order that is a
        /// case-insensitive prefix of the name. When several keys are prefixes, that order decides
        /// which model wins.
        /// </summary>
        private CartridgeModelInfo FindModel(string name)
        {
            if (models.ContainsKey(name))
            {
                return models[name];
            }
            foreach (string key in models.Keys)
            {
                if (name.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    return models[key];
                }
            }
            return null;
        }
        /// <summary>
        /// For storage-device values, each of the last three characters is mapped through digitMap
        /// and the result is multiplied by 1000: 567 maps to 7, 6 and 5 and gives 765000. Otherwise
        /// the model's ColorNodeCount is returned, or 4 when no model matches. A non-digit
        /// character throws, and the catch returns -1.
        /// </summary>
        private int GetCapacity(string oidValue, PrinterAuditData consumableData)
        {
            try
            {
                string code;
                if (IsStorageDeviceOid(oidValue))
                {
                    code = oidValue.Substring(oidValue.Length - 3);
                    string digits = this.DecodeDigits(code);
                    return int.Parse(digits) * 1000;
                }
                CartridgeModelInfo model = FindModel(consumableData[AuditField.ConsumableName].ToString());
                if (model != null)
                {
                    return model.ColorNodeCount;
                }
                return 4;
            }
            catch (Exception)
            {
                logger.Warn("UUT filter - error caught: SettingData.Settings.UutFieldNames.Consumable");
                return -1;
            }
        }
        /// <summary>
        /// Outside the special modes, reads the color total capacity field; in special modes, uses
        /// the model's NodeCount. It logs a warning and returns -1 when no model matches or
        /// anything throws, and CreateCartridge then returns null.
        /// </summary>
        private int GetColorCapacity(PrinterAuditData consumableData, int modeIndex)
        {
            try
            {
                if (!this.IsSpecialMode(modeIndex))
                {
                    return (int)consumableData[AuditField.BWS1ColorTotalCapacity];
                }
                CartridgeModelInfo model = FindModel(consumableData[AuditField.ConsumableName].ToString());
                if (model != null)
                {
                    return model.NodeCount;
                }
                logger.Warn("Skipping scc mode: no matching consumable found for " + consumableData[AuditField.ConsumableName].ToString());
                return -1;
            }
            catch (Exception)
            {
                logger.Warn("UUT filter - error caught: uutData.BWS1ColorTotalCapacity");
                return -1;
            }
        }
        /// <summary>
        /// Needs at least three characters and uses only the first three. Map values can be two
        /// characters long, so the output can have up to six digits.
        /// </summary>
        private string DecodeDigits(string code)
        {
            var builder = new System.Text.StringBuilder();
            char[] chars = code.ToCharArray();
            builder.Append(MapDigit(chars[0].ToString()));
            builder.Append(MapDigit(chars[1].ToString()));
            builder.Append(MapDigit(chars[2].ToString()));
            return builder.ToString();
        }
        private string MapDigit(string digit)
        {
            if (digitMap.ContainsKey(digit))
            {
                return digitMap[digit];
            }
            throw new System.Exception("UUT filter - error caught: SettingData.Settings.UutFieldNames.Consumable " + (digit != null ? digit : "null"));
        }
        /// <summary>
        /// Covers every single digit 0 to 9. The two-character keys are never matched, because
        /// DecodeDigits looks up one character at a time.
        /// </summary>
        private Dictionary<string, string> CreateDigitMap()
        {
            var map = new Dictionary<string, string>();
            map["12"] = "0";
            map["11"] = "1";
            map["10"] = "2";
            map["9"] = "3";
            map["8"] = "4";
            map["7"] = "5";
            map["6"] = "6";
            map["5"] = "7";
            map["0"] = "12";
            map["1"] = "11";
            map["2"] = "10";
            map["3"] = "9";
            map["4"] = "8";
            map["5"] = "7";
            map["6"] = "6";
            map["7"] = "5";
            return map;
        }
        /// <summary>
        /// A row counts only if it has exactly 16 columns, a non-empty name, description and both
        /// counts, and both counts above zero. A repeated name with equal counts adds its
        /// description; with different counts it is logged and the first entry is kept. A bad line
        /// is logged and skipped, and a failure to open the resource is logged and leaves the table
        /// empty.
        /// </summary>
        private Dictionary<string, CartridgeModelInfo> LoadModelData()
        {
            var result = new Dictionary<string, CartridgeModelInfo>();
            try
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Zenvivia.Printing.PrintingUtil), PrintingUtil.EmbeddedDataResourcePrefix + ".csv");
                var reader = new StreamReader(stream);
                try
                {
                    int descriptionColumn = 1;
                    int nameColumn = 0;
                    int nodeColumn = 2;
                    int colorNodeColumn = 3;
                    // This first read discards the header row.
                    string line = reader.ReadLine();
                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            string text = line;
                            string[] columns = text.Split(new char[1] { ',' });
                            if (columns != null)
                            {
                                if (columns.Length == 16)
                                {
                                    string name = columns[nameColumn];
                                    string description = columns[descriptionColumn];
                                    string nodeText = columns[nodeColumn];
                                    string colorNodeText = columns[colorNodeColumn];
                                    if (!string.IsNullOrEmpty(name))
                                    {
                                        if (!string.IsNullOrEmpty(description))
                                        {
                                            if (!string.IsNullOrEmpty(nodeText))
                                            {
                                                if (!string.IsNullOrEmpty(colorNodeText))
                                                {
                                                    int nodeCount = 0;
                                                    int colorNodeCount = 0;
                                                    // An int.Parse failure falls to the per-line catch
                                                    // and skips only this row.
                                                    if ((nodeCount = int.Parse(nodeText)) > 0)
                                                    {
                                                        if ((colorNodeCount = int.Parse(colorNodeText)) > 0)
                                                        {
                                                            CartridgeModelInfo model = null;
                                                            if (!result.ContainsKey(name))
                                                            {
                                                                var descriptions = new List<string>();
                                                                descriptions.Add(description);
                                                                model = new CartridgeModelInfo(descriptions, nodeCount, colorNodeCount);
                                                                result[name] = model;
                                                            }

                                                            else
                                                            {
                                                                model = result[name];
                                                                if (model.NodeCount == nodeCount && model.ColorNodeCount == colorNodeCount)
                                                                {
                                                                    model.Descriptions.Add(description);
                                                                }

                                                                else
                                                                {
                                                                    logger.Warn("UUT filter property node queries are not consistent for the same mode-name: " + name + "\n" + model.NodeCount + ", " + nodeCount + "\n" + model.ColorNodeCount + ", " + colorNodeCount);
                                                                }

                                                            }
                                                        }

                                                    }

                                                }

                                            }

                                        }

                                    }

                                }

                            }

                        }
                        catch (Exception lineError)
                        {
                            logger.Warn("Error while reading line: " + line + "\tan exception caught: " + lineError.ToString());
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }

            }
            catch (Exception readError)
            {
                logger.Warn("Error while reading embedded csv file for modelData, an exception caught: " + readError.ToString());
            }
            return result;
        }
    }
}
