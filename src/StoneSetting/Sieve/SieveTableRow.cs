using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaRex.StoneSetting.Sieve
{
    /// <summary>
    /// Describes the row for a stone table, a row consists of stones.
    /// </summary>
    public class SieveTableRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SieveTableRow"/> class.
        /// </summary>
        public SieveTableRow()
        {
            Stones = new List<Stone>();
        }

        /// <summary>
        /// Gets or sets the associated <see cref="SieveRow"/> with the row.
        /// </summary>
        public SieveRow Row { get; set; }

        /// <summary>
        /// Gets or sets the collection of <see cref="Stone"/>s.
        /// </summary>
        public List<Stone> Stones { get; set; }

        /// <summary>
        /// Gets the quantity of the row.
        /// </summary>
        public uint Quantity
        {
            get
            {
                // The list count is never negative, so the cast to uint cannot wrap.
                return (uint)Stones.Count;
            }
        }

        /// <summary>
        /// Finds the specified <see cref="Stone"/> (Circle Guid).
        /// </summary>
        /// <param name="id">The Circle Guid.</param>
        /// <returns>The associated <see cref="Stone"/>.</returns>
        public Stone Find(Guid id)
        {
            try
            {
                // Returns null when no stone matches the Guid.
                return Stones.FirstOrDefault(s => s.IsIn(id));
            }
            catch (Exception ex)
            {
                // Every wrapper rethrows a plain Exception carrying only the message, so the
                // original exception type and stack trace are lost.
                throw new Exception("SieveTableRow.Find(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the specified <see cref="Stone"/>s layer.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="stone">The stone.</param>
        /// <param name="layerIndex">Index of the layer.</param>
        /// <exception cref="Exception"></exception>
        public void UpdateLayer(RhinoDoc doc, Stone stone, int layerIndex)
        {
            try
            {
                stone.UpdateLayer(doc, layerIndex);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.UpdateLayer(): " + ex.Message);
            }
        }

        /// <summary>
        /// Updates all layers.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="layerIndex">The new layer index.</param>
        /// <exception cref="Exception"></exception>
        public void UpdateLayer(RhinoDoc doc, int layerIndex)
        {
            try
            {
                // A failure stops the loop, so stones before the failing one already have the new
                // layer and the rest keep their old one.
                foreach (Stone stone in Stones)
                {
                    stone.UpdateLayer(doc, layerIndex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.UpdateLayer(): " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the specified stone's <see cref="Circle"/> and <see cref="Hatch"/>.
        /// </summary>
        /// <param name="doc">The RhinoDocument.</param>
        /// <param name="stone">The stone.</param>
        /// <param name="circle">The new circle.</param>
        /// <param name="hatch">The new hatch.</param>
        /// <param name="text">The new text.</param>
        /// <exception cref="Exception"></exception>
        public void ReplaceStone(RhinoDoc doc, Stone stone, Circle circle, Hatch hatch, TextDot text)
        {
            try
            {
                stone.Replace(doc, circle, hatch, text);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.ReplaceStone(): " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the specified stone's <see cref="Circle"/> and <see cref="Hatch"/>.
        /// </summary>
        /// <param name="doc">The RhinoDocument.</param>
        /// <param name="stone">The stone.</param>
        /// <param name="circle">The new circle.</param>
        /// <param name="hatch">The new hatch.</param>
        /// <param name="text">The new text.</param>
        /// <exception cref="Exception"></exception>
        public void ReplaceStone(RhinoDoc doc, Stone stone, Circle circle, Hatch hatch, TextEntity text)
        {
            try
            {
                stone.Replace(doc, circle, hatch, text);
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.ReplaceStone(): " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the specified <see cref="Stone"/>.
        /// </summary>
        /// <param name="doc">The RhinoDocument.</param>
        /// <param name="stone">The stone.</param>
        /// <exception cref="Exception"></exception>
        public void DeleteStone(RhinoDoc doc, Stone stone)
        {
            try
            {
                if (Stones.Contains(stone))
                {
                    // The stone is deleted from the document before it leaves the list, so if
                    // Delete throws, the stone stays in the row.
                    stone.Delete(doc);
                    Stones.Remove(stone);
                }
                else { throw new Exception("The stone is not part of the row"); }
            }
            catch (Exception ex)
            {
                // The message is prefixed again, so a stone that is not in the row reports
                // "SieveTableRow.Delete(): The stone is not part of the row".
                throw new Exception("SieveTableRow.Delete(): " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes all stones.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        public void DeleteAll(RhinoDoc doc)
        {
            try
            {
                while (Stones.Count > 0)
                {
                    // DeleteStone removes the stone it deletes, so index 0 is always the next one
                    // and the loop ends once the list is empty.
                    DeleteStone(doc, Stones[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.DeleteAll(): " + ex.Message);
            }
        }

        /// <summary>
        /// Clears all stones.
        /// </summary>
        /// <param name="doc">The RhinoDocument.</param>
        public void ClearAll(RhinoDoc doc)
        {
            try
            {
                // Only this method tolerates a null Stones; the other members throw on it.
                if (Stones != null && Stones.Count > 0)
                {
                    foreach (Stone stone in Stones)
                    {
                        stone.Clear(doc);
                    }
                }
                // The list is replaced rather than emptied, so any caller holding the old list
                // still sees the cleared stones; this also resets a null Stones.
                Stones = new List<Stone>();
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.ClearAll(): " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the empty or unvalid <see cref="Stone"/>s.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <returns>True/False</returns>
        public bool RemoveEmpty(RhinoDoc doc)
        {
            try
            {
                // A stone counts as empty when its circle Guid is no longer found in the document;
                // returns true if at least one stone was removed.
                bool res = false;
                for (int i = 0; i < Stones.Count; i++)
                {
                    if (doc.Objects.FindId(Stones[i].Circle) == null)
                    {
                        DeleteStone(doc, Stones[i]);
                        // DeleteStone removes the stone from Stones, so the next stone has shifted
                        // into index i; stepping back keeps it from being skipped.
                        i--;
                        res = true;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.RemoveEmpty(): " + ex.Message);
            }
        }

        /// <summary>
        /// Changes the text of all of the row's stones.
        /// </summary>
        /// <param name="doc">The Rhino document.</param>
        /// <param name="text">The new text.</param>
        /// <exception cref="Exception"></exception>
        public void ChangeText(RhinoDoc doc, string text)
        {
            try
            {
                // As with UpdateLayer, a failure leaves earlier stones with the new text and later
                // ones unchanged.
                foreach (Stone stone in Stones)
                {
                    stone.ChangeText(doc, text);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SieveTableRow.ChangeText(): " + ex.Message);
            }
        }

        /// <summary>
        /// Determines whether the specified Guid is part of a stone.
        /// </summary>
        /// <param name="id">The Guid.</param>
        /// <returns>
        ///   <c>true</c> if the specified Guid is part of a stone, otherwise, <c>false</c>.
        /// </returns>
        public bool IsIn(Guid id)
        {
            try
            {
                // Uses the same match as Find, so this is true exactly when Find would return a
                // stone.
                return Stones.FirstOrDefault(s => s.IsIn(id)) != null;
            }
            catch (Exception ex)
            {
                throw new Exception("TableRow.IsIn(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the total kt.
        /// </summary>
        /// <returns>The total kts of the carat and quantity.</returns>
        /// <exception cref="Exception"></exception>
        public decimal GetTotKt()
        {
            try
            {
                // Carats per stone times the stone count, e.g. 0.05 × 12 stones = 0.60; a null Row
                // throws and is wrapped.
                return (Row.Carats * Quantity);
            }
            catch (Exception ex)
            {
                throw new Exception("TableRow.GetTotKt(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the total price.
        /// </summary>
        /// <returns>The total kts of the carat and quantity * price.</returns>
        /// <exception cref="Exception"></exception>
        public decimal GetTotPrice()
        {
            try
            {
                // Price is multiplied by the stone count only, not by carats, e.g. 2.50 × 12
                // stones = 30.00.
                return (Row.Price * Quantity);
            }
            catch (Exception ex)
            {
                throw new Exception("TableRow.GetTotPrice(): " + ex.Message);
            }
        }
    }
}
