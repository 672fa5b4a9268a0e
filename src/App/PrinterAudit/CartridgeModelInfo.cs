/*
 * Holds what the model table knows about one cartridge model name: the descriptions seen for it
 * and two counts. CartridgeAuditProcessor builds these from its embedded CSV, reading NodeCount as
 * the color capacity in special modes and ColorNodeCount as the cartridge capacity.
 */
using System.Collections.Generic;
using Zenvivia.Printing; using Zenvivia.Printing.PrinterProcessors.StuffedCartridges;
using NetToolWorks.Snmp;
namespace App.PrinterAudit
{
    internal class CartridgeModelInfo
    {
        private List<string> descriptions;
        private int nodeCount;
        private int colorNodeCount;
        public CartridgeModelInfo(List<string> descriptions, int nodeCount, int colorNodeCount)
        {
            // The list is stored as given, and the loader appends descriptions to it for repeated
            // names.
            this.descriptions = descriptions;
            this.nodeCount = nodeCount;
            this.colorNodeCount = colorNodeCount;
        }
        public List<string> Descriptions
        {
            get
            {
                return descriptions;
            }
            set
            {
                descriptions = value;
            }
        }
        public int NodeCount
        {
            get
            {
                return nodeCount;
            }
            set
            {
                nodeCount = value;
            }
        }
        public int ColorNodeCount
        {
            get
            {
                return colorNodeCount;
            }
            set
            {
                colorNodeCount = value;
            }
        }
    }
}
