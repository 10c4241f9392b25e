/*
 * Builds a bridge U-beam drawing in a VectorDraw document from an Excel-style workbook and the
 * project data. Regen drives everything. It clears the document and opens the workbook. It fills
 * the strand X/Y position lookups if they are not set yet. It writes the U-beam input values into
 * the "input" sheet, then calls the private helpers to draw the debonded-strand table, the strand
 * markers and the notes. Last, it runs the workbook's "draw" sheet script and saves a copy to a
 * temp folder. The helpers rely on the shared project data and on the lookups Regen fills
 * beforehand.
 */
using BridgeData;
using DataShared;
using FarPoint.Win.Spread;
using FarPointHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VDrawHelper;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace BridgeEngine
{
    /// <summary>
    /// Holds the drawing component, workbook path and project data. SetVDComp, SetFilePath and
    /// SetProjectData must all be called before Regen, because Regen and the helpers read these
    /// fields without null checks.
    /// </summary>
    public class BridgeDraw
    {
        /// <summary>
        /// Drawing component that VdDoc reads its document from; null until SetVDComp is called.
        /// </summary>
        VDComp _vdComp;
        string _filePath;
        public string FilePath
        {
            get { return _filePath; }
        }
        /// <summary>
        /// Project data shared with the helpers. Regen also writes the strand position dictionaries
        /// into it, so they persist across later Regen calls.
        /// </summary>
        BridgeProjectData _prjData;

        #region
        /// <summary>
        /// Builds the debonded-strand mark table from the beam-type template. The table has one
        /// 250-unit row per debonded group, and the mark and count columns get one extra total row.
        /// </summary>
        private void drawStrandTable(VDraw vdraw, int beamType)
        {
            // With no debonded-strand groups there is no table to draw.
            if (_prjData.DebondedStrandDataList.Count == 0)
            {
                return;
            }
            // Strand mark table
            string filePath = "assets/VDML/U" + beamType.ToString() + "/u" + beamType.ToString() + "_strand_mark.vdml";
            string blkName = Path.GetFileNameWithoutExtension(filePath);
            vdBlock blk_marktable_typical = vdraw.CreateBlockFromFile(filePath, blkName);
            List<vdFigure> list = VDraw.GetVdFigureListBlock(blk_marktable_typical, "line_vertical");
            double height = 250;
            //debondedStrand
            double height_all = height * _prjData.DebondedStrandDataList.Count;
            foreach (vdFigure figure in list)
            {
                if (figure is vdLine)
                {
                    vdLine l = figure as vdLine;
                    // Only the lower end of each tagged vertical line moves down, so the lines
                    // keep their top and stretch over the added rows.
                    if (l.StartPoint.y > l.EndPoint.y)
                    {
                        l.EndPoint.y = l.EndPoint.y - height_all;
                    }
                    else
                    {
                        l.StartPoint.y = l.StartPoint.y - height_all;
                    }
                }
            }
            vdFigure fig = VDraw.GetVdFigureBlock(blk_marktable_typical, "line_horizontal");
            if (fig != null && fig is vdLine)
            {
                vdLine l = fig as vdLine;
                for (int i = 0; i < _prjData.DebondedStrandDataList.Count; i++)
                {
                    // Clone i sits 250·(i+1) below the template line; with 3 groups, new lines are
                    // added at offsets 250, 500 and 750.
                    double dis = height * (i + 1);
                    vdLine v = l.Clone(VdDoc) as vdLine;
                    gPoint p1 = v.StartPoint;
                    gPoint p2 = v.EndPoint;
                    p1.y = p1.y - dis;
                    p2.y = p2.y - dis;
                    v.StartPoint = p1;
                    v.EndPoint = p2;
                    vdraw.AddFigure(v);
                }
            }
            vdFigure fig_debondLength = VDraw.GetVdFigureBlock(blk_marktable_typical, "debonded_length");
            vdFigure fig_strandMark = VDraw.GetVdFigureBlock(blk_marktable_typical, "strand_mark");
            vdFigure fig_strandNo = VDraw.GetVdFigureBlock(blk_marktable_typical, "strand_no");
            if(fig_debondLength!=null && fig_strandMark!=null && fig_strandNo != null)
            {
                // The debonded-length column is filled only when both the length and mark figures
                // are text. The mark and count columns below are each checked on their own.
                if(fig_debondLength is vdText && fig_strandMark is vdText)
                {
                    vdText text = fig_debondLength as vdText;
                    // The first row reuses the template text itself, and only the later rows are
                    // clones.
                    int no = _prjData.DebondedStrandDataList[0].DebondedLength;                    
                    string str = no.ToString();
                    // A length of 0 is shown as "NO DEBONDING" instead of the number.
                    if (no==0)
                    {
                        str = "NO DEBONDING";
                    }
                    text.TextString = str;
                    for (int i = 1; i < _prjData.DebondedStrandDataList.Count; i++)
                    {
                        no = _prjData.DebondedStrandDataList[i].DebondedLength;
                        str = no.ToString();
                        if (no == 0)
                        {
                            str = "NO DEBONDING";
                        }
                        vdText v = text.Clone(VdDoc) as vdText;
                        double dis = height * i;
                        v.InsertionPoint.y = v.InsertionPoint.y - dis;
                        v.TextString = str;
                        vdraw.AddFigure(v);
                    }
                }
                if (fig_strandMark is vdText)
                {
                    vdText strandMarkText = fig_strandMark as vdText;
                    string[] array = _prjData.DebondedStrandDataList[0].StrandDataList.Select(obj => obj.StrandLabel).ToArray();
                    string str = string.Join(", ", array);
                    strandMarkText.TextString = str;
                    // The loop runs to Count inclusive. The last pass writes the "TOTAL NO. OF
                    // STRANDS" label one row below the last group instead of reading a group that
                    // does not exist.
                    for (int i = 1; i <= _prjData.DebondedStrandDataList.Count; i++)
                    {
                        if(i == _prjData.DebondedStrandDataList.Count)
                        {
                            str = "TOTAL NO. OF STRANDS";
                        }
                        else
                        {
                            array = _prjData.DebondedStrandDataList[i].StrandDataList.Select(obj => obj.StrandLabel).ToArray();
                            str = string.Join(", ", array);
                        }
                        vdText v = strandMarkText.Clone(VdDoc) as vdText;
                        double dis = height * i;
                        v.InsertionPoint.y = v.InsertionPoint.y - dis;
                        v.TextString = str;
                        vdraw.AddFigure(v);
                    }
                }
                if (fig_strandNo is vdText)
                {
                    vdText strandNoText = fig_strandNo as vdText;
                    string str;
                    int no = _prjData.DebondedStrandDataList[0].StrandDataList.Count;
                    str = no.ToString();
                    strandNoText.TextString = str;
                    for (int i = 1; i <= _prjData.DebondedStrandDataList.Count; i++)
                    {
                        if (i == _prjData.DebondedStrandDataList.Count)
                        {
                            // The total row sums strand counts over all groups; for example,
                            // groups of 4, 6 and 2 strands give "12".
                            str = _prjData.DebondedStrandDataList.Sum(obj => obj.StrandDataList.Count).ToString();
                        }
                        else
                        {
                            no = _prjData.DebondedStrandDataList[i].StrandDataList.Count;
                            str = no.ToString();
                        }
                        vdText v = strandNoText.Clone(VdDoc) as vdText;
                        double dis = height * i;
                        v.InsertionPoint.y = v.InsertionPoint.y - dis;
                        v.TextString = str;
                        vdraw.AddFigure(v);
                    }
                }
            }
            // Called after the table figures are added, matching the CreateBlockFromFile …
            // EndBlock pairing the other helpers use.
            vdraw.EndBlock();
        }

        /// <summary>
        /// Draws strand markers at their section coordinates, and only when at least one debonded
        /// group exists. It first makes sure the marker blocks are defined, then inserts one marker
        /// per strand position in each arrangement.
        /// </summary>
        private void drawStrand(VDraw vdraw, int beamType)
        {
            //宣告參數
            if (_prjData.DebondedStrandDataList.Count > 0)
            {
                string left_path = "assets/VDML/left_strand.vdml";
                string right_path = "assets/VDML/right_strand.vdml";
                string blkname = "strand";
                // The unlabelled "strand" block is made from the left marker file with its "text"
                // figure removed. It is created only if no block of that name exists yet, so
                // repeated Regen calls reuse it.
                vdBlock blk_L = VdDoc.Blocks.FindName(blkname);
                if (blk_L == null && File.Exists(left_path))
                {
                    blk_L = vdraw.CreateBlockFromFile(left_path, blkname);
                    vdFigure fig_L = VDraw.GetVdFigureBlock(blk_L, "text");
                    if (fig_L != null && fig_L is vdText)
                    {
                        blk_L.Entities.RemoveItem(fig_L);
                    }
                }
                vdraw.EndBlock();
                // Creates numbered left markers "left_strand_1" to "left_strand_3", each with its
                // number written into the template text.
                for (int i = 1; i < 4; i++)
                {
                    blkname = "left_strand_" + i.ToString();
                    blk_L = VdDoc.Blocks.FindName(blkname);
                    if (blk_L == null && File.Exists(left_path))
                    {
                        blk_L = vdraw.CreateBlockFromFile(left_path, blkname);
                        vdFigure fig_L = VDraw.GetVdFigureBlock(blk_L, "text");
                        if (fig_L != null && fig_L is vdText)
                        {
                            (fig_L as vdText).TextString = i.ToString();
                        }
                    }
                }
                // Creates numbered right markers "right_strand_3" to "right_strand_6". A number
                // with no matching block is simply not drawn later.
                for (int i = 3; i < 7; i++)
                {
                    blkname = "right_strand_" + i.ToString();
                    vdBlock blk_R = VdDoc.Blocks.FindName(blkname);
                    if (blk_R == null && File.Exists(right_path))
                    {
                        blk_R = vdraw.CreateBlockFromFile(right_path, blkname);
                        vdFigure fig_R = VDraw.GetVdFigureBlock(blk_R, "text");
                        if (fig_R != null && fig_R is vdText)
                        {
                            (fig_R as vdText).TextString = i.ToString();
                        }
                    }
                }
                vdraw.EndBlock();
                string filePath = "assets/VDML/U" + beamType.ToString() + "/u" + beamType.ToString() + "_typical.vdml";
                string blkName = Path.GetFileNameWithoutExtension(filePath);
                // Loads the typical section for the beam type, e.g.
                // "assets/VDML/U3/u3_typical.vdml" for type 3.
                vdraw.CreateBlockFromFile(filePath, blkName);
                for (int i = 0; i < _prjData.StrandArrangementList.Count; i++)
                {
                    StrandArrangement arrangement = _prjData.StrandArrangementList[i];
                    string level = arrangement.Level.ToString();
                    for (int j = 0; j < arrangement.StrandHorPosition.Count; j++)
                    {
                        string no = arrangement.StrandHorPosition[j].ToString();
                        string str = level + no;
                        // The X key is level plus position, e.g. level C and position 2 give "C2",
                        // and Y is keyed by level alone. Both keys must exist, or the dictionary
                        // indexer throws KeyNotFoundException.
                        int pointX = _prjData.StrandXDict[str];
                        int pointY = _prjData.StrandYDict[level];
                        string blockName = "";
                        // Levels A and B always get the plain marker. Other levels pick the
                        // right-hand numbered block for X ≥ 0 and the left-hand one for X < 0.
                        if (level == "A" || level == "B")
                        {
                            blockName = "strand";
                        }
                        else if (pointX >= 0)
                        {
                            blockName = "right_strand_" + no;
                        }
                        else if (pointX < 0)
                        {
                            blockName = "left_strand_" + no;
                        }
                        // A missing block (e.g. "left_strand_5") leaves that position without a
                        // marker and no error.
                        vdBlock blk = VdDoc.Blocks.FindName(blockName);
                        if (blk != null)
                        {
                            vdInsert cpyInsert = new vdInsert();
                            cpyInsert.SetUnRegisterDocument(VdDoc);
                            cpyInsert.setDocumentDefaults();
                            cpyInsert.Block = blk;
                            // The marker is placed at the integer coordinates read from the
                            // position dictionaries.
                            cpyInsert.InsertionPoint = new gPoint(pointX, pointY);
                            vdraw.AddFigure(cpyInsert);
                        }
                    }
                }
                vdraw.EndBlock();
            }
        }

        /// <summary>
        /// Fills the notes template from column 0 of the "notes" sheet of the given workbook. Each
        /// note may span several lines and is numbered at its first line. Nothing is drawn unless
        /// both the workbook and the template file exist.
        /// </summary>
        private void drawNotes(VDraw vdraw, string filePath)
        {
            string vdmlPath = "assets/VDML/notes.vdml";
            if (File.Exists(filePath) && File.Exists(vdmlPath))
            {
                string blkName = Path.GetFileNameWithoutExtension(vdmlPath);
                vdBlock blk = vdraw.CreateBlockFromFile(vdmlPath, blkName);

                using (FpSpread sp = new FpSpread())
                {
                    if (sp.Open(filePath))
                    {
                        SheetViewHelper.UnprotectSpread(sp);
                        SheetView notesSv = sp.Sheets.Find("notes");
                        if (notesSv != null)
                        {
                            List<string> list = new List<string>();
                            // Only non-null cells are kept, so blank rows in the sheet do not
                            // create empty notes.
                            for (int i = 0; i < notesSv.RowCount; i++)
                            {
                                Cell cell = notesSv.Cells[i, 0];
                                if (cell != null && cell.Value != null)
                                {
                                    list.Add(cell.Value.ToString());
                                }
                            }

                            // First throws InvalidOperationException if the template has no figure
                            // tagged "Number" or "Text".
                            vdFigure numberFigure = VDraw.FindTag(blk.Entities, "Number").First();
                            vdFigure textFigure = VDraw.FindTag(blk.Entities, "Text").First();

                            vdText numberText = numberFigure as vdText;
                            vdText text = textFigure as vdText;
                            // Line pitch is 1.85 text heights; with a text height of 2.5, each
                            // line is 4.625 units below the previous one.
                            double disOfOneText = 1.85 * text.Height;
                            string seperator = "\r\n";
                            gPoint no_insertPoint = numberText.InsertionPoint;
                            gPoint insertPoint = text.InsertionPoint;
                            int num = 0;
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Splitting on both '\r' and '\n' with RemoveEmptyEntries turns
                                // "a\r\nb" into two lines with no empty entry between them.
                                List<string> textList = list[i].Split(seperator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                                for (int j = 0; j < textList.Count; j++)
                                {
                                    string val = textList[j];
                                    // num counts lines across all notes, so a note's lines
                                    // continue below the previous note instead of restarting at
                                    // the template.
                                    double height = num * disOfOneText;

                                    // The first line of the first note overwrites the template
                                    // text itself, and the template number figure is left as it is
                                    // for note 1.
                                    if (i == 0 && j == 0)
                                    {
                                        text.TextString = val;
                                    }
                                    else
                                    {
                                        vdText copyText = text.Clone(VdDoc) as vdText;
                                        copyText.InsertionPoint = insertPoint - new gPoint(0, height);
                                        copyText.TextString = val;
                                        vdraw.AddFigure(copyText);

                                        // A number clone "n." is added only at a note's first
                                        // line; e.g. if note 2 starts at the 4th line overall,
                                        // "2." is placed 3 pitches down.
                                        if (j == 0)
                                        {
                                            vdText copyNumberText = numberText.Clone(VdDoc) as vdText;
                                            copyNumberText.InsertionPoint = no_insertPoint - new gPoint(0, height);
                                            copyNumberText.TextString = (i + 1).ToString() + ".";
                                            vdraw.AddFigure(copyNumberText);
                                        }
                                    }
                                    num += 1;
                                }
                            }
                        }
                    }
                }
                vdraw.EndBlock();
            }
        }
        #endregion
        /// <summary>
        /// Accessing this before SetVDComp throws NullReferenceException, because _vdComp is null.
        /// </summary>
        public VectorDraw.Professional.vdObjects.vdDocument VdDoc { get { return _vdComp.vdDoc; } }

        public BridgeDraw()
        {

        }

        /// <summary>
        /// associate vdcomp object
        /// </summary>
        /// <param name="vdComp"></param>
        public void SetVDComp(VDComp vdComp)
        {
            this._vdComp = vdComp;
        }

        /// <summary>
        /// associate excel file
        /// </summary>
        /// <param name="filePath"></param>
        public void SetFilePath(string filePath)
        {
            // The same path is read by Regen, and its file name is reused for the temp output
            // copy.
            this._filePath = filePath;
        }

        /// <summary>
        /// associate project data
        /// </summary>
        /// <param name="prjData"></param>
        public void SetProjectData(BridgeProjectData prjData)
        {
            this._prjData = prjData;
        }

        /// <summary>
        /// draw vd object
        /// </summary>
        public void Regen()
        {
            // The document is cleared first, so each Regen redraws from scratch. If the workbook
            // cannot be opened, the result is an empty drawing.
            VDraw.ClearAll(VdDoc);
            VDraw vdraw = new VDraw(_vdComp);
            #region Getting the excel file and drawing the vd object.
            if (File.Exists(_filePath))
            {
                using (FarPoint.Win.Spread.FpSpread spread = new FarPoint.Win.Spread.FpSpread())
                {
                    if (spread.Open(_filePath))
                    {
                        SheetViewHelper.UnprotectSpread(spread);
                        //init strand dictionary
                        if (_prjData.StrandXDict == null)
                        {
                            // Built only when the dictionary is still null, so the sheet is read
                            // once per project data object and later Regen calls reuse it.
                            SheetView sv_x = spread.Sheets.Find("strand_position_x");
                            Dictionary<string, int> strandDictX = new Dictionary<string, int>();
                            if (sv_x != null)
                            {
                                // Row 0 and column 0 hold headers; the key is the column header
                                // plus the row header, e.g. column "C" and row "2" give "C2".
                                for (int i = 1; i < sv_x.Rows.Count; i++)
                                {
                                    for (int j = 1; j < sv_x.Columns.Count; j++)
                                    {
                                        if (sv_x.Cells[i, j] != null)
                                        {
                                            object val = sv_x.Cells[i, j].Value;
                                            if (val != null)
                                            {
                                                int no = Convert.ToInt32(val);
                                                object col_value = sv_x.Cells[0, j].Value;
                                                object row_value = sv_x.Cells[i, 0].Value;
                                                if (col_value != null && row_value != null)
                                                {
                                                    string coord = col_value.ToString();
                                                    coord += row_value.ToString();
                                                    // Dictionary.Add throws ArgumentException on a
                                                    // repeated key, so header pairs must be unique.
                                                    strandDictX.Add(coord, no);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            _prjData.StrandXDict = strandDictX;
                        }
                        if (_prjData.StrandYDict == null)
                        {
                            SheetView sv_y = spread.Sheets.Find("strand_position_y");
                            Dictionary<string, int> strandDictY = new Dictionary<string, int>();
                            if (sv_y != null)
                            {
                                // Y positions come from row 1 only, keyed by the row 0 header of
                                // each column (the level).
                                for (int j = 1; j < sv_y.Columns.Count; j++)
                                {
                                    if (sv_y.Cells[1, j] != null)
                                    {
                                        object val = sv_y.Cells[1, j].Value;
                                        if (val != null)
                                        {
                                            int no = Convert.ToInt32(val);
                                            object col_value = sv_y.Cells[0, j].Value;
                                            if (col_value != null)
                                            {
                                                string coord = col_value.ToString();
                                                strandDictY.Add(coord, no);
                                            }
                                        }
                                    }
                                }
                            }
                            _prjData.StrandYDict = strandDictY;
                        }
                        SheetView inputSv = spread.Sheets.Find("input");
                        if (inputSv != null)
                        {
                            // Cells named START and END mark the block of input rows to fill.
                            Cell from = inputSv.Cells["START"];
                            Cell to = inputSv.Cells["END"];

                            // The returned map gives the column indexes of the "Tag" and "Value"
                            // headers used below.
                            Dictionary<string, int> inputTagDict = SheetViewHelper.FindTagColDic(inputSv, 0, 0, 0, -1);
                            //find input data
                            Data uBeamInputData = _prjData.InputDataList.Find(obj => obj.Name == BridgeProjectSession.UBEAMINPUT);
                            if (uBeamInputData != null)
                            {
                                //create a dictionary containing all the data settings in the data_input excel then assign a value
                                Dictionary<string, object> dict = uBeamInputData.DataDict.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                                // ToDictionary makes a new dictionary, so this extra key does not
                                // go into the project's DataDict. Add throws if DataDict already
                                // has "strand_line_number".
                                dict.Add("strand_line_number", _prjData.DebondedStrandDataList.Count);

                                // Only rows strictly between the markers are filled; with START on
                                // row 4 and END on row 10, rows 5 to 9 are processed.
                                for (int i = from.Row.Index + 1; i < to.Row.Index; i++)
                                {
                                    object val = inputSv.Cells[i, inputTagDict["Tag"]].Value;
                                    Cell cell = inputSv.Cells[i, inputTagDict["Value"]];
                                    if (val != null)
                                    {
                                        string str = val.ToString();
                                        // Each tagged value cell is cleared first, so tags with no
                                        // matching key end up empty instead of keeping stale
                                        // values.
                                        SheetViewHelper.ClearValue(cell);
                                        if (dict.ContainsKey(str))
                                        {
                                            SheetViewHelper.ValueAssignment(cell, dict[str]);
                                        }
                                    }
                                }
                                // This is an unboxing cast, so the stored value must be a boxed
                                // int or the cast throws InvalidCastException.
                                int beamType = (int)dict["u_beam_type"];
                                drawStrandTable(vdraw, beamType);    //畫Strand Table
                                drawStrand(vdraw, beamType);    //畫strand

                                string notesKey = dict["notes"].ToString();
                                // With notes key "A" this gives "notes_A.xml" in the session's
                                // notes directory.
                                string notesPath = Path.Combine(BridgeProjectSession.NotesDirectory, "notes_" + notesKey + ".xml");
                                drawNotes(vdraw, notesPath);
                            }
                        }
                        SheetView drawSv = spread.Sheets.Find("draw");
                        if (drawSv != null)
                        {
                            // Runs after the input values are written, so the script sees the
                            // updated sheet contents.
                            VDraw.ExecuteDrawingScript(vdraw, drawSv);
                        }
                        string tempRealOutputFolder = "temp";    //輸出計算結果Excel的暫存檔案目錄
                        if (!Directory.Exists(tempRealOutputFolder))
                        {
                            Directory.CreateDirectory(tempRealOutputFolder);
                        }
                        // The relative "temp" folder resolves against the current working
                        // directory, and the file keeps the workbook's name.
                        string tempXlsxOutput = Path.Combine(tempRealOutputFolder, Path.GetFileName(_filePath));
                        if (File.Exists(tempXlsxOutput))    //輸出之前先確定該檔案是否存在，有的話刪去
                        {
                            File.Delete(tempXlsxOutput);
                        }
                        // The filled-in workbook is written only to the temp copy; this method
                        // never saves back to _filePath.
                        spread.Save(tempXlsxOutput, FarPoint.Win.Spread.SaveXMLOptions.None);
                        #endregion
                    }
                }
            }
            // Runs even when the workbook is missing or cannot be opened, closing the drawing
            // session started by the new VDraw.
            vdraw.End();
        }

        public void ZoomExtend()
        {
            // Fits the view to all drawn entities; call it after Regen to show the new drawing.
            VDraw.ZoomExtend(VdDoc);
        }
    }
}
