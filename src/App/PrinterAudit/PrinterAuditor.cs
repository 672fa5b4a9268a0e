/*
 * Post-processes one printer's collected audit values in place. Collect first runs MasterFormat
 * over each group in the static queue, deriving a single missing or zero member from a total and
 * its parts. It then estimates a new-plate count from offset tile counters and copies tile, fault
 * and counter values into their color or percentage fields. Next it adds an SNMP-read
 * service-impression gap to the page counters, and last it reconciles three jam totals against
 * their parts. The queue and the jam flag are static, so all instances share them, and the jam
 * group joins the queue during the first Collect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NetToolWorks.Snmp;
using Zenvivia.Printing;

namespace App.PrinterAudit
{
    /// <summary>
    /// Fills in and corrects audit values after collection; Collect sets the order of the
    /// steps.
    /// </summary>
    public sealed class PrinterAuditor : IAuditHandler
    {
        /// <summary>
        /// Each entry is an AuditField[] whose element 0 is a total and whose other elements are
        /// its parts; MasterFormat reads every group that way. Every instance shares this queue,
        /// and each Collect enumerates it.
        /// </summary>
        private static readonly Queue requiredMasterFields;
        /// <summary>
        /// Set by the first SecondaryAdd so that the jam group is enqueued a single time for the
        /// life of this static field.
        /// </summary>
        private static bool jamFieldsQueued;
        private Logger logger;

        /// <summary>
        /// Seeds the queue with the supply group and the color tile group; MasterFormat applies
        /// groups in this enqueue order.
        /// </summary>
        static PrinterAuditor()
        {
            requiredMasterFields = new Queue();
            requiredMasterFields.Enqueue(new AuditField[]
            {
                AuditField.Supply_MaxValue,
                AuditField.Supply_CurrentValue,
                AuditField.Supply_PercentRemaining
            });

            requiredMasterFields.Enqueue(new AuditField[]
            {
                AuditField.Printer_ColorMarksRemain,
                AuditField.Printer_ColorFullTiles,
                AuditField.Printer_ColorHighTiles,
                AuditField.Printer_ColorLowTiles,
                AuditField.Printer_ColorEmptyTiles,
                AuditField.Printer_ColorFaults
            });
        }
        
        /// <summary>
        /// The logger receives the message of any exception raised inside Collect.
        /// </summary>
        internal PrinterAuditor(Logger log)
        {
            logger = log;
        }

        /// <summary>
        /// This method calculates a missing value of the given fields by using the other values.
        /// </summary>
        private static void MasterFormat(PrinterAuditData auditData, AuditField[] fields)
        {
            // A group is skipped entirely unless every field in it is present in auditData; a
            // present field may still hold null.
            foreach (AuditField field in fields)
            {
                if (!auditData.HasField(field))
                {
                    return;
                }
            }
            // Records the position of the last null and the last zero, and how many of each were
            // seen.
            int nullIndex = -1;
            uint nullCount = 0;
            int zeroIndex = -1;
            uint zeroCount = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                object value = auditData[fields[i]];
                // Only a boxed int 0 counts as zero, since Object.Equals compares the type as
                // well; a stored 0.0 double or 0L is treated as a real value.
                if (value == null)
                {
                    nullIndex = i;
                    nullCount += 1u;
                }
                else if (Object.Equals(value, 0))
                {
                    zeroIndex = i;
                    zeroCount += 1u;
                }
            }
            // With no null and exactly one zero, the zero is treated as the missing member; with
            // two or more zeros, nothing is derived.
            if (nullCount == 0 && zeroCount == 1)
            {
                nullCount = zeroCount;
                nullIndex = zeroIndex;
            }
            // Exactly one missing member is required; two or more nulls leave the group unchanged.
            if (nullCount == 1)
            {
                int newValue = 0;
                // Starting at 1 leaves out the total at index 0, and the missing member is
                // skipped, so newValue is the sum of the known parts.
                for (int i = 1; i < fields.Length; i++)
                {
                    if (i != nullIndex)
                    {
                        // Every other value is unboxed as int. Any other stored type throws and
                        // ends the rest of Collect through its catch.
                        newValue += (int)auditData[fields[i]];
                    }
                }
                int missingValue;
                // A missing total is the sum of its parts. For [Max, Current, Percent], Max null
                // with Current 40 and Percent 60 gives Max 100.
                if (nullIndex == 0)
                {
                    missingValue = newValue;
                }
                else
                {
                    // A missing part is the total minus the other parts: Max 100, Current null and
                    // Percent 60 give Current 40.
                    missingValue = (int)auditData[fields[0]] - newValue;
                }
                // A result of zero or less is not stored, so a zero treated as missing stays 0 and
                // a null stays null.
                if (missingValue > 0)
                {
                    auditData[fields[nullIndex]] = missingValue;
                }
            }
        }
        
        /// <summary>
        /// Each block writes only when its gate field is present and non-null. It stores
        /// ToValidDoubleOrNull of the field named in the call, which for the tile and fault blocks
        /// is the paired Color field and not the gate field. Collect runs this after MasterFormat,
        /// so when a gate passes, the write replaces any value MasterFormat derived for
        /// ColorFullTiles, ColorHighTiles, ColorLowTiles, ColorEmptyTiles or ColorFaults.
        /// </summary>
        private static void EmpiricalFormat(PrinterAuditData auditData)
        {
            if (auditData.HasField(AuditField.Printer_No_Tile_Tiles))
            {
                if (auditData[AuditField.Printer_No_Tile_Tiles] != null)
                {
                    auditData[AuditField.Printer_ColorNoTiles] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_No_Tile_Color_Tiles]);
                }
            }
            if (auditData.HasField(AuditField.Printer_Empty_Tiles))
            {
                if (auditData[AuditField.Printer_Empty_Tiles] != null)
                {
                    auditData[AuditField.Printer_ColorEmptyTiles] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_Empty_Color_Tiles]);
                }
            }
            if (auditData.HasField(AuditField.Printer_Low_Tiles))
            {
                if (auditData[AuditField.Printer_Low_Tiles] != null)
                {
                    auditData[AuditField.Printer_ColorLowTiles] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_Low_Color_Tiles]);
                }
            }
            if (auditData.HasField(AuditField.Printer_Full_Tiles))
            {
                if (auditData[AuditField.Printer_Full_Tiles] != null)
                {
                    auditData[AuditField.Printer_ColorFullTiles] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_Full_Color_Tiles]);
                }
            }
            if (auditData.HasField(AuditField.Printer_High_Tiles) && auditData[AuditField.Printer_High_Tiles] != null)
            {
                auditData[AuditField.Printer_ColorHighTiles] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_High_Color_Tiles]);
            }
            if (auditData.HasField(AuditField.Printer_Faults))
            {
                if (auditData[AuditField.Printer_Faults] != null)
                {
                    auditData[AuditField.Printer_ColorFaults] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_Faults_Color]);
                }
            }
            // The last three blocks convert the gate field itself: the clean count goes to the
            // tray cycle count, and work units and odometer go to their percentage fields.
            if (auditData.HasField(AuditField.Printer_CleanCount))
            {
                if (auditData[AuditField.Printer_CleanCount] != null)
                {
                    auditData[AuditField.Tray_CleanCycle_Count] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_CleanCount]);
                }
            }
            if (auditData.HasField(AuditField.Printer_WorkUnits) && auditData[AuditField.Printer_WorkUnits] != null)
            {
                auditData[AuditField.Printer_WorkUnitsPercentageRemaining] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_WorkUnits]);
            }
            if (auditData.HasField(AuditField.Printer_Odometer))
            {
                if (auditData[AuditField.Printer_Odometer] != null)
                {
                    auditData[AuditField.Printer_OdometerPercentageRemaining] = PrintingUtil.ToValidDoubleOrNull(auditData[AuditField.Printer_Odometer]);
                }
            }
        }

        /// <summary>
        /// Reads a counter as int, with null read as 0. A value stored as any other type throws
        /// InvalidCastException, which ends the remaining steps of Collect.
        /// </summary>
        private int getValue(PrinterAuditData auditData, AuditField field)
        {
            return (int)(auditData[field] != null ? auditData[field] : 0);
        }

        /// <summary>
        /// A null field stays null when the value to write is 0, so a counter that was never
        /// reported does not turn into 0. Any other value is written, including one that is
        /// unchanged.
        /// </summary>
        private void setValue(PrinterAuditData auditData, AuditField field, int value)
        {
            if (auditData[field] == null)
            {
                if (value == 0)
                {
                    return;
                }
            }
            auditData[field] = value;
        }

        /// <summary>
        /// SecondaryAdd must follow the loop, because enqueuing while the queue is being enumerated
        /// throws. Any exception is logged, which keeps the changes made by earlier steps and
        /// skips the later ones.
        /// </summary>
        void IAuditHandler.Collect(ResolveContext context, string prefix, PrinterAuditData auditData, int timeout, string portHandler, string[] fieldOids, Dictionary<PrinterManager.RuntimeDataType, byte[]> runtimeData)
        {
            try
            {
                // MasterFormat runs before the other steps, so they see the totals and parts it
                // derived.
                foreach (AuditField[] fields in requiredMasterFields)
                {
                    MasterFormat(auditData, fields);
                }

                // UpdateOffsetConsumption and EmpiricalFormat only work on auditData.
                // SecondaryUpdateSdsInfo may query the device through context before SecondaryAdd
                // reconciles the jam counters.
                UpdateOffsetConsumption(auditData);
                EmpiricalFormat(auditData);
                this.SecondaryUpdateSdsInfo(context, prefix, auditData, portHandler);
                this.SecondaryAdd(auditData);
            }
            catch (Exception e)
            {
                logger.Warn("PrinterAuditor: " + e.Message);
            }
        }

        /// <summary>
        /// Reconciles three jam counters against their parts and writes them back only if the first
        /// equals the sum of the other two.
        /// </summary>
        private void SecondaryAdd(PrinterAuditData auditData)
        {
            // The queue is static, so this group is added on the first call only and is used by
            // MasterFormat in every later Collect on any instance.
            if (!jamFieldsQueued)
            {
                jamFieldsQueued = true;
                requiredMasterFields.Enqueue(new AuditField[]
                {
                    AuditField.Printer_TerminatedTransfer,
                    AuditField.Printer_BAndWClearPageErrors,
                    AuditField.Printer_PrintSideJamCount,
                    AuditField.Printer_FromTrayJamCount,
                    AuditField.Printer_PrintSideJamNoPageCount,
                    AuditField.Printer_RecirculatingSidePageJamCount
                });
            }

            // Every counter goes through getValue, so a missing value counts as 0 in the sums and
            // comparisons below.
            int terminatedTransfer = getValue(auditData, AuditField.Printer_TerminatedTransfer);
            int clearPageErrors = getValue(auditData, AuditField.Printer_BAndWClearPageErrors);
            int printSideJams = getValue(auditData, AuditField.Printer_PrintSideJamCount);
            int fromTrayJams = getValue(auditData, AuditField.Printer_FromTrayJamCount);
            int printSideNoPageJams = getValue(auditData, AuditField.Printer_PrintSideJamNoPageCount);
            int recirculatingSideJams = getValue(auditData, AuditField.Printer_RecirculatingSidePageJamCount);
            int transferJams = getValue(auditData, AuditField.Printer_TransferJamCount);
            int feedshaftJams = getValue(auditData, AuditField.Printer_FeedshaftJamCount);
            int transferDelayJams = getValue(auditData, AuditField.Printer_TransferDelayJams);
            int fuserExitJams = getValue(auditData, AuditField.Printer_FuserExitJamCount);
            int feederErrorJams = getValue(auditData, AuditField.Printer_FeederErrorJamCount);
            int traySensorFails = getValue(auditData, AuditField.Printer_TraySensor_Fail);
            int exitSensorFails = getValue(auditData, AuditField.Printer_ExitSensor_Fail);
            int doorSensorFails = getValue(auditData, AuditField.Printer_DoorSensor_Fail);
            int feedshaftJamFails = getValue(auditData, AuditField.Printer_FeedshaftJamFailCount);
            int jamPaperFailures = getValue(auditData, AuditField.Printer_JamPaperFailures);

            // Each counter is checked against the sum of its parts, and the no-page print-side jams
            // are a part of both the first and the second totals.
            int terminatedTransferParts = recirculatingSideJams + clearPageErrors + printSideJams + fromTrayJams + printSideNoPageJams;
            int transferJamParts = feederErrorJams + feedshaftJams + transferDelayJams + fuserExitJams + printSideNoPageJams;
            int traySensorParts = jamPaperFailures + exitSensorFails + doorSensorFails + feedshaftJamFails;

            // A counter below its parts is raised to the parts sum only when it equals one of
            // those parts. This includes a counter of 0 when any part is 0. Otherwise the counter
            // keeps its value.
            if (terminatedTransfer < terminatedTransferParts)
            {
                int[] compare = new int[]
                {
                    clearPageErrors,
                    printSideJams,
                    fromTrayJams,
                    printSideNoPageJams,
                    recirculatingSideJams
                };

                if (Array.IndexOf(compare, terminatedTransfer) >= 0)
                {
                    terminatedTransfer = terminatedTransferParts;
                }
            }
            if (transferJams < transferJamParts)
            {
                int[] compare = new int[]
                {
                    feederErrorJams,
                    feedshaftJams,
                    transferDelayJams,
                    fuserExitJams,
                    printSideNoPageJams
                };
                if (Array.IndexOf(compare, transferJams) >= 0)
                {
                    transferJams = transferJamParts;
                }
            }
            if (traySensorFails < traySensorParts)
            {
                int[] compare = new int[]
                {
                    jamPaperFailures,
                    exitSensorFails,
                    doorSensorFails,
                    feedshaftJamFails
                };
                if (Array.IndexOf(compare, traySensorFails) >= 0)
                {
                    traySensorFails = traySensorParts;
                }
            }
            // Example: recirculating 2, clear 0, print side 3, from tray 1 and no page 1 give
            // parts of 7, and terminatedTransfer 3 matches print side, so it becomes 7. Feeder 1,
            // feedshaft 2, delay 0, fuser 1 and no page 1 give 5, and transferJams 2 matches
            // feedshaft, so it becomes 5. Jam paper 1, exit 0, door 1 and feedshaft fail 0 give 2,
            // and traySensorFails 0 matches exit, so it becomes 2. Since 7 equals 5 plus 2, all
            // three are written.
            if (terminatedTransfer == transferJams + traySensorFails)
            {
                // When the three do not agree, none is stored and the raised local values are
                // discarded, leaving the collected counters as they were.
                setValue(auditData, AuditField.Printer_TerminatedTransfer, terminatedTransfer);
                setValue(auditData, AuditField.Printer_TransferJamCount, transferJams);
                setValue(auditData, AuditField.Printer_TraySensor_Fail, traySensorFails);
            }
        }

        /// <summary>
        /// Sets Printer_OffsetNewPlatesCount to the blanket count minus 100 minus the non-negative
        /// off-tile counts. This happens only when the offset black and cyan fields are present
        /// along with offset magenta or yellow, the new-plates count is still null, a blanket count
        /// exists, and at least 100 sheets were printed or wasted.
        /// </summary>
        private static void UpdateOffsetConsumption(PrinterAuditData auditData)
        {
            AuditField[] fieldArray = new AuditField[]
            {
                AuditField.Printer_BlackOffTiles,
                AuditField.Printer_CyanOffTiles,
                AuditField.Printer_MagentaOffTiles,
                AuditField.Printer_YellowOffTiles
            };
            if (auditData.HasField(AuditField.Printer_OffsetBlackOffTiles))
            {
                if (auditData.HasField(AuditField.Printer_OffsetCyanOffTiles))
                {
                    if (auditData.HasField(AuditField.Printer_OffsetMagentaOffTiles) || auditData.HasField(AuditField.Printer_OffsetYellowOffTiles))
                    {
                        if (auditData[AuditField.Printer_OffsetNewPlatesCount] == null)
                        {
                            if (auditData[AuditField.Printer_OffsetBlanket_Count] != null)
                            {
                                // These casts throw when the values are not ints; Collect catches
                                // the exception and skips its remaining steps.
                                if (auditData[AuditField.Printer_OffsetSheets_Printed] != null && (int)auditData[AuditField.Printer_OffsetSheets_Printed] >= 100 || auditData[AuditField.Printer_OffsetSheets_Waste] != null && (int)auditData[AuditField.Printer_OffsetSheets_Waste] >= 100)
                                {
                                    int newValue = 100;
                                    // The gates checked the Offset fields, but these reads are on
                                    // the plain off-tile fields, each checked on its own. A
                                    // present, non-null count of 0 or more is added, and a
                                    // negative one is set to null and left out.
                                    foreach (AuditField field in fieldArray)
                                    {
                                        if (auditData.HasField(field))
                                        {
                                            if (auditData[field] != null)
                                            {
                                                if (auditData[field] != null && (int)auditData[field] >= 0)
                                                {
                                                    newValue += (int)auditData[field];
                                                    continue;
                                                }
                                                auditData[field] = null;
                                            }
                                        }
                                    }
                                    // Example: blanket 500, black 50, cyan 30, magenta -1
                                    // (cleared) and yellow absent give 100 + 50 + 30 = 180, so new
                                    // plates is 320. A blanket of 150 would give -30, which is
                                    // then stored as null.
                                    auditData[AuditField.Printer_OffsetNewPlatesCount] = (int)auditData[AuditField.Printer_OffsetBlanket_Count] - newValue;
                                    if ((int)auditData[AuditField.Printer_OffsetNewPlatesCount] < 0)
                                    {
                                        auditData[AuditField.Printer_OffsetNewPlatesCount] = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only for a port handler containing the looked-up string, reads the device's max service
        /// impressions over SNMP. When that exceeds the audited value, the gap is added to four
        /// counters.
        /// </summary>
        private void SecondaryUpdateSdsInfo(ResolveContext context, string prefix, PrinterAuditData auditData, string portHandler)
        {
            string sdsGetSetOid = StringTable.Lookup(5262);
            if (portHandler.Contains(StringTable.Lookup(5317)))
            {
                object value = this.getOid(context, prefix, AuditField.Printer_MaxServiceImpressions, sdsGetSetOid);
                if (value != null)
                {
                    if (auditData[AuditField.Printer_MaxServiceImpressions] != null)
                    {
                        // Example: SNMP 1200 and audit 1000 give 200, added to the total, mono,
                        // color and odometer counters alike; a gap of 0 or less changes nothing.
                        // The int casts throw for other stored types, which ends the later steps
                        // of Collect.
                        int difference = (int)value - (int)auditData[AuditField.Printer_MaxServiceImpressions];
                        if (difference > 0)
                        {
                            this.AddToValue(auditData, difference, AuditField.Printer_TotalPages);
                            this.AddToValue(auditData, difference, AuditField.Printer_TotalMonoPages);
                            this.AddToValue(auditData, difference, AuditField.Printer_TotalColorPages);
                            this.AddToValue(auditData, difference, AuditField.Printer_Odometer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for an absent field and sets a null field to the offset itself. Otherwise
        /// it adds the offset to the stored int.
        /// </summary>
        private void AddToValue(PrinterAuditData auditData, int offset, AuditField field)
        {
            if (!auditData.HasField(field))
            {
                return;
            }
            if (auditData[field] != null)
            {
                auditData[field] = (int)auditData[field] + offset;
                return;
            }
            auditData[field] = offset;
        }

        /// <summary>
        /// The SNMP read is outside the try, so its exceptions reach Collect. The value type is the
        /// entry of SharedValueTypes at fld's position in PrinterAuditData.Values. Any exception
        /// during that lookup or the conversion is swallowed, and null is returned.
        /// </summary>
        private object getOid(ResolveContext context, string prefix, AuditField fld, string oidName)
        {
            object retval = null;
            SnmpVariableWrapper snmpVariable = context.Get(prefix + oidName);
            try
            {
                retval = PrintingUtil.ConvertValue(snmpVariable.Data, PrinterAuditData.SharedValueTypes[(Array.IndexOf(PrinterAuditData.Values, fld))]);
            }
            catch 
            {
            }
            return retval;
        }
    }
}
