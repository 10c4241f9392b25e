using System.Collections.Generic;

namespace DataShared
{
    /// <summary>
    /// A named set of input values, such as the U-beam input.
    /// </summary>
    public class Data
    {
        public string Name { get; set; }
        public Dictionary<string, object> DataDict { get; set; } = new Dictionary<string, object>();
    }
}
