namespace BridgeData
{
    public static class BridgeProjectSession
    {
        /// <summary>
        /// The Name of the U-beam input Data.
        /// </summary>
        public const string UBEAMINPUT = "u_beam_input";

        /// <summary>
        /// The folder of the notes workbooks, notes_&lt;key&gt;.xml.
        /// </summary>
        public static readonly string NotesDirectory = "assets/notes";
    }
}
