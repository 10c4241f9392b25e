// Stand-in for the VectorDraw CAD engine and renderer, which can't be had here: a plain replacement,
// written from BridgeDraw's calls only, with the figures, blocks and document that it uses, a reader
// for VDML (this stand-in's own file format, below) and a zoom that sets the view to the model's
// extents. Nothing is rendered.
//
// VDML: <vdml> holding <vdLine Label=".." StartPoint="x,y" EndPoint="x,y"/> and
// <vdText Label=".." InsertionPoint="x,y" Height="h" TextString=".."/>.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Geometry
{
    public class gPoint
    {
        public double x;
        public double y;
        public double z;

        public gPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static gPoint operator -(gPoint a, gPoint b)
        {
            return new gPoint(a.x - b.x, a.y - b.y) { z = a.z - b.z };
        }

        internal gPoint Copy()
        {
            return new gPoint(x, y) { z = z };
        }
    }
}

namespace VectorDraw.Professional.vdPrimaries
{
    public abstract class vdFigure
    {
        public string Label { get; set; }

        /// <summary>
        /// A copy with copies of its points, so moving the copy leaves this figure where it is.
        /// </summary>
        public vdFigure Clone(VectorDraw.Professional.vdObjects.vdDocument document)
        {
            vdFigure copy = (vdFigure)MemberwiseClone();
            copy.CopyPoints();
            return copy;
        }

        // The stand-in keeps no document state (layers, styles) for a figure to register with or take.
        public void SetUnRegisterDocument(VectorDraw.Professional.vdObjects.vdDocument document)
        {
        }

        public void setDocumentDefaults()
        {
        }

        protected abstract void CopyPoints();

        /// <summary>
        /// The points that bound the figure, for the extents.
        /// </summary>
        internal abstract IEnumerable<gPoint> Points();
    }
}

namespace VectorDraw.Professional.vdFigures
{
    public class vdLine : vdFigure
    {
        public gPoint StartPoint { get; set; } = new gPoint(0, 0);
        public gPoint EndPoint { get; set; } = new gPoint(0, 0);

        protected override void CopyPoints()
        {
            StartPoint = StartPoint.Copy();
            EndPoint = EndPoint.Copy();
        }

        internal override IEnumerable<gPoint> Points()
        {
            return new[] { StartPoint, EndPoint };
        }
    }

    public class vdText : vdFigure
    {
        public gPoint InsertionPoint { get; set; } = new gPoint(0, 0);
        public string TextString { get; set; }
        public double Height { get; set; }

        protected override void CopyPoints()
        {
            InsertionPoint = InsertionPoint.Copy();
        }

        internal override IEnumerable<gPoint> Points()
        {
            return new[] { InsertionPoint };
        }
    }

    public class vdInsert : vdFigure
    {
        public VectorDraw.Professional.vdObjects.vdBlock Block { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint(0, 0);

        protected override void CopyPoints()
        {
            InsertionPoint = InsertionPoint.Copy();
        }

        /// <summary>
        /// The block's figures moved to the insertion point.
        /// </summary>
        internal override IEnumerable<gPoint> Points()
        {
            return Block.Entities.SelectMany(f => f.Points())
                .Select(p => new gPoint(p.x + InsertionPoint.x, p.y + InsertionPoint.y));
        }
    }
}

namespace VectorDraw.Professional.vdObjects
{
    public class vdEntities : List<vdFigure>
    {
        public bool RemoveItem(vdFigure figure)
        {
            return Remove(figure);
        }
    }

    public class vdBlock
    {
        public vdBlock(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public vdEntities Entities { get; } = new vdEntities();
    }

    public class vdBlocks : List<vdBlock>
    {
        public vdBlock FindName(string name)
        {
            return this.FirstOrDefault(b => b.Name == name);
        }
    }

    public class vdDocument
    {
        public vdBlocks Blocks { get; } = new vdBlocks();

        /// <summary>
        /// The figures of the model, the drawing itself.
        /// </summary>
        public vdEntities Model { get; } = new vdEntities();

        /// <summary>
        /// The corners of the view.
        /// </summary>
        public gPoint LowerLeft { get; private set; } = new gPoint(0, 0);
        public gPoint UpperRight { get; private set; } = new gPoint(0, 0);

        /// <summary>
        /// The figures of a VDML file.
        /// </summary>
        public List<vdFigure> ReadVdml(string fileName)
        {
            List<vdFigure> figures = new List<vdFigure>();
            foreach (XElement e in XDocument.Load(fileName).Root.Elements())
            {
                if (e.Name.LocalName == "vdLine")
                {
                    figures.Add(new vdLine { Label = (string)e.Attribute("Label"), StartPoint = ParsePoint(e, "StartPoint"), EndPoint = ParsePoint(e, "EndPoint") });
                }
                else if (e.Name.LocalName == "vdText")
                {
                    figures.Add(new vdText
                    {
                        Label = (string)e.Attribute("Label"),
                        InsertionPoint = ParsePoint(e, "InsertionPoint"),
                        Height = double.Parse((string)e.Attribute("Height"), CultureInfo.InvariantCulture),
                        TextString = (string)e.Attribute("TextString")
                    });
                }
            }
            return figures;
        }

        static gPoint ParsePoint(XElement e, string name)
        {
            double[] xy = ((string)e.Attribute(name)).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new gPoint(xy[0], xy[1]);
        }

        /// <summary>
        /// Sets the view to the extents of the model; an empty model leaves the view as it is.
        /// </summary>
        public void ZoomExtents()
        {
            List<gPoint> points = Model.SelectMany(f => f.Points()).ToList();
            if (points.Count > 0)
            {
                LowerLeft = new gPoint(points.Min(p => p.x), points.Min(p => p.y));
                UpperRight = new gPoint(points.Max(p => p.x), points.Max(p => p.y));
            }
        }
    }
}
