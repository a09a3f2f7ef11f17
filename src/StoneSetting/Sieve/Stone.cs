/*
 * Tracks the document objects that make up one stone: a circle, a hatch, a main text, and extra
 * texts kept in Texts. Its methods find these objects by id in a RhinoDoc to delete, clear, move
 * between layers, replace geometry, rewrite the text, or check that each part exists and has the
 * right kind. Shape tests are delegated to SieveHelper. Most methods rethrow errors as a plain
 * Exception whose message starts with a "Stone." method label.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Rhino.DocObjects;

namespace MitaRex.StoneSetting.Sieve
{
    public class Stone
    {
        public Stone() { }

        /// <summary>
        /// Stores ids only; nothing is looked up or checked until a method is given a document.
        /// </summary>
        public Stone(Guid circle, Guid hatch, Guid text)
        {
            Circle = circle;
            Hatch = hatch;
            Text = text;
        }

        #region Properties

        public Guid Circle { get; set; }
        public Guid Hatch { get; set; }
        public Guid Text { get; set; }
        /// <summary>
        /// Ids of extra texts beyond Text. Only DeleteTexts, and the methods that call it, touch
        /// this list.
        /// </summary>
        public List<Guid> Texts { get; } = new List<Guid>();

        #endregion

        #region Public methods

        /// <summary>
        /// Deletes the stone's circle, hatch and texts.
        /// </summary>
        public void Delete(RhinoDoc doc)
        {
            try
            {
                doc.Objects.Delete(doc.Objects.FindId(Circle));
                doc.Objects.Delete(doc.Objects.FindId(Hatch));
                doc.Objects.Delete(doc.Objects.FindId(Text));
                // DeleteTexts also empties the Texts list, but the three main ids keep their old
                // values.
                DeleteTexts(doc);
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.Delete(): " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the stone's hatch and texts, keeping its circle.
        /// </summary>
        /// <param name="doc"></param>
        public void Clear(RhinoDoc doc)
        {
            try
            {
                doc.Objects.Delete(doc.Objects.FindId(Hatch));
                doc.Objects.Delete(doc.Objects.FindId(Text));
                DeleteTexts(doc);

                // Only the hatch and text ids are reset to Guid.Empty. Circle keeps pointing at
                // the circle that stays.
                Hatch = Guid.Empty;
                Text = Guid.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.Clear(): " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the texts that the stone keeps beside its own text.
        /// </summary>
        public void DeleteTexts(RhinoDoc doc)
        {
            try
            {
                foreach (Guid id in Texts)
                {
                    // The true argument asks for a quiet delete.
                    doc.Objects.Delete(id, true);
                }
                // Cleared after the loop, so the list is never changed while it is being
                // enumerated.
                Texts.Clear();
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.DeleteTexts(): " + ex.Message);
            }
        }

        /// <summary>
        /// Moves the stone's circle, hatch and text to the given layer.
        /// </summary>
        public void UpdateLayer(RhinoDoc doc, int layerIndex)
        {
            try
            {
                RhinoObject circleObj = doc.Objects.FindId(Circle);
                circleObj.Attributes.LayerIndex = layerIndex;
                circleObj.CommitChanges();

                RhinoObject hatchObj = doc.Objects.FindId(Hatch);
                hatchObj.Attributes.LayerIndex = layerIndex;
                hatchObj.CommitChanges();

                RhinoObject textObj = doc.Objects.FindId(Text);
                // The circle and hatch are always moved, but the text only when SieveHelper
                // reports it as a text dot or a text entity.
                if (SieveHelper.IsTextDot(textObj, out TextDot _) || SieveHelper.IsText(textObj, out TextEntity _))
                {
                    textObj.Attributes.LayerIndex = layerIndex;
                    textObj.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.UpdateLayer(): " + ex.Message);
            }
        }

        /// <summary>
        /// Swaps new geometry in under the existing ids, so the stored Guids stay valid. The
        /// overloads differ only in whether the text is replaced and with which kind.
        /// </summary>
        public void Replace(RhinoDoc doc, Circle circle, Hatch hatch, TextDot text)
        {
            try
            {
                doc.Objects.Replace(Circle, circle);
                doc.Objects.Replace(Hatch, hatch);
                doc.Objects.Replace(Text, text);
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.ReplaceStone(): " + ex.Message);
            }
        }

        public void Replace(RhinoDoc doc, Circle circle, Hatch hatch)
        {
            try
            {
                doc.Objects.Replace(Circle, circle);
                doc.Objects.Replace(Hatch, hatch);
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.ReplaceStone(): " + ex.Message);
            }
        }

        public void Replace(RhinoDoc doc, Circle circle, Hatch hatch, TextEntity text)
        {
            try
            {
                doc.Objects.Replace(Circle, circle);
                doc.Objects.Replace(Hatch, hatch);
                doc.Objects.Replace(Text, text);
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.ReplaceStone(): " + ex.Message);
            }
        }

        /// <summary>
        /// Changes the stone's text.
        /// </summary>
        public void ChangeText(RhinoDoc doc, string text)
        {
            try
            {
                RhinoObject textObj = doc.Objects.FindId(Text);
                if (SieveHelper.IsTextDot(textObj, out TextDot oldTextDot))
                {
                    // A text dot keeps its position and only takes the new string.
                    TextDot newTextDot = new TextDot(text, oldTextDot.Point);

                    doc.Objects.Replace(Text, newTextDot);
                }
                else if (SieveHelper.IsText(textObj, out TextEntity oldTextEntity))
                {
                    TextEntity newTextEntity = new TextEntity();

                    int oldLength = oldTextEntity.PlainText.Length;

                    // The height scales by the old over the new character count: going from "12"
                    // to "1234" gives 2/4 = 0.5, which halves the height.
                    double newTextHeightFactor = (double)oldLength / text.Length;

                    // A single character is sized as half what its length alone implies, so the
                    // ratio is doubled when leaving one character and halved when going to one.
                    // "5" to "10" gives 1/2 × 2 = 1.0, and "10" to "5" gives 2/1 ÷ 2 = 1.0.
                    if (oldLength == 1)
                    {
                        newTextHeightFactor *= 2.0;
                    }

                    if (text.Length == 1)
                    {
                        newTextHeightFactor /= 2.0;
                    }

                    // An empty old or new text divides by zero above, which in double arithmetic
                    // gives infinity or NaN rather than an exception. The factor is reset to 1, as
                    // it is when both texts are single characters.
                    if ((oldLength == 1 && text.Length == 1) || text.Length == 0 || oldLength == 0)
                    {
                        newTextHeightFactor = 1.0;
                    }

                    newTextEntity.TextHeight = oldTextEntity.TextHeight * newTextHeightFactor;

                    // Create Plane
                    Plane plane = oldTextEntity.Plane;

                    // Correct Origin of new Plane
                    SieveHelper.IsCircle(doc.Objects.FindId(Circle), out Circle circle);
                    // Placement starts from the circle's centre, not from the old text's position.
                    plane.Origin = circle.Center;

                    Point3d deltaOrigin = new Point3d();
                    // Offsets are in plane coordinates and scale with the diameter D. Blank text
                    // uses (−D√2/3.5, D√2/8), one character uses (−D/4, D√2/4), and n characters
                    // use (−D√2/3.5, D√2/(2n)); for D = 2 and n = 4 that is about (−0.808, 0.354).
                    // A single space takes the blank branch, because it is tested first.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        deltaOrigin = plane.PointAt(-circle.Diameter * Math.Sqrt(2) / 3.5
                                                    , circle.Diameter * Math.Sqrt(2) / 8.0);
                    }
                    else
                    {

                        if (text.Length == 1)
                        {
                            // Odd Setting
                            deltaOrigin = plane.PointAt(-circle.Diameter / 4.0, circle.Diameter * Math.Sqrt(2) / 4.0);
                        }
                        else
                        {
                            // Even Setting
                            deltaOrigin = plane.PointAt(-circle.Diameter * Math.Sqrt(2) / 3.5
                                                         , circle.Diameter * Math.Sqrt(2) / 8.0 / (text.Length / 4.0));
                        }
                    }

                    // PointAt returns a world point, which becomes the new origin.
                    plane.Origin = deltaOrigin;

                    // SieveHelper re-orients the plane against the old text's Y axis before it is
                    // assigned.
                    SieveHelper.OrientPlane(ref plane, oldTextEntity.Plane.YAxis);

                    newTextEntity.Plane = plane;
                    newTextEntity.Font = oldTextEntity.Font;

                    // Add new input object
                    newTextEntity.PlainText = text;
                    // Replacing under the same id keeps Text valid.
                    doc.Objects.Replace(Text, newTextEntity);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.ChangeText(): " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether the given Guid is the stone's circle, hatch or text.
        /// </summary>
        public bool IsIn(Guid id)
        {
            try
            {
                // Ids in Texts are not considered.
                return (Circle == id || Hatch == id || Text == id);
            }
            catch (Exception ex)
            {
                throw new Exception("Stone.IsIn(): " + ex.Message);
            }
        }

        /// <summary>
        /// Checks that the stone has its circle and hatch, and a valid text if any.
        /// </summary>
        public bool IsValid(RhinoDoc doc)
        {
            // Circle
            var circleObject = doc.Objects.FindId(Circle);
            // A circle and a hatch are both required. A missing object, or one of the wrong kind,
            // makes the stone invalid.
            if (circleObject == null || !SieveHelper.IsCircle(circleObject, out Circle _))
            {
                return false;
            }

            // Hatch
            var hatchObject = doc.Objects.FindId(Hatch);
            if (hatchObject == null || !SieveHelper.IsHatch(hatchObject, out Hatch _))
            {
                return false;
            }

            // Text
            var textObject = doc.Objects.FindId(Text);
            // The text is optional: a missing text object passes, but an object of another kind
            // fails.
            if (textObject != null
                    && (!SieveHelper.IsText(textObject, out TextEntity _)
                            && !SieveHelper.IsTextDot(textObject, out TextDot _)))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
