using VectorDraw.Professional.vdObjects;

namespace VDrawHelper
{
    /// <summary>
    /// The drawing component: it holds the document that BridgeDraw draws into.
    /// </summary>
    public class VDComp
    {
        public vdDocument vdDoc { get; } = new vdDocument();
    }
}
