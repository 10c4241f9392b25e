using System.Collections.Generic;

namespace BridgeData
{
    /// <summary>
    /// A group of strands debonded over the same length (0: no debonding).
    /// </summary>
    public class DebondedStrandData
    {
        public int DebondedLength { get; set; }
        public List<StrandData> StrandDataList { get; set; } = new List<StrandData>();
    }
}
