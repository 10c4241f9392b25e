using DataShared;
using System.Collections.Generic;

namespace BridgeData
{
    public class BridgeProjectData
    {
        public List<Data> InputDataList { get; set; } = new List<Data>();
        public List<DebondedStrandData> DebondedStrandDataList { get; set; } = new List<DebondedStrandData>();
        public List<StrandArrangement> StrandArrangementList { get; set; } = new List<StrandArrangement>();

        /// <summary>
        /// Strand x by level and position ("C4"), and y by level; null until Regen reads them from the workbook.
        /// </summary>
        public Dictionary<string, int> StrandXDict { get; set; }
        public Dictionary<string, int> StrandYDict { get; set; }
    }
}
