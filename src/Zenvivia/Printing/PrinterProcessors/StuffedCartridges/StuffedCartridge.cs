/*
 * Serializable state for one tracked cartridge: its capacities, the levels and page counts at
 * creation and at the last change, the per-page rate, the phase and the removal flag.
 * CartridgeAuditProcessor fills and updates it, and the three CSV methods read every public
 * property through reflection.
 */
namespace Zenvivia.Printing.PrinterProcessors.StuffedCartridges
{
    using System;
    [Serializable]
    public class StuffedCartridge
    {
        private string uniqueId;
        private int consumableLevel;
        private int maxCapacity;
        private int sccMaxCapacity;
        private double initialLevelPercentage;
        /// <summary>
        /// Starts at 1.0, in line with the fractional levels the processor stores, while the scaled
        /// fields below start at 100.
        /// </summary>
        private double levelPercentage = 1.0;
        private double initialSccLevelPercentage = 100.0;
        private double sccLevelPercentage = 100.0;
        private int initialPageCountTotal;
        /// <summary>
        /// Page count at the last phase-1 level change; it starts at 0, not at the initial count.
        /// </summary>
        private int pageCountTotal = 0;
        /// <summary>
        /// Set once when phase 2 begins, as the drop in scaled level per page across phase 1.
        /// </summary>
        private double rate;
        /// <summary>
        /// 1 while the scaled level is watched for changes, and 2 once the level is projected from
        /// the rate.
        /// </summary>
        private int phase;
        /// <summary>
        /// Set in phase 2 after a reading that is not below LevelPercentage; the next lower reading
        /// then removes the cartridge.
        /// </summary>
        private bool isRemovable;
        public StuffedCartridge()
        {
        }
        public string UniqueId
        {
            get
            {
                return uniqueId;
            }
            set
            {
                uniqueId = value;
            }
        }
        public int ConsumableLevel
        {
            get
            {
                return consumableLevel;
            }
            set
            {
                consumableLevel = value;
            }
        }
        public int MaxCapacity
        {
            get
            {
                return maxCapacity;
            }
            set
            {
                maxCapacity = value;
            }
        }
        public int SccMaxCapacity
        {
            get
            {
                return sccMaxCapacity;
            }
            set
            {
                sccMaxCapacity = value;
            }
        }
        public double InitialLevelPercentage
        {
            get
            {
                return initialLevelPercentage;
            }
            set
            {
                initialLevelPercentage = value;
            }
        }
        public double LevelPercentage
        {
            get
            {
                return levelPercentage;
            }
            set
            {
                levelPercentage = value;
            }
        }
        public double InitialSccLevelPercentage
        {
            get
            {
                return initialSccLevelPercentage;
            }
            set
            {
                initialSccLevelPercentage = value;
            }
        }
        public double SccLevelPercentage
        {
            get
            {
                return sccLevelPercentage;
            }
            set
            {
                sccLevelPercentage = value;
            }
        }
        public int InitialPageCountTotal
        {
            get
            {
                return initialPageCountTotal;
            }
            set
            {
                initialPageCountTotal = value;
            }
        }
        public int PageCountTotal
        {
            get
            {
                return pageCountTotal;
            }
            set
            {
                pageCountTotal = value;
            }
        }
        public double Rate
        {
            get
            {
                return rate;
            }
            set
            {
                rate = value;
            }
        }
        public int Phase
        {
            get
            {
                return phase;
            }
            set
            {
                phase = value;
            }
        }
        public bool IsRemovable
        {
            get
            {
                return isRemovable;
            }
            set
            {
                isRemovable = value;
            }
        }
        /// <summary>
        /// Writes values in the order reflection returns the properties, each followed by a comma,
        /// including the last one; null values appear empty. PropertyNamesToCsv walks the same
        /// property list, so it can supply the matching header.
        /// </summary>
        public string ToCsv()
        {
            var csv = "";
            foreach (var property in this.GetType().GetProperties())
            {
                csv = csv + property.GetValue(this, null) + ",";
            }
            return csv;
        }
        /// <summary>
        /// Same walk as ToCsv, but each entry is written as name=value.
        /// </summary>
        public string NameValueToCsv()
        {
            var csv = "";
            foreach (var property in this.GetType().GetProperties())
            {
                csv = csv + property.Name + "=" + property.GetValue(this, null) + ",";
            }
            return csv;
        }
        public string PropertyNamesToCsv()
        {
            var csv = "";
            foreach (var property in this.GetType().GetProperties())
            {
                csv = csv + property.Name + ",";
            }
            return csv;
        }
    }
}
