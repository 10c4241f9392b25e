namespace BridgeData
{
    public class StrandData
    {
        /// <summary>
        /// Level and position, such as "A1".
        /// </summary>
        public string StrandLabel { get; set; }
    }
}
