/*
 * xUnit tests that run BridgeDraw.Regen on small U-beam projects against assets/u_beam.xlsx. They
 * check the drawn model (strand table, typical-section strands, notes, title, view extents) and
 * the input copy saved in temp/. Project builds the input with span 24000 and strands on level A
 * at {1,6} and level C at {2,4,5}. Regen wires a fresh VDComp for each call. Inserted, Texts,
 * Strands and Label read the inserted blocks back so the asserts can compare plain strings.
 */
using BridgeData;
using BridgeEngine;
using ClosedXML.Excel;
using DataShared;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VDrawHelper;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using Xunit;

namespace BridgeEngine.Tests
{
    // Every Regen saves temp/u_beam.xlsx, so the tests run one at a time.
    public class BridgeDrawTests
    {
        const string Workbook = "assets/u_beam.xlsx";

        static DebondedStrandData Group(int length, params string[] labels)
        {
            return new DebondedStrandData { DebondedLength = length, StrandDataList = labels.Select(l => new StrandData { StrandLabel = l }).ToList() };
        }

        /// <summary>
        /// The level A and C arrangement is fixed here; a test that needs another level adds it to
        /// the returned project.
        /// </summary>
        static BridgeProjectData Project(string notesKey, params DebondedStrandData[] groups)
        {
            Data input = new Data { Name = BridgeProjectSession.UBEAMINPUT };
            input.DataDict["u_beam_type"] = 1;
            input.DataDict["span_length"] = 24000;
            input.DataDict["notes"] = notesKey;
            BridgeProjectData prjData = new BridgeProjectData();
            prjData.InputDataList.Add(input);
            prjData.DebondedStrandDataList.AddRange(groups);
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'A', StrandHorPosition = new List<int> { 1, 6 } });
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'C', StrandHorPosition = new List<int> { 2, 4, 5 } });
            return prjData;
        }

        /// <summary>
        /// Each call gets a new VDComp, so the document starts with no blocks and an empty model.
        /// </summary>
        static BridgeDraw Regen(BridgeProjectData prjData, string workbook = Workbook)
        {
            BridgeDraw draw = new BridgeDraw();
            draw.SetVDComp(new VDComp());
            draw.SetFilePath(workbook);
            draw.SetProjectData(prjData);
            draw.Regen();
            return draw;
        }

        static vdBlock Inserted(BridgeDraw draw, string blockName)
        {
            // SingleOrDefault returns null when the block is not inserted and throws when it is
            // inserted twice, so every lookup also checks that a block was not drawn twice.
            return draw.VdDoc.Model.OfType<vdInsert>().Select(i => i.Block).SingleOrDefault(b => b.Name == blockName);
        }

        // The texts of a label, top to bottom.
        static string[] Texts(vdBlock block, string label)
        {
            // Sorting by descending y reads the table rows from top to bottom.
            return block.Entities.OfType<vdText>().Where(t => t.Label == label).OrderByDescending(t => t.InsertionPoint.y).Select(t => t.TextString).ToArray();
        }

        static string[] Strands(vdBlock typical)
        {
            // Coordinates are insertion points inside the typical block, listed in the order the
            // strands were inserted.
            return typical.Entities.OfType<vdInsert>().Select(i => i.Block.Name + " " + i.InsertionPoint.x + " " + i.InsertionPoint.y).ToArray();
        }

        static string Label(BridgeDraw draw, string blockName)
        {
            // Null when the block holds no text; throws when it holds more than one.
            return draw.VdDoc.Blocks.FindName(blockName).Entities.OfType<vdText>().SingleOrDefault()?.TextString;
        }

        [Fact]
        public void Regen_DrawsTableStrandsNotesAndTitle_AndSavesTheInput()
        {
            BridgeDraw draw = Regen(Project("standard", Group(0, "A1", "A6"), Group(1500, "C2", "C4", "C5")));

            vdBlock table = Inserted(draw, "u1_strand_mark");
            // Strand labels of a group are joined with ", ", and the total row comes last.
            Assert.Equal(new[] { "A1, A6", "C2, C4, C5", "TOTAL NO. OF STRANDS" }, Texts(table, "strand_mark"));
            // The counts are the group sizes 2 and 3, with a total of 2 + 3 = 5.
            Assert.Equal(new[] { "2", "3", "5" }, Texts(table, "strand_no"));
            // With no StrandXDict set, x comes from the workbook. Level A uses the plain strand
            // block at y 60; level C sits at y 160 in a left_ or right_ block chosen by the sign
            // of x, so -300 is left and 100 is right.
            Assert.Equal(new[] { "strand -550 60", "strand 550 60", "left_strand_2 -300 160", "right_strand_4 100 160", "right_strand_5 300 160" },
                Strands(Inserted(draw, "u1_typical")));
            Assert.Contains("ALL DIMENSIONS ARE IN MILLIMETRES.", Texts(Inserted(draw, "notes"), "Text"));
            Assert.Contains(draw.VdDoc.Model.OfType<vdText>(), t => t.TextString == "U1 BEAM - SPAN 24000 mm");

            using (XLWorkbook saved = new XLWorkbook(Path.Combine("temp", "u_beam.xlsx")))
            {
                IXLWorksheet input = saved.Worksheet("input");
                // Cells B3 to B6 of the saved input sheet hold, in order, the type, the span, a
                // value of 2 for this project and the notes key.
                Assert.Equal(new[] { "1", "24000", "2", "standard" }, Enumerable.Range(3, 4).Select(r => input.Cell(r, 2).GetString()).ToArray());
            }
        }

        [Fact]
        public void ZoomExtend_ViewEnclosesTheExtremeFigures()
        {
            BridgeDraw draw = Regen(Project("standard", Group(0, "A1", "A6"), Group(1500, "C2")));

            draw.ZoomExtend();

            // Left: the section's top corner; right and top: the table and its heading; bottom: the title's line.
            Assert.Equal((-1200.0, -750.0), (draw.VdDoc.LowerLeft.x, draw.VdDoc.LowerLeft.y));
            Assert.Equal((6600.0, 1700.0), (draw.VdDoc.UpperRight.x, draw.VdDoc.UpperRight.y));
        }

        [Fact]
        public void StrandTable_RowAGroupAndTotal_LinesLengthenedByGroup_SameOnRedraw()
        {
            // Regenerating the same draw a second time must give the same table; Inserted would
            // throw if the table block were inserted twice.
            BridgeDraw draw = Regen(Project("standard", Group(0, "A1"), Group(2000, "A6", "C2"), Group(0, "C5")));
            draw.Regen();

            vdBlock table = Inserted(draw, "u1_strand_mark");
            // A length of 0 prints "NO DEBONDING", and any other length prints its number.
            Assert.Equal(new[] { "NO DEBONDING", "2000", "NO DEBONDING" }, Texts(table, "debonded_length"));
            Assert.Equal(new[] { "A1", "A6, C2", "C5", "TOTAL NO. OF STRANDS" }, Texts(table, "strand_mark"));
            // The counts are 1 + 2 + 1 = 4.
            Assert.Equal(new[] { "1", "2", "1", "4" }, Texts(table, "strand_no"));
            // The template's lines run from 250 down to -250: three groups add 750 below.
            List<vdLine> verticals = table.Entities.OfType<vdLine>().Where(l => l.Label == "line_vertical").ToList();
            Assert.Equal(4, verticals.Count);
            Assert.All(verticals, l => Assert.Equal((-1000.0, 250.0), (System.Math.Min(l.StartPoint.y, l.EndPoint.y), System.Math.Max(l.StartPoint.y, l.EndPoint.y))));
            // The horizontals step down 250 each, from the template's bottom at -250 to the new
            // bottom at -1000.
            Assert.Equal(new[] { -250.0, -500.0, -750.0, -1000.0 },
                table.Entities.OfType<vdLine>().Where(l => l.Label == "line_horizontal").Select(l => l.StartPoint.y).ToArray());

            // With no groups there is no table, and the rest is still drawn.
            BridgeDraw noGroups = Regen(Project("standard"));
            // With no groups the table is not inserted, while the notes still are.
            Assert.Null(Inserted(noGroups, "u1_strand_mark"));
            Assert.NotNull(Inserted(noGroups, "notes"));
        }

        [Fact]
        public void Strands_PlainOnLevelsAAndB_SidedByX_MissingBlockSkipped()
        {
            BridgeProjectData prjData = Project("standard", Group(0, "A1"));
            prjData.StrandArrangementList.Add(new StrandArrangement { Level = 'B', StrandHorPosition = new List<int> { 6 } });
            // Set by the caller, so Regen keeps it: C5 on the left has no left_strand_5 block.
            Dictionary<string, int> strandX = new Dictionary<string, int> { { "A1", -500 }, { "A6", 500 }, { "B6", 450 }, { "C2", -250 }, { "C4", 250 }, { "C5", -200 } };
            prjData.StrandXDict = strandX;

            BridgeDraw draw = Regen(prjData);

            // A dictionary set by the caller is kept as the same object, not replaced by values
            // read from the workbook.
            Assert.Same(strandX, prjData.StrandXDict);
            // Level B sits at y 110, between A at 60 and C at 160, and uses the plain block. C5 at
            // x -200 would need left_strand_5, so it is left out.
            Assert.Equal(new[] { "strand -500 60", "strand 500 60", "left_strand_2 -250 160", "right_strand_4 250 160", "strand 450 110" },
                Strands(Inserted(draw, "u1_typical")));
            // The plain strand block carries no text, while each side block carries its position
            // number.
            Assert.Null(Label(draw, "strand"));
            Assert.Equal("2", Label(draw, "left_strand_2"));
            Assert.Equal("4", Label(draw, "right_strand_4"));
            // A missing side block is not created.
            Assert.Null(draw.VdDoc.Blocks.FindName("left_strand_5"));
        }

        [Fact]
        public void Notes_NumberedOneLineApart_TwoLineNoteUnderOneNumber()
        {
            vdBlock notes = Inserted(Regen(Project("standard", Group(0, "A1"))), "notes");

            // Sorting by descending y, then by x, puts each number before its text on the same
            // line.
            string[] lines = notes.Entities.OfType<vdText>().Where(t => t.Label == "Text" || t.Label == "Number")
                .OrderByDescending(t => t.InsertionPoint.y).ThenBy(t => t.InsertionPoint.x).Select(t => t.InsertionPoint.y + " " + t.TextString).ToArray();
            // Lines are 185 apart. The continuation of note 2 at -555 has no number, so note 3
            // starts at -740.
            Assert.Equal(new[]
            {
                "-185 1.", "-185 ALL DIMENSIONS ARE IN MILLIMETRES.",
                "-370 2.", "-370 DEBONDED STRANDS SHALL BE SHEATHED OVER THE LENGTH SHOWN",
                "-555 FROM EACH END OF THE BEAM.",
                "-740 3.", "-740 STRANDS SHALL BE 15.2 mm DIAMETER, LOW RELAXATION."
            }, lines);
        }

        [Fact]
        public void Notes_KeyWithNoFile_DrawsNoNotes()
        {
            // An unknown notes key drops only the notes; the strand table is still drawn.
            BridgeDraw draw = Regen(Project("missing", Group(0, "A1")));

            Assert.Null(Inserted(draw, "notes"));
            Assert.NotNull(Inserted(draw, "u1_strand_mark"));
        }

        [Fact]
        public void Workbook_MissingLeavesAnEmptyModel_TagWithNoValueEmptiedInTheCopy()
        {
            // A workbook that cannot be opened leaves the model empty rather than throwing.
            Assert.Empty(Regen(Project("standard", Group(0, "A1")), "assets/no_such.xlsx").VdDoc.Model);

            BridgeProjectData prjData = Project("standard", Group(0, "A1"));
            // Without a span_length value, the test expects B4 in the saved copy to be emptied
            // rather than keep the template's value.
            prjData.InputDataList[0].DataDict.Remove("span_length");
            Regen(prjData);

            using (XLWorkbook saved = new XLWorkbook(Path.Combine("temp", "u_beam.xlsx")))
            {
                Assert.True(saved.Worksheet("input").Cell("B4").IsEmpty());
            }
        }

        [Fact]
        public void DrawScript_UnknownCommandAndMissingBlockSkipped()
        {
            string workbook = Path.Combine(Path.GetTempPath(), "u_beam_script.xlsx");
            using (XLWorkbook wb = new XLWorkbook(Workbook))
            {
                IXLWorksheet sheet = wb.Worksheet("draw");
                // Inserts two rows above the first command so these rows run first; row 1 stays
                // the header that the script skips.
                sheet.Row(2).InsertRowsAbove(2);
                // CIRCLE is no known command, so its row draws nothing.
                sheet.Cell("A2").Value = "CIRCLE";
                sheet.Cell("B2").Value = 0;
                sheet.Cell("A3").Value = "INSERT";
                // The formula gives "u" & 1 & "_elevation" = "u1_elevation" once type 1 is in B3;
                // no block of that name exists, so the insert is skipped.
                sheet.Cell("B3").FormulaA1 = "\"u\"&input!B3&\"_elevation\"";
                wb.SaveAs(workbook);
            }

            BridgeDraw draw = Regen(Project("standard", Group(0, "A1")), workbook);

            // The last figure is a line, which has neither block nor text, so only its type name
            // and a space are printed.
            Assert.Equal(new[] { "vdInsert u1_typical", "vdInsert u1_strand_mark", "vdInsert notes", "vdText U1 BEAM - SPAN 24000 mm", "vdLine " },
                draw.VdDoc.Model.Select(f => f.GetType().Name + " " + ((f as vdInsert)?.Block.Name ?? (f as vdText)?.TextString)).ToArray());
            vdLine line = draw.VdDoc.Model.OfType<vdLine>().Single();
            // The title's line runs at y -750, the same bottom found in the ZoomExtend test.
            Assert.Equal((-1200.0, -750.0, 1800.0, -750.0), (line.StartPoint.x, line.StartPoint.y, line.EndPoint.x, line.EndPoint.y));
        }
    }
}
