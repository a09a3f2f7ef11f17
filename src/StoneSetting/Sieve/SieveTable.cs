using MitaRex.Helpers;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Describes the table for a sieve, a collection of rows, stones, and text.
    /// </summary>
    public class SieveTable
    {
        /// <summary>
        /// The text plane, defined by the first diamond's.
        /// </summary>
        public Plane plane = Plane.WorldXY;

        /// <summary>
        /// Initializes a new instance of the <see cref="SieveTable"/> class.
        /// </summary>
        /// <param name="helper">The helper functions for the table.</param>
        public SieveTable(SieveFunctions helper)
        {
            // Starts with no rows. plane stays WorldXY until the first non-dot text is created.
            Rows = new List<SieveTableRow>();
            Helper = helper;
        }

        /// <summary>
        /// Gets or sets the <see cref="SieveTableRow"/>s of the table.
        /// </summary>
        public List<SieveTableRow> Rows { get; set; }

        /// <summary>
        /// Gets or sets the current diameter of the sieve row being workeds upon.
        /// </summary>
        public decimal CurrDiam { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the objects related to the row are being edited.
        /// </summary>
        public bool IsEditing { get; set; } = false;

        /// <summary>
        /// Gets or sets the helper functions for the table.
        /// </summary>
        public SieveFunctions Helper { get; set; }

        /// <summary>
        /// Adds a new stone to a row.
        /// </summary>
        /// <param name="row">The <see cref="SieveRow"/> to add the stone to.</param>
        /// <param name="stone">The <see cref="Circle"/> Guid.</param>
        /// <param name="hatch">The <see cref="Hatch"/> Guid.</param>
        /// <param name="label">The text Guid.</param>
        /// <returns>True if the row didn't exist and a new one was created, false if the stone was added to an existing row.</returns>
        /// <exception cref="Exception"></exception>
        public bool Add(SieveRow row, Guid stone, Guid hatch, Guid label)
        {
            try
            {
                // Matches rows with ==, whereas Find(SieveRow) uses Equals. Returns true only when
                // a new row had to be created.
                SieveTableRow tableRow = Rows.FirstOrDefault(r => r.Row == row);
                if (tableRow == null)
                {
                    tableRow = new SieveTableRow() { Row = row };
                    tableRow.Stones = new List<Stone>();
                    tableRow.Stones.Add(new Stone(stone, hatch, label));
                    Rows.Add(tableRow);
                    return true;
                }
                tableRow.Stones.Add(new Stone(stone, hatch, label));
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Add(): " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if the table has any rows.
        /// </summary>
        /// <returns>
        ///   <c>True</c> if the table has any rows, otherwise <c>False</c>.
        /// </returns>
        public bool Any()
        {
            try
            {
                // Rows that exist but hold no stones count as empty.
                return Rows.Any() && Rows.FirstOrDefault(r => r.Stones.Any()) != null;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Any(): " + ex.Message);
            }
        }

        /// <summary>
        /// Clones the specified table.
        /// </summary>
        /// <returns>A cloned <see cref="SieveTable"/>.</returns>
        public SieveTable Clone()
        {
            try
            {
                // Stones are rebuilt from their circle, hatch and text ids only. The copy refers
                // to the same document objects and shares the SieveRow instances with the source.
                // plane, CurrDiam and IsEditing are not copied.
                SieveTable table = new SieveTable(Helper);
                foreach (SieveTableRow tableRow in Rows)
                {
                    foreach (Stone stone in tableRow.Stones)
                    {
                        table.Add(tableRow.Row, stone.Circle, stone.Hatch, stone.Text);
                    }
                }
                return table;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Clone(): " + ex.Message);
            }
        }

        /// <summary>
        /// Clears all <see cref="SieveTableRow"/>s.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        public void ClearAll(RhinoDoc doc)
        {
            try
            {
                // IsEditing makes RemoveEmpty a no-op while the rows delete their objects.
                IsEditing = true;
                if (Rows != null && Rows.Count > 0)
                {
                    foreach (SieveTableRow tableRow in Rows)
                    {
                        tableRow.ClearAll(doc);
                    }
                }
                // The list is replaced whether or not it was null or empty, so Rows is never null
                // afterwards.
                Rows = new List<SieveTableRow>();
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.ClearAll(): " + ex.Message);
            }
            finally { IsEditing = false; }
        }

        /// <summary>
        /// Clears all texts.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        public void ClearText(RhinoDoc doc)
        {
            try
            {
                // Redraw is suspended while every label is deleted, then re-enabled and redrawn
                // once.
                doc.Views.RedrawEnabled = false;
                foreach (SieveTableRow tableRow in Rows)
                {
                    foreach (Stone stone in tableRow.Stones)
                    {
                        doc.Objects.Delete(doc.Objects.FindId(stone.Text));
                        stone.DeleteTexts(doc);
                    }
                }
                doc.Views.RedrawEnabled = true;
                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateAllStones(): " + ex.Message);
            }
        }

        /// <summary>
        /// Creates all texts in the table.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="layers">The text layers.</param>
        /// <param name="dot">A value indicating whether the text should be dot.</param>
        /// <exception cref="Exception"></exception>
        public void CreateAllText(RhinoDoc doc, List<int> layers, bool dot)
        {
            try
            {
                // Exactly five layers are required, one per text kind written in CreateRowTexts.
                if (layers.Count != 5) { throw new Exception("Not enough layers to create all text"); }
                foreach (SieveTableRow row in Rows)
                {
                    CreateRowTexts(doc, row, layers, dot);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.CreateAllText(): " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the texts of the specified row.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="row">The <see cref="SieveTableRow"/>.</param>
        /// <param name="layers">The texts layer.</param>
        /// <param name="dot">Should the text be <see cref="TextDot"/> or not.</param>
        /// <exception cref="Exception"></exception>
        public void CreateRowTexts(RhinoDoc doc, SieveTableRow row, List<int> layers, bool dot)
        {
            try
            {
                IsEditing = true;
                if (Helper != null)
                {
                    foreach (Stone stone in row.Stones)
                    {
                        // Resolving through the circle id returns the table's own Stone instance,
                        // which is the one whose ids get rewritten.
                        Stone currStone = FindStone(stone.Circle);
                        if (currStone == null) { throw new Exception("The stone is not part of the table"); }
                        if (!currStone.IsValid(doc)) { throw new Exception("The stone is not valid"); }
                        Circle circle;
                        SieveHelper.IsCircle(doc.Objects.FindId(currStone.Circle), out circle);
                        // Old texts are deleted before new ones are made, so each stone keeps one
                        // set of labels.
                        doc.Objects.Delete(currStone.Text, true);
                        currStone.DeleteTexts(doc);
                        // Exactly five passes, one per layer. Index 0 is the diameter, 1 carats, 2
                        // description, 3 price and 4 the zero-based row index. From the second
                        // pass on, the previous Text id is pushed into Texts first. Text ends up
                        // holding the index-4 text and Texts the other four.
                        for (int i = 0; i < layers.Count; i++)
                        {
                            if (i > 0) { currStone.Texts.Add(currStone.Text); }
                            string text;
                            if (i == 1) { text = row.Row.Carats.ToString(); }
                            else if (i == 2) { text = row.Row.Description; }
                            else if (i == 3) { text = row.Row.Price.ToString(); }
                            else if (i == 4) { text = Rows.IndexOf(row).ToString(); }
                            else { text = row.Row.Diameter.ToString(); }
                            if (dot) { currStone.Text = Helper.CreateTextDotId(doc, circle.Center, SieveHelper.FromHex(row.Row.HexColor), text, layers[i]); }
                            else
                            {
                                // The table plane is captured from the first circle labelled while
                                // it still equals WorldXY. Every later text is rotated so its Y
                                // axis follows that plane's, which keeps labels aligned across
                                // stones.
                                if (plane == Plane.WorldXY) { plane = circle.Plane; }
                                Plane circlePlane = circle.Plane;
                                SieveHelper.OrientPlane(ref circlePlane, plane.YAxis);
                                currStone.Text = Helper.AddTextId(doc, circlePlane, row.Row.Diameter, text, layers[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.CreateStoneTexts(): " + ex.Message);
            }
            finally
            {
                IsEditing = false;
            }
        }

        /// <summary>
        /// Deletes all rows of the sieve table.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <exception cref="Exception"></exception>
        public void DeleteAll(RhinoDoc doc)
        {
            try
            {
                IsEditing = true;
                // Always deletes Rows[0] because DeleteRow removes the row from Rows; a foreach
                // over Rows would fail once the list changed.
                while (Rows.Count > 0)
                {
                    DeleteRow(doc, Rows[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.DeleteAll(): " + ex.Message);
            }
            finally
            {
                IsEditing = false;
            }
        }

        /// <summary>
        /// Deletes the specified row.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="row">The <see cref="SieveTableRow"/> to delete.</param>
        /// <exception cref="Exception"></exception>
        public void DeleteRow(RhinoDoc doc, SieveTableRow row)
        {
            try
            {
                IsEditing = true;
                // Rows not in the table throw instead of being ignored. Document objects are
                // deleted before the row is unlinked.
                if (Rows.Contains(row)) { row.DeleteAll(doc); Rows.Remove(row); }
                else { throw new Exception("The row is not part of the table"); }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.DeleteRow(): " + ex.Message);
            }
            finally
            {
                IsEditing = false;
            }
        }

        /// <summary>
        /// Finds the row with the specified diameter.
        /// </summary>
        /// <param name="diam">The diameter.</param>
        /// <returns>
        /// A <see cref="SieveTableRow"/>.
        /// </returns>
        public SieveTableRow Find(decimal diam)
        {
            try
            {
                // Exact decimal comparison; returns the first row with that diameter or null.
                return Rows.FirstOrDefault(r => r.Row.Diameter == diam);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Find(): " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the row associated with the specified <see cref="SieveRow"/>.
        /// </summary>
        /// <param name="row">The <see cref="SieveRow"/>.</param>
        /// <returns>
        /// A <see cref="SieveTableRow"/>.
        /// </returns>
        public SieveTableRow Find(SieveRow row)
        {
            try
            {
                return Rows.FirstOrDefault(r => r.Row.Equals(row));
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Find(): " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the stone with the specified Guid.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// A <see cref="Stone"/>.
        /// </returns>
        public Stone FindStone(Guid id)
        {
            try
            {
                foreach (SieveTableRow tableRow in Rows)
                {
                    Stone stone = tableRow.Find(id);
                    if (stone != null) { return stone; }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Find(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets all <see cref="Stone"/>s related to the collection of <see cref="RhinoObject"/>s.
        /// </summary>
        /// <param name="rhObj">The collection of <see cref="RhinoObject"/>s.</param>
        /// <returns>A collection of <see cref="Stone"/>s.</returns>
        public List<Stone> GetAllStones(IEnumerable<RhinoObject> rhObj)
        {
            try
            {
                List<Stone> stones = new List<Stone>();
                foreach (RhinoObject rhObject in rhObj)
                {
                    Stone stone = FindStone(rhObject.Id);
                    // One Stone is added once even if several of the given objects resolve to it.
                    if (stone != null && !stones.Contains(stone)) { stones.Add(stone); }
                }
                return stones;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.GetAllStones(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets all <see cref="Stone"/>s related to the collection of <see cref="ObjRef"/>s.
        /// </summary>
        /// <param name="rhObj">The collection of <see cref="ObjRef"/>s.</param>
        /// <returns>A collection of <see cref="Stone"/>s.</returns>
        public List<Stone> GetAllStones(ObjRef[] rhObj)
        {
            try
            {
                List<Stone> stones = new List<Stone>();
                foreach (ObjRef rhObject in rhObj)
                {
                    Stone stone = FindStone(rhObject.ObjectId);
                    // One Stone is added once even if several of the given references resolve to
                    // it.
                    if (stone != null && !stones.Contains(stone)) { stones.Add(stone); }
                }
                return stones;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.GetAllStones(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the total carats of the sieve.
        /// </summary>
        /// <returns>The total carats (as in 1, 2, 3).</returns>
        /// <exception cref="Exception"></exception>
        public decimal GetTotKt()
        {
            try
            {
                decimal totKt = 0m;
                foreach (SieveTableRow tableRow in Rows)
                {
                    totKt += tableRow.GetTotKt();
                }
                return totKt;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.GetTotKt(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the total quantity.
        /// </summary>
        /// <returns>The total number of stones of all rows.</returns>
        /// <exception cref="Exception"></exception>
        public decimal GetTotQty()
        {
            try
            {
                // Quantities are summed as uint before widening to decimal.
                uint totQty = 0;
                foreach (SieveTableRow tableRow in Rows)
                {
                    totQty += tableRow.Quantity;
                }
                return totQty;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.GetTotQty(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the total price.
        /// </summary>
        /// <returns>The total: kt * qt * price (for quotations).</returns>
        /// <exception cref="Exception"></exception>
        public decimal GetTotPrice()
        {
            try
            {
                decimal totPrice = 0m;

                foreach (SieveTableRow tableRow in Rows)
                {
                    totPrice += tableRow.GetTotPrice();
                }

                return totPrice;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.GetTotKt(): " + ex.Message);
            }
        }

        /// <summary>
        /// Determines whether the table contains a stone with the specified Guid.
        /// </summary>
        /// <param name="id">The Guid.</param>
        /// <returns>
        ///   <c>true</c> if the table contains a stone with the specified Guid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsIn(Guid id)
        {
            try
            {
                return Rows.FirstOrDefault(r => r.IsIn(id)) != null;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.IsIn(): " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the row with the specified diameter.
        /// </summary>
        /// <param name="diam">The diameter.</param>
        /// <returns>
        ///   <c>true</c> if the row is removed; otherwise, <c>false</c>.
        /// </returns>
        public bool Remove(decimal diam)
        {
            try
            {
                SieveTableRow row = Find(diam);
                if (row != null)
                {
                    // Only unlinks the row; its document objects are left in place.
                    Rows.Remove(row);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Remove(): " + ex.Message);
            }
        }
        public bool Remove(SieveTableRow row)
        {
            try
            {
                return Rows.Remove(row);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.Remove(): " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the empty or unvalid <see cref="Stone"/>s and <see cref="SieveTableRow"/>s.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <returns>True/False</returns>
        /// <exception cref="Exception"></exception>
        public bool RemoveEmpty(RhinoDoc doc)
        {
            try
            {
                bool res = false;
                // Does nothing while IsEditing is set, so objects deleted by an edit in progress
                // are not pruned halfway. Without a Helper it also returns false.
                if (Helper != null && !IsEditing)
                {
                    for (int i = 0; i < Rows.Count; i++)
                    {
                        // res reports only stones removed inside rows; dropping an already empty
                        // row does not set it.
                        if (Rows[i].RemoveEmpty(doc)) { res = true; }

                        // A row left with no stones is dropped, and i steps back because the next
                        // row has shifted into its slot.
                        if (Rows[i].Quantity == 0) { Remove(Rows[i]); i--; }
                    }
                    Helper.DeleteEmptyLayers(doc, "dm ");
                }
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.RemoveEmpty(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates all <see cref="Stone"/>s in the table with the row values.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="textDot">Whether to create a dot or not per stone if <paramref name="textType"/> is set to a value other than <c>NONE</c>.</param>
        /// <param name="textType">The type of text to create in the rows if any.</param>
        /// <param name="line">The vector of the line quotation (this will align all texts to stay on that line).</param>
        /// <exception cref="Exception"></exception>
        public void UpdateAllStones(RhinoDoc doc, bool textDot, uint textType, Vector3d line)
        {
            try
            {
                foreach (SieveTableRow tableRow in Rows)
                {
                    foreach (Stone stone in tableRow.Stones)
                    {
                        UpdateStone(doc, stone, tableRow.Row, textDot, textType, line);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateAllStones(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates all <see cref="Stone"/>s in the table with the row values.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="textDot">Whether to create a dot or not per stone if <paramref name="textType"/> is set to a value other than <c>NONE</c>.</param>
        /// <param name="textType">The type of text to create in the rows if any.</param>
        /// <exception cref="Exception"></exception>
        public void UpdateAllStones(RhinoDoc doc, bool textDot, uint textType)
        {
            try
            {
                foreach (SieveTableRow tableRow in Rows)
                {
                    foreach (Stone stone in tableRow.Stones)
                    {
                        UpdateStone(doc, stone, tableRow.Row, textDot, textType);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateAllStones(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the specified <see cref="Stone"/> with the row values.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="stone">The stone to update.</param>
        /// <param name="row">The row associated with the stone.</param>
        /// <param name="textDot">Whether to create a dot or not if <paramref name="textType"/> is set to a value other than <c>NONE</c>.</param>
        /// <param name="textType">The type of text to create in the row if any.</param>
        /// <exception cref="Exception"></exception>
        public bool UpdateStone(RhinoDoc doc, Stone stone, SieveRow row, bool textDot, uint textType)
        {
            try
            {
                IsEditing = true;
                if (Helper != null)
                {
                    // The stone passed in may come from a Clone. Looking it up by circle id
                    // ensures the table's own instance is updated and moved.
                    Stone currStone = FindStone(stone.Circle);
                    if (currStone == null) { throw new Exception("The stone is not part of the table"); }
                    RhinoObject circleObj = doc.Objects.FindId(stone.Circle);
                    if (circleObj != null && SieveHelper.IsCircle(circleObj, out Circle currCircle))
                    {
                        // Keeps the stone's plane and centre but resizes it to the row diameter: a
                        // 1.3 diameter gives radius 0.65.
                        Circle circle = new Circle(currCircle.Plane, currCircle.Center, ((double)row.Diameter / 2));
                        int layerIndex = Helper.GetLayerIndex(doc, row.Diameter, SieveHelper.FromHex(row.HexColor));
                        Hatch hatch = HatchHelper.CreateRoundHatch(circle);
                        currStone.DeleteTexts(doc);
                        // textType 5 means no text. 1 is carats, 2 description, 3 price and 4 the
                        // row index; any other value, 0 included, shows the diameter.
                        if (textType != 5)
                        {
                            string text;
                            if (textType == 1) { text = row.Carats.ToString(); }
                            else if (textType == 2) { text = row.Description; }
                            else if (textType == 3) { text = row.Price.ToString(); }
                            else if (textType == 4) { text = Rows.IndexOf(Find(row)).ToString(); }
                            else { text = row.Diameter.ToString(); }
                            if (textDot)
                            {
                                doc.Objects.Delete(currStone.Text, true);
                                currStone.Text = Helper.CreateTextDotId(doc, circle.Center, SieveHelper.FromHex(row.HexColor), text);
                                currStone.Replace(doc, circle, hatch);
                            }
                            else
                            {
                                // Captures the table plane the same way CreateRowTexts does, so
                                // both paths align texts to one direction.
                                if (plane == Plane.WorldXY) { plane = circle.Plane; }
                                Plane circlePlane = circle.Plane;
                                SieveHelper.OrientPlane(ref circlePlane, plane.YAxis);
                                doc.Objects.Delete(currStone.Text, true);
                                currStone.Text = Helper.AddTextId(doc, circlePlane, row.Diameter, text);
                                currStone.Replace(doc, circle, hatch);
                            }
                        }
                        else { doc.Objects.Delete(currStone.Text, true); currStone.Replace(doc, circle, hatch); }
                        currStone.UpdateLayer(doc, layerIndex);
                    }
                    else
                    {
                        throw new Exception("The stone has no circle assigned");
                    }
                    // The stone moves to the row for the new SieveRow, creating that row if
                    // needed. The row it leaves is dropped once empty.
                    SieveTableRow targetRow = Find(row);
                    if (targetRow == null)
                    {
                        targetRow = new SieveTableRow() { Row = row };
                        Rows.Add(targetRow);
                    }
                    SieveTableRow sourceRow = Rows.FirstOrDefault(r => r.Stones.Contains(currStone));
                    if (sourceRow == null) { throw new Exception("Could not find the row of the stone"); }
                    if (sourceRow != targetRow)
                    {
                        targetRow.Stones.Add(currStone);
                        sourceRow.Stones.Remove(currStone);
                        if (sourceRow.Quantity == 0) { Remove(sourceRow); }
                    }
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateStone(): " + ex.Message);
            }
            finally { IsEditing = false; }
        }

        /// <summary>
        /// Updates the specified <see cref="Stone"/> with the row values.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="stone">The stone to update.</param>
        /// <param name="row">The row associated with the stone.</param>
        /// <param name="textDot">Whether to create a dot or not if <paramref name="textType"/> is set to a value other than <c>NONE</c>.</param>
        /// <param name="textType">The type of text to create in the row if any.</param>
        /// <param name="line">The vector of the line quotation (this will align all texts to stay on that line).</param>
        /// <exception cref="Exception"></exception>
        public bool UpdateStone(RhinoDoc doc, Stone stone, SieveRow row, bool textDot, uint textType, Vector3d line)
        {
            try
            {
                IsEditing = true;
                if (Helper != null)
                {
                    Stone currStone = FindStone(stone.Circle);
                    if (currStone == null) { throw new Exception("The stone is not part of the table"); }
                    RhinoObject circleObj = doc.Objects.FindId(stone.Circle);
                    if (circleObj != null && SieveHelper.IsCircle(circleObj, out Circle currCircle))
                    {
                        Circle circle = new Circle(currCircle.Plane, currCircle.Center, ((double)row.Diameter / 2));
                        int layerIndex = Helper.GetLayerIndex(doc, row.Diameter, SieveHelper.FromHex(row.HexColor));
                        Hatch hatch = HatchHelper.CreateRoundHatch(circle);
                        currStone.DeleteTexts(doc);
                        if (textType != 5)
                        {
                            string text;
                            if (textType == 1) { text = row.Carats.ToString(); }
                            else if (textType == 2) { text = row.Description; }
                            else if (textType == 3) { text = row.Price.ToString(); }
                            else if (textType == 4) { text = Rows.IndexOf(Find(row)).ToString(); }
                            else { text = row.Diameter.ToString(); }
                            if (textDot)
                            {
                                doc.Objects.Delete(currStone.Text, true);
                                currStone.Text = Helper.CreateTextDotId(doc, circle.Center, SieveHelper.FromHex(row.HexColor), text);
                                currStone.Replace(doc, circle, hatch);
                            }
                            else
                            {
                                // Texts follow the given line direction instead of the table
                                // plane, and the table plane is not captured here.
                                Plane circlePlane = circle.Plane;
                                SieveHelper.OrientPlane(ref circlePlane, line);
                                doc.Objects.Delete(currStone.Text, true);
                                currStone.Text = Helper.AddTextId(doc, circlePlane, row.Diameter, text);
                                currStone.Replace(doc, circle, hatch);
                            }
                        }
                        else { doc.Objects.Delete(currStone.Text, true); currStone.Replace(doc, circle, hatch); }
                        currStone.UpdateLayer(doc, layerIndex);
                    }
                    else
                    {
                        throw new Exception("The stone has no circle assigned");
                    }
                    SieveTableRow targetRow = Find(row);
                    if (targetRow == null)
                    {
                        targetRow = new SieveTableRow() { Row = row };
                        Rows.Add(targetRow);
                    }
                    SieveTableRow sourceRow = Rows.FirstOrDefault(r => r.Stones.Contains(currStone));
                    if (sourceRow == null) { throw new Exception("Could not find the row of the stone"); }
                    if (sourceRow != targetRow)
                    {
                        targetRow.Stones.Add(currStone);
                        sourceRow.Stones.Remove(currStone);
                        if (sourceRow.Quantity == 0) { Remove(sourceRow); }
                    }
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateStone(): " + ex.Message);
            }
            finally { IsEditing = false; }
        }

        /// <summary>
        /// Updates all rows in the table with the new <see cref="SieveCollection"/>.
        /// </summary>
        /// <param name="sieve">The <see cref="SieveCollection"/>.</param>
        /// <exception cref="Exception"></exception>
        public void UpdateTable(SieveCollection sieve)
        {
            try
            {
                foreach (SieveTableRow tableRow in Rows)
                {
                    decimal diam = tableRow.Row.Diameter;
                    // Unlike the overload below, rows keep their stones and drawn objects as they
                    // are. Only the SieveRow reference changes, and two rows may end up sharing
                    // one entry.
                    if (sieve.ContainsKey(diam))
                    {
                        tableRow.Row = sieve[diam];
                    }
                    else
                    {
                        // A diameter missing from the new sieve snaps down to the largest smaller
                        // one. With sieve 1.0, 1.1, 1.3, a 1.2 row becomes 1.1. If no smaller
                        // diameter exists, Max throws on the empty sequence and the error is
                        // rethrown wrapped.
                        tableRow.Row = sieve[sieve.Values.Where(r => r.Diameter < diam).Max(r => r.Diameter)];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateTable(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates all rows in the table with the new <see cref="SieveCollection"/>.
        /// </summary>
        /// <param name="sieve">The <see cref="SieveCollection"/>.</param>
        /// <param name="textDot">if set to <c>true</c> [text dot].</param>
        /// <param name="textType">The text type.</param>
        /// <exception cref="Exception"></exception>
        public void UpdateTable(SieveCollection sieve, bool textDot, uint textType)
        {
            try
            {
                // Works on the active document, not on one passed in.
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                foreach (SieveTableRow tableRow in Rows.ToList())
                {
                    decimal diam = tableRow.Row.Diameter;
                    if (sieve.ContainsKey(diam))
                    {
                        tableRow.Row = sieve[diam];
                    }
                    else
                    {
                        tableRow.Row = sieve[sieve.Values.Where(r => r.Diameter < diam).Max(r => r.Diameter)];
                    }
                    // Both lists are snapshots because UpdateStone may add rows, move stones
                    // between rows and remove rows that empty. If two table rows snap to the same
                    // sieve entry, Find(row) returns the earlier one. The later row's stones then
                    // move into it, and the emptied row is removed.
                    foreach (Stone stone in tableRow.Stones.ToList())
                    {
                        UpdateStone(doc, stone, tableRow.Row, textDot, textType);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTable.UpdateTable(): " + ex.Message);
            }
        }
    }
}
