using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VDrawHelper
{
    /// <summary>
    /// A drawing session on a component's document. Figures go into the open block, or into the
    /// model when no block is open.
    /// </summary>
    public class VDraw
    {
        VDComp _vdComp;
        vdBlock _openBlock;

        public VDraw(VDComp vdComp)
        {
            this._vdComp = vdComp;
        }

        /// <summary>
        /// Loads the figures of a VDML file into the document's block of that name (a new block, or the
        /// existing one emptied first) and makes it the open block.
        /// </summary>
        public vdBlock CreateBlockFromFile(string path, string name)
        {
            vdDocument doc = _vdComp.vdDoc;
            vdBlock blk = doc.Blocks.FindName(name);
            if (blk == null)
            {
                blk = new vdBlock(name);
                doc.Blocks.Add(blk);
            }
            blk.Entities.Clear();
            blk.Entities.AddRange(doc.ReadVdml(path));
            _openBlock = blk;
            return blk;
        }

        public void AddFigure(vdFigure figure)
        {
            (_openBlock != null ? _openBlock.Entities : _vdComp.vdDoc.Model).Add(figure);
        }

        public void EndBlock()
        {
            _openBlock = null;
        }

        public void End()
        {
            EndBlock();
        }

        /// <summary>
        /// Removes every figure of the model; the blocks stay.
        /// </summary>
        public static void ClearAll(vdDocument doc)
        {
            doc.Model.Clear();
        }

        public static vdFigure GetVdFigureBlock(vdBlock block, string label)
        {
            return FindTag(block.Entities, label).FirstOrDefault();
        }

        public static List<vdFigure> GetVdFigureListBlock(vdBlock block, string label)
        {
            return FindTag(block.Entities, label).ToList();
        }

        public static IEnumerable<vdFigure> FindTag(vdEntities entities, string tag)
        {
            return entities.Where(f => f.Label == tag);
        }

        /// <summary>
        /// Runs the drawing script of a sheet: row 0 is a header, each later row a command in column 0
        /// with its arguments in the next columns, as the sheet's formulas compute them:
        /// INSERT name x y, LINE x1 y1 x2 y2, TEXT x y height text. A row with no known command, or an
        /// INSERT of a block that does not exist, is skipped.
        /// </summary>
        public static void ExecuteDrawingScript(VDraw vdraw, SheetView sheet)
        {
            vdDocument doc = vdraw._vdComp.vdDoc;
            for (int i = 1; i < sheet.RowCount; i++)
            {
                Func<int, object> arg = j => sheet.Cells[i, j].Value;
                Func<int, double> num = j => Convert.ToDouble(arg(j), CultureInfo.InvariantCulture);
                vdFigure figure = null;
                switch (arg(0) as string)
                {
                    case "INSERT":
                        vdBlock blk = doc.Blocks.FindName(Convert.ToString(arg(1), CultureInfo.InvariantCulture));
                        if (blk != null)
                        {
                            figure = new vdInsert { Block = blk, InsertionPoint = new gPoint(num(2), num(3)) };
                        }
                        break;
                    case "LINE":
                        figure = new vdLine { StartPoint = new gPoint(num(1), num(2)), EndPoint = new gPoint(num(3), num(4)) };
                        break;
                    case "TEXT":
                        figure = new vdText { InsertionPoint = new gPoint(num(1), num(2)), Height = num(3), TextString = Convert.ToString(arg(4), CultureInfo.InvariantCulture) };
                        break;
                }
                if (figure != null)
                {
                    figure.SetUnRegisterDocument(doc);
                    figure.setDocumentDefaults();
                    vdraw.AddFigure(figure);
                }
            }
        }

        public static void ZoomExtend(vdDocument doc)
        {
            doc.ZoomExtents();
        }
    }
}
