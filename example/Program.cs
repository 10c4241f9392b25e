/*
 * Builds a small U-beam project in memory, runs BridgeDraw on it and prints the resulting drawing
 * as text. The project has one input set, three debonding groups and the strand positions of
 * levels A, B and C. The draw is given a VDComp, the workbook path and the project before Regen,
 * then ZoomExtend, the same order the tests use. Every model figure is printed, with the figures
 * of each insert's block nested beneath it, followed by the view corners and the full path of the
 * saved workbook copy.
 */
using BridgeData;
using BridgeEngine;
using DataShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VDrawHelper;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

// Draws the U-beam sheet of a small project from assets/u_beam.xlsx and prints the drawing.
// Run from the repository root, where assets/ lies.
namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Wraps each label in a StrandData; a label is the level letter followed by the horizontal
        /// position, as in "A1".
        /// </summary>
        static List<StrandData> Strands(params string[] labels)
        {
            return labels.Select(label => new StrandData { StrandLabel = label }).ToList();
        }

        static string Point(gPoint p)
        {
            return "(" + p.x + ", " + p.y + ")";
        }

        /// <summary>
        /// Lines, texts and inserts are printed; any other figure type prints nothing. An insert
        /// prints only its insertion point, then recurses into its block with four more spaces of
        /// indent, so block figures appear in the block's own coordinates.
        /// </summary>
        static void Print(vdFigure figure, string indent)
        {
            if (figure is vdLine line)
            {
                Console.WriteLine(indent + "line " + line.Label + " " + Point(line.StartPoint) + " " + Point(line.EndPoint));
            }
            else if (figure is vdText text)
            {
                Console.WriteLine(indent + "text \"" + text.TextString + "\" at " + Point(text.InsertionPoint) + " height " + text.Height);
            }
            else if (figure is vdInsert insert)
            {
                Console.WriteLine(indent + "insert " + insert.Block.Name + " at " + Point(insert.InsertionPoint));
                foreach (vdFigure f in insert.Block.Entities)
                {
                    Print(f, indent + "    ");
                }
            }
        }

        public static void Main()
        {
            BridgeProjectData prjData = new BridgeProjectData();
            Data input = new Data { Name = BridgeProjectSession.UBEAMINPUT };
            input.DataDict["u_beam_type"] = 1;
            input.DataDict["span_length"] = 32500;
            // Per the NotesDirectory comment, the notes key picks the notes file by name, so
            // "standard" means notes_standard.xml; the tests show that a key with no file gives a
            // drawing without notes.
            input.DataDict["notes"] = "standard";
            prjData.InputDataList.Add(input);
            // A DebondedLength of 0 is the group with no debonding, which the strand table writes
            // as "NO DEBONDING".
            prjData.DebondedStrandDataList.Add(new DebondedStrandData { DebondedLength = 0, StrandDataList = Strands("A1", "A2", "A5", "A6", "B1", "B6") });
            prjData.DebondedStrandDataList.Add(new DebondedStrandData { DebondedLength = 2000, StrandDataList = Strands("A3", "A4") });
            prjData.DebondedStrandDataList.Add(new DebondedStrandData { DebondedLength = 4000, StrandDataList = Strands("C2", "C5") });
            // Positions run from 1 to 6 per level, so here A has 6 strands, B has 2 and C has 2,
            // the same ten strands named in the groups above.
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'A', StrandHorPosition = new List<int> { 1, 2, 3, 4, 5, 6 } });
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'B', StrandHorPosition = new List<int> { 1, 6 } });
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'C', StrandHorPosition = new List<int> { 2, 5 } });

            VDComp vdComp = new VDComp();
            BridgeDraw draw = new BridgeDraw();
            draw.SetVDComp(vdComp);
            draw.SetFilePath("assets/u_beam.xlsx");
            draw.SetProjectData(prjData);
            draw.Regen();
            draw.ZoomExtend();

            foreach (vdFigure figure in draw.VdDoc.Model)
            {
                Print(figure, "");
            }
            Console.WriteLine("view " + Point(draw.VdDoc.LowerLeft) + " to " + Point(draw.VdDoc.UpperRight));
            // Prints temp/ plus the workbook's file name, resolved against the current directory,
            // so assets/u_beam.xlsx is reported as <current directory>/temp/u_beam.xlsx.
            Console.WriteLine("workbook saved as " + Path.GetFullPath(Path.Combine("temp", Path.GetFileName(draw.FilePath))));
        }
    }
}
