/*
 * Static helpers shared by the game: the controlling player and lookups of its signed-in profile
 * through GamerServices, a shared Random, angle and Catmull-Rom math, loading sprite-sheet
 * rectangles from a text file into a caller's dictionary, opening the marketplace, and resetting
 * device states. ControllingPlayer is the state most of them read, so it should be set before the
 * gamer-tag lookup or a purchase.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace FENVOLOR.Helpers
{
    /// <summary>
    /// A central game helper class that the whole game can share and utilize.
    /// </summary>
    public class GameHelper
    {
        /// <summary>
        /// Null means no player has been chosen: GetSignedInGamerTag then throws and
        /// ValidGamerProfileSignIn returns false.
        /// </summary>
        static public PlayerIndex? ControllingPlayer { get; set; }

        static public string GetSignedInGamerTag()
        {
            if (ControllingPlayer == null)
                throw new SystemException("GetSignedInGamerTag() -> Controlling Player is NULL");

            return Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer].Gamertag;
        }

        // A random number helper that can be shared amongst the game.
        static public System.Random Random =
            new System.Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Lerps by a fraction drawn from NextDouble; with min 2 and max 6, a draw of 0.25 gives 3.
        /// </summary>
        static public float RandomNumberBetween(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)Random.NextDouble());
        }

        static public int AngleBetweenTwoPoints(Vector2 pointA, Vector2 pointB)
        {      
            // This finds the angle between two points and returns it in a 0 to 360 degree format
            Single angle = (Single)Math.Atan2(pointB.Y - pointA.Y, pointB.X - pointA.X);
            // Atan2 gives -180 to 180 degrees, so after the +90 shift the result runs from -90 to
            // 270. A point straight to the right gives 90, one below it (larger Y) gives 180, and
            // one above it gives 0.
            return Convert.ToInt16(angle * (180.0f / MathHelper.Pi) + 90);
        }

        static public bool ValidGamerProfileSignIn()
        {
            if (ControllingPlayer == null)
                return false;

            // True only when one of the signed-in gamers sits on the controlling player's index.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (signedInGamer.PlayerIndex == GameHelper.ControllingPlayer)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Loads in a sprite sheet's rectangles.
        /// </summary>
        /// <param name="spriteSourceRectangles"></param>
        /// <param name="filename"></param>
        static public void LoadSpriteSheet(Dictionary<string, Rectangle> spriteSourceRectangles, string filename)
        {
            // The filename is read relative to a Content folder under the working directory.
            using (StreamReader streamReader = new StreamReader(
                    String.Concat("Content/", filename)))
            {
                while (!streamReader.EndOfStream)
                {
                    string lineRead = streamReader.ReadLine();
                    string[] split = lineRead.Split('=');
                    // Each line must look like "name = x y width height"; for example, "ship = 0 0
                    // 64 32" becomes key "ship" with Rectangle(0, 0, 64, 32). A line with no "=",
                    // fewer than four numbers, doubled spaces, or a name already in the dictionary
                    // throws.
                    string[] sourceRec = split[1].Trim().Split(' ');

                    Rectangle Value = new Rectangle(int.Parse(sourceRec[0]), int.Parse(sourceRec[1]), int.Parse(sourceRec[2]), int.Parse(sourceRec[3]));

                    spriteSourceRectangles.Add(split[0].Trim(), Value);
                }
            }
        }

        /// <summary>
        /// Purchasing System
        /// </summary>
        static public void Purchase()
        {
            // Every exception is caught and dropped, including the one from casting a null
            // ControllingPlayer, so in that case the call does nothing.
            try
            {
                if (!Guide.IsVisible)
                {
                    if (Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer] != null)
                    {
                        if (Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer].Privileges.AllowPurchaseContent)
                        {
                            if (Gamer.SignedInGamers[(PlayerIndex)ControllingPlayer].IsSignedInToLive)
                            {
                                // The marketplace opens only for a signed-in gamer who may
                                // purchase content and is signed in to Live; every other case
                                // shows the same alert box.
                                Guide.ShowMarketplace((PlayerIndex)ControllingPlayer);
                            }
                            else
                            {
                                Guide.BeginShowMessageBox((PlayerIndex)ControllingPlayer, "Purchase", "You need to be signed in with a Gamer Account that can purchase games", new[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                            }
                        }
                        else
                        {
                            Guide.BeginShowMessageBox((PlayerIndex)ControllingPlayer, "Purchase", "You need to be signed in with a Gamer Account that can purchase games", new[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                        }
                    }
                    else
                    {
                        Guide.BeginShowMessageBox((PlayerIndex)ControllingPlayer, "Purchase", "You need to be signed in with a Gamer Account that can purchase games", new[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                    }
                }
            }

            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Force's a 3D render pass to 
        /// be correct.
        /// </summary>
        static public void Enable3DDrawing(GraphicsDevice device)
        {
            // Default turns depth testing and depth writes back on, which 2D sprite passes can
            // leave disabled.
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Force's an 2D render pass to 
        /// be correct.
        /// </summary>
        static public void EnableAlphaDrawing(GraphicsDevice device)
        {
            device.BlendState = BlendState.AlphaBlend;
        }

        /// <summary>
        /// Applies Catmull-Rom per axis; amt 0 returns v2 and amt 1 returns v3, with v1 and v4 only
        /// shaping the curve.
        /// </summary>
        public static Vector3 catmullRom3D(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float amt)
        {
            return new Vector3(
                MathHelper.CatmullRom(v1.X, v2.X, v3.X, v4.X, amt),
                 MathHelper.CatmullRom(v1.Y, v2.Y, v3.Y, v4.Y, amt),
                 MathHelper.CatmullRom(v1.Z, v2.Z, v3.Z, v4.Z, amt));
        }
    }
}
