/*
 * Plays an ordered list of Animate segments, each moving a position and a rotation from start
 * values to end values over a duration in seconds. Callers fill the list with Add and then call
 * Update once per frame, passing the object's Position and Rotation by reference. Update advances
 * elapsedTime, moves iAnim to the next or previous segment when the time leaves the segment's
 * range, and writes the eased values back. iAnim, elapsedTime and loopForward are the playback
 * state shared by the properties, Reset and Clear. At the end of the list, isLooping and
 * isReverseLooping decide whether playback stops, restarts at the first segment or turns around.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Comedy_Night
{
    /// <summary>
    /// Avatar Animation Studio which moves a position and rotation through a list of keyframe animations
    /// </summary>
    /// <remarks>
    /// Avatar Animation Studio
    /// = Moves stuff around via keyframes in 3D (X, Y, Z position and rotation)
    /// = Animations can loop forwards or play back and forth
    /// </remarks>
    public class AnimationStudio
    {
        #region Fields

        // active index
        public int iAnim = 0;
        /// <summary>
        /// Update returns at once while this is false. Clear and the end of a non-looping run set
        /// it false; Reset sets it true.
        /// </summary>
        public bool isEnabled = true;

        // internals
        protected float elapsedTime;
        /// <summary>
        /// Eased progress through the active segment, normally 0 to 1. Every enabled Update
        /// recomputes it.
        /// </summary>
        protected float transitionOffset;
        /// <summary>
        /// Ratio of eased progress to linear progress, held to 0..1 at the end of Update.
        /// </summary>
        protected float animSpeed;

        // animations list placeholder
        protected List<Animate> animations = new List<Animate>();

        /// <summary>
        /// Playback direction: true adds frame time to elapsedTime and false subtracts it. Only
        /// ping-pong mode flips it; Clear sets it back to true and Reset leaves it as it is.
        /// </summary>
        private bool loopForward = true;

        // looping options
        public bool isReverseLooping = false;
        /// <summary>
        /// When the last segment finishes, this restarts playback at the first segment instead of
        /// disabling it. isReverseLooping is checked first and wins when both flags are set.
        /// </summary>
        public bool isLooping = false;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the currently active animation curve
        /// </summary>
        public AnimCurve CurrentCurve
        {
            get
            {
                // Every property here indexes the list with iAnim, so on an empty list it throws
                // like any out-of-range List index.
                return this.animations[this.iAnim].AnimCurve;
            }
            set
            {
                this.animations[this.iAnim].AnimCurve = value;
            }
        }

        /// <summary>
        /// Gets or sets the time for specified animation
        /// </summary>
        public float AnimTime
        {
            get
            {
                return this.animations[this.iAnim].AnimTime;
            }
            set
            {
                this.animations[this.iAnim].AnimTime = value;
            }
        }

        /// <summary>
        /// gets the currently active animation start position
        /// </summary>
        public Vector3 StartPosition
        {
            get
            {
                return this.animations[this.iAnim].StartPosition;
            }
        }

        /// <summary>
        /// gets the currently active animation end position
        /// </summary>
        public Vector3 EndPosition
        {
            get
            {
                return this.animations[this.iAnim].EndPosition;
            }
        }

        /// <summary>
        /// gets the total number of animations
        /// </summary>
        public int Count
        {
            get
            {
                return this.animations.Count;
            }
        }        

        /// <summary>
        /// End position of the segment before the active one, or Vector3.Zero while the first
        /// segment is active.
        /// </summary>
        public Vector3 PreviousEndPositon
        {
            get
            {
                if (this.iAnim > 0)
                {
                    return this.animations[this.iAnim - 1].EndPosition;
                }

                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Same rule as PreviousEndPositon, applied to rotation.
        /// </summary>
        public Vector3 PreviousEndRotation
        {
            get
            {
                if (this.iAnim > 0)
                {
                    return this.animations[this.iAnim - 1].EndRotation;
                }

                return Vector3.Zero;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Add a new animation at the end of the animation list
        /// </summary>
        /// <param name="animTime">the duration of the animation</param>
        /// <param name="curveType">the curve type (Lerp/Smooth/Slow) </param>
        /// <param name="startPos">the animation starting position</param>
        /// <param name="endPos">the animation end position</param>
        public void Add(float animTime, AnimCurve curveType, Vector3 startPos, Vector3 endPos, Vector3 startRotation, Vector3 endRotation)
        {
            // The Animate constructor takes start position and start rotation before the end
            // values, so the arguments are reordered from this method's parameter order.
            animations.Add(new Animate(animTime, curveType, startPos, startRotation, endPos, endRotation));
        }

        /// <summary>
        /// Add a new animation at the end of the animation list, starting where the last one ends
        /// </summary>
        /// <param name="animTime">the duration of the animation</param>
        /// <param name="curveType">the curve type (Lerp/Smooth/Slow) </param>
        /// <param name="endPos">the animation end position</param>
        public void Add(float animTime, AnimCurve curveType, Vector3 endPos, Vector3 endRotation)
        {
            // Chains from the last entry's end position and rotation, so at least one animation
            // must already be in the list. On an empty list Count - 1 is -1 and the index throws.
            animations.Add(new Animate(animTime, curveType, this.animations[Count - 1].EndPosition, this.animations[Count - 1].EndRotation, endPos, endRotation));
        }

        public void Printout()
        {
            for (int i = 0; i < this.animations.Count; i++)
            {
            }
        }

        /// <summary>
        /// clears all animations out
        /// </summary>
        public void Clear()
        {
            // Returns to index 0, forward direction and both loop modes off, then disables
            // playback. Update does nothing until Reset runs or isEnabled is set again.
            this.iAnim = 0;
            this.elapsedTime = 0;

            this.isLooping = false;
            this.isReverseLooping = false;
            this.loopForward = true;

            animations.Clear();

            animations = new List<Animate>();
            isEnabled = false;


        }

        /// <summary>
        /// Rewinds to the first segment and re-enables playback but keeps the loop flags and
        /// loopForward. If loopForward is false, the next Update drives elapsedTime below zero at
        /// once.
        /// </summary>
        public void Reset()
        {
            this.iAnim = 0;
            this.elapsedTime = 0;
            this.isEnabled = true;
        }

        /// <summary>
        /// Updates the animation
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="Position"></param>
        /// <param name="Rotation"></param>
        public void Update(GameTime gameTime, ref Vector3 Position, ref Vector3 Rotation)
        {
            // A disabled studio leaves Position and Rotation untouched.
            if (!this.isEnabled)
            {
                return;
            }

            // increment only if forwards
            if (this.loopForward)
            {
                this.elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                // or decrement
                this.elapsedTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // check if we're backward looping, exit condition
            if (this.elapsedTime < 0.00f)
            {
                // Running backward past the start of a segment moves to the previous segment.
                this.iAnim--;

                int inLoopBreak = 0;

                if (this.animations.Count < this.iAnim)
                {
                    if (this.iAnim > 0)
                    {
                        if (this.animations[this.iAnim].AnimCurve == AnimCurve.Curve)
                        {
                            inLoopBreak += 1;
                        }
                    }
                }

                if (this.iAnim >= inLoopBreak)
                {
                    // Resumes the previous segment from its end, so reverse playback continues
                    // from that segment's final pose.
                    this.elapsedTime = this.animations[this.iAnim].AnimTime;
                }

                // The step back has left the index below inLoopBreak, for example -1 after leaving
                // the first segment with inLoopBreak at 0. The index is restored, then playback
                // either turns forward in ping-pong mode or stops.
                if (this.iAnim < inLoopBreak)
                {
                    this.iAnim++;

                    if (this.isReverseLooping)
                    {
                        this.isEnabled = true;
                        // elapsedTime is left below zero, and with the direction flipped, the
                        // following frames add time to it.
                        this.loopForward = !this.loopForward;
                        return;
                    }

                    // Without ping-pong, reaching the start while playing backward ends playback.
                    this.isEnabled = false;

                    return;
                }
            }

            // Running past the active segment's duration moves on to the next segment.
            if (this.elapsedTime > this.animations[this.iAnim].AnimTime)
            {

                this.iAnim++;

                // inLoopBreak is the last index that may play. A Curve segment reads the entry
                // after it, so if the newly entered segment is a Curve, the limit drops by one.
                // With 4 entries and a Curve at index 3, moving from index 2 to index 3 gives 3 >
                // 2 and ends the run there.
                int inLoopBreak = this.animations.Count - 1;

                if (this.iAnim < this.animations.Count)
                {
                    if (this.animations[this.iAnim].AnimCurve == AnimCurve.Curve)
                    {
                        inLoopBreak -= 1;
                    }
                }


                if (this.iAnim > inLoopBreak)
                {
                    if (this.isReverseLooping)
                    {                        
                        // Ping-pong turns around and steps back to the segment that just finished,
                        // and the following frames count elapsedTime down from there.
                        this.loopForward = !this.loopForward;
                        this.iAnim--;
                        return;
                    }
                    else
                    {

                        // Without ping-pong, isLooping alone decides whether playback keeps
                        // running after the wrap to index 0.
                        if (this.isLooping)
                        {
                            this.isEnabled = true;
                        }
                        else
                        {
                            this.isEnabled = false;
                        }

                        this.iAnim = 0;
                        this.elapsedTime = 0;
                    }

                    // A non-looping run stops here without writing a final pose, so Position and
                    // Rotation keep the values from the previous frame.
                    if (!this.isLooping)
                    {
                        return;
                    }
                }
                // The next segment starts at zero, so any time that overshot the old segment's
                // duration is dropped. This line is also reached after a looping wrap, which then
                // draws the first segment at its start.
                this.elapsedTime = 0;

            }


            // Linear progress: 0.5 seconds into a 2-second segment gives 0.25. The segment
            // duration is the divisor, so it must be above zero for a finite ratio.
            this.transitionOffset = this.elapsedTime / this.animations[this.iAnim].AnimTime;

            // A Lerp from 0 to 1 returns the ratio itself, and this linear value is the reference
            // that animSpeed is measured against.
            float masterOffset = MathHelper.Lerp(0, 1, this.elapsedTime / this.animations[this.iAnim].AnimTime);

            switch (this.animations[this.iAnim].AnimCurve)
            {
                // Every axis of position and rotation moves in direct proportion to time.
                case AnimCurve.Lerp:

                    Position.X = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.X,
                              this.animations[this.iAnim].EndPosition.X,
                              this.transitionOffset);

                    Position.Y = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Y,
                              this.animations[this.iAnim].EndPosition.Y,
                              this.transitionOffset);

                    Position.Z = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Z,
                              this.animations[this.iAnim].EndPosition.Z,
                              this.transitionOffset);

                    Rotation.X = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.X,
                              this.animations[this.iAnim].EndRotation.X,
                              this.transitionOffset);

                    Rotation.Y = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Y,
                              this.animations[this.iAnim].EndRotation.Y,
                              this.transitionOffset);

                    Rotation.Z = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Z,
                              this.animations[this.iAnim].EndRotation.Z,
                              this.transitionOffset);
                    break;

                // SmoothStep eases each component in and out: at a quarter of the time a value is
                // 15.6% of the way there, and at half it is exactly 50%. transitionOffset itself
                // stays linear here, so animSpeed comes out as 1 once progress is above zero.
                case AnimCurve.Smooth:

                    Position.X = MathHelper.SmoothStep(this.animations[this.iAnim].StartPosition.X, this.animations[this.iAnim].EndPosition.X, this.transitionOffset);
                    Position.Y = MathHelper.SmoothStep(this.animations[this.iAnim].StartPosition.Y, this.animations[this.iAnim].EndPosition.Y, this.transitionOffset);
                    Position.Z = MathHelper.SmoothStep(this.animations[this.iAnim].StartPosition.Z, this.animations[this.iAnim].EndPosition.Z, this.transitionOffset);

                    Rotation.X = MathHelper.SmoothStep(this.animations[this.iAnim].StartRotation.X, this.animations[this.iAnim].EndRotation.X, this.transitionOffset);
                    Rotation.Y = MathHelper.SmoothStep(this.animations[this.iAnim].StartRotation.Y, this.animations[this.iAnim].EndRotation.Y, this.transitionOffset);
                    Rotation.Z = MathHelper.SmoothStep(this.animations[this.iAnim].StartRotation.Z, this.animations[this.iAnim].EndRotation.Z, this.transitionOffset);
                    break;

                case AnimCurve.SlowStart:

                    // Squaring the ratio makes the start slow: half the time covers a quarter of
                    // the distance (0.5² = 0.25).
                    this.transitionOffset = (float)Math.Pow(this.elapsedTime / this.animations[this.iAnim].AnimTime, 2);

                    Position.X = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.X,
                              this.animations[this.iAnim].EndPosition.X,
                              this.transitionOffset);

                    Position.Y = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Y,
                              this.animations[this.iAnim].EndPosition.Y,
                              this.transitionOffset);

                    Position.Z = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Z,
                              this.animations[this.iAnim].EndPosition.Z,
                              this.transitionOffset);

                    Rotation.X = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.X,
                              this.animations[this.iAnim].EndRotation.X,
                              this.transitionOffset);

                    Rotation.Y = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Y,
                              this.animations[this.iAnim].EndRotation.Y,
                              this.transitionOffset);

                    Rotation.Z = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Z,
                              this.animations[this.iAnim].EndRotation.Z,
                              this.transitionOffset);

                    break;

                case AnimCurve.SlowEnd:

                    // An exponent below 1 front-loads the motion: half the time covers about 61.6%
                    // of the distance (0.5^0.7).
                    this.transitionOffset = (float)Math.Pow(this.elapsedTime / this.animations[this.iAnim].AnimTime, 0.7f);

                    Position.X = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.X,
                              this.animations[this.iAnim].EndPosition.X,
                              this.transitionOffset);

                    Position.Y = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Y,
                              this.animations[this.iAnim].EndPosition.Y,
                              this.transitionOffset);

                    Position.Z = MathHelper.Lerp(this.animations[this.iAnim].StartPosition.Z,
                              this.animations[this.iAnim].EndPosition.Z,
                              this.transitionOffset);

                    Rotation.X = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.X,
                              this.animations[this.iAnim].EndRotation.X,
                              this.transitionOffset);

                    Rotation.Y = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Y,
                              this.animations[this.iAnim].EndRotation.Y,
                              this.transitionOffset);

                    Rotation.Z = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Z,
                              this.animations[this.iAnim].EndRotation.Z,
                              this.transitionOffset);

                    break;

                case AnimCurve.Curve:

                    // Progress is eased with SmoothStep first, and the rotation below is a plain
                    // Lerp on that eased value.
                    this.transitionOffset = MathHelper.SmoothStep(0, 1, this.elapsedTime / this.animations[this.iAnim].AnimTime);


                    // Catmull-Rom passes through this segment's start and end and uses the
                    // previous segment's start and the next segment's end as outer control points.
                    // A Curve segment therefore needs an entry on each side and cannot sit at
                    // index 0 or at the end of the list.
                    Position.X = MathHelper.CatmullRom(
                                this.animations[this.iAnim - 1].StartPosition.X,
                                this.animations[this.iAnim].StartPosition.X,
                                this.animations[this.iAnim].EndPosition.X,
                                this.animations[this.iAnim + 1].EndPosition.X,
                                this.transitionOffset);

                    Position.Y = MathHelper.CatmullRom(
                                this.animations[this.iAnim - 1].StartPosition.Y,
                                this.animations[this.iAnim].StartPosition.Y,
                                this.animations[this.iAnim].EndPosition.Y,
                                this.animations[this.iAnim + 1].EndPosition.Y,
                                this.transitionOffset);

                    Position.Z = MathHelper.CatmullRom(
                                this.animations[this.iAnim - 1].StartPosition.Z,
                                this.animations[this.iAnim].StartPosition.Z,
                                this.animations[this.iAnim].EndPosition.Z,
                                this.animations[this.iAnim + 1].EndPosition.Z,
                                this.transitionOffset);

                    Rotation.X = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.X,
                              this.animations[this.iAnim].EndRotation.X,
                              this.transitionOffset);

                    Rotation.Y = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Y,
                              this.animations[this.iAnim].EndRotation.Y,
                              this.transitionOffset);

                    Rotation.Z = MathHelper.Lerp(this.animations[this.iAnim].StartRotation.Z,
                              this.animations[this.iAnim].EndRotation.Z,
                              this.transitionOffset);
                    break;
            }

            // animSpeed is eased progress divided by linear progress. For SlowStart at half time
            // that is 0.25 / 0.5 = 0.5; for SlowEnd it is 0.616 / 0.5 ≈ 1.23, which the clamp
            // below cuts to 1. At the very start linear progress is 0, so the division is skipped.
            if (masterOffset > 0)
            {
                animSpeed = MathHelper.Lerp(0, 1, this.transitionOffset) / masterOffset;
            }
            else
            {
                animSpeed = 0;
            }

            // The two checks hold the result within 0..1.
            if (animSpeed < 0)
            {
                animSpeed = 0;
            }

            if (animSpeed > 1)
            {
                animSpeed = 1;
            }
        }

        #endregion
    }
}
