using System.Collections.Generic;

namespace BridgeData
{
    /// <summary>
    /// The strands of one level ('A', 'B', ...) at their horizontal positions (1 to 6).
    /// </summary>
    public class StrandArrangement
    {
        public char Level { get; set; }
        public List<int> StrandHorPosition { get; set; } = new List<int>();
    }
}
