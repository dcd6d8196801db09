/*
 * Keeps a first-person camera as a position plus three axes (Right, Up, Look) and turns them into
 * view, view-projection and frustum data for the rest of the scene. Callers set the projection
 * with SetLens and orient the camera with LookAt or Place. Update then moves it from scripted
 * AnimationStudio keys or from the controlling player's keyboard and gamepad, and finally calls
 * BuildView. BuildView re-orthogonalizes the axes and writes the view matrix by hand, so a move or
 * turn only reaches ViewMatrix, ViewProj and Frustum after it runs. Look points from the target
 * back toward the camera, so moving forward means walking by a negative amount.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    public sealed class Camera
    {
        #region Variables

        private float mFieldOfView;													// Field of view (in radians)
        private float mAspect;														// Aspect ratio (width / height)
        private float mNearZ;														// Near Z (distance to near plane)
        private float mFarZ;														// Far Z (distance to far plane)
        /// <summary>
        /// Rebuilt from ViewProj by every BuildView; until the first call it is built from the
        /// identity matrix.
        /// </summary>
        public BoundingFrustum Frustum = new BoundingFrustum(Matrix.Identity);		// View Frustum
        // View Matrix and Projection Matrix
        public Matrix ViewMatrix;
        public Matrix ProjectionMatrix;
        /// <summary>
        /// ViewMatrix times ProjectionMatrix, recomputed in BuildView.
        /// </summary>
        public Matrix ViewProj;
        // Camera Attributes
        public Vector3 Position;
        private Vector3 mRight;														// Right Axis (X)
        private Vector3 mUp;														// Up Axis (Y)
        /// <summary>
        /// Points away from what the camera sees; the view matrix maps it to +Z, and XNA
        /// perspective projections look down -Z.
        /// </summary>
        public Vector3 Look;														// Look Axis (Z)
        // Camera Properties
        public float FOV
        {
            get
            {
                return mFieldOfView;
            }
        }
        public float Aspect
        {
            get
            {
                return mAspect;
            }
        }
        public float NearZ
        {
            get
            {
                return mNearZ;
            }
        }
        public float FarZ
        {
            get
            {
                return mFarZ;
            }
        }
        public Vector3 Right
        {
            get
            {
                return mRight;
            }
            set
            {
                mRight = value;
            }
        }
        public Vector3 Up
        {
            get
            {
                return mUp;
            }
            set
            {
                mUp = value;
            }
        }

        // State
        public AnimationStudio Animation = new AnimationStudio();

        /// <summary>
        /// Keyboard speed in world units per millisecond of frame time.
        /// </summary>
        float mCameraVelocity = 25.0f;
        /// <summary>
        /// Mouse movement since the previous UpdateMouse call, and the last mouse position it was
        /// measured from.
        /// </summary>
        float mDeltaX = 0.0f;
        float mDeltaY = 0.0f;
        float mLastMouseX = 0.0f;
        float mLastMouseY = 0.0f;

        /// <summary>
        /// When set, Update ignores player input but still plays scripted animation and rebuilds
        /// the view.
        /// </summary>
        public bool isStatic;

        #endregion

        #region Methods

        public Camera()
        {
            // Set Matrix Identities
            ViewMatrix = Matrix.Identity;
            ProjectionMatrix = Matrix.Identity;
            ViewProj = Matrix.Identity;
            // Set Attributes for Camera
            mFieldOfView = 0.0f;
            mAspect = 0.0f;
            mNearZ = 0.0f;
            mFarZ = 0.0f;
            Position = new Vector3(0.0f, 0.0f, 0.0f);
            mRight = new Vector3(1.0f, 0.0f, 0);
            mUp = new Vector3(0, 1, 0);
            Look = new Vector3(0.0f, 0.0f, 1.0f);

            mDeltaX = 0.0f;
            mDeltaY = 0.0f;
            mLastMouseX = 0.0f;
            mLastMouseY = 0.0f;
        }

        /// <summary>
        /// Copies the lens, the matrices and the axes; the new camera gets its own empty
        /// AnimationStudio, isStatic false and zeroed mouse tracking, and its Frustum stays the
        /// identity one until BuildView runs.
        /// </summary>
        public Camera(Camera camera)
        {
            ViewMatrix = camera.ViewMatrix;
            ProjectionMatrix = camera.ProjectionMatrix;
            ViewProj = camera.ViewProj;
            mFieldOfView = camera.FOV;
            mAspect = camera.Aspect;
            mNearZ = camera.NearZ;
            mFarZ = camera.FarZ;
            Position = camera.Position;
            mRight = camera.Right;
            mUp = camera.Up;
            Look = camera.Look;
        }

        public void LookAt(Vector3 pos, Vector3 target, Vector3 up)
        {
            // L is the reference of forward
            Vector3 L = pos - target;
            // R = up × L and U = L × R give the basis; up must not be parallel to pos - target,
            // and pos must differ from target, or the vectors collapse to zero.
            L = Vector3.Normalize(L);
            // R is the reference of right
            Vector3 R = Vector3.Cross(up, L);
            // U is the reference of up
            Vector3 U = Vector3.Cross(L, R);

            this.Position = pos;
            mRight = R;
            mUp = U;
            Look = L;
        }

        public void LookAt(Vector3 pos, Vector3 target)
        {
            // L is the reference of forward
            Vector3 L = pos - target;
            L = Vector3.Normalize(L);
            // R is the reference of right
            Vector3 R, U;
            //check the dot product between up and L, if it is 0 then they are 90 degrees to each other
            if (System.Math.Abs(Vector3.Dot(mUp, L)) < 0.5f)
            {
                // If the current Up is more than 60 degrees from Look (|dot| < 0.5), it is crossed
                // with Look directly; otherwise the basis is rebuilt from the current Right, so a
                // steep view never crosses two near-parallel vectors.
                R = Vector3.Cross(mUp, L);
                U = Vector3.Cross(L, R);
            }
            else
            {
                U = Vector3.Cross(L, mRight);
                R = Vector3.Cross(U, L);
            }
            this.Position = pos;
            mRight = R;
            mUp = U;
            Look = L;
        }

        public void SetLens(float fov, float aspect, float nearZ, float farZ)
        {
            mFieldOfView = fov;
            mAspect = aspect;
            mNearZ = nearZ;
            mFarZ = farZ;
            // Stores the lens values for the getters and builds the projection; ViewProj and
            // Frustum pick it up on the next BuildView.
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
            fov, aspect, nearZ, farZ);
        }

        public void Place(Vector3 pos, Vector3 look, Vector3 up)
        {
            // L is the reference of forward
            Vector3 L = look;
            L.Normalize();
            Vector3 U = up;
            U.Normalize();                // U is the reference of up
            Vector3 R = Vector3.Cross(U, L);
            R.Normalize();
            // Negating U × L gives L × U, the opposite order from LookAt's up × L; BuildView later
            // rebuilds Up from Look and this Right.
            R = Vector3.Multiply(R, -1);

            this.Position = pos;
            mRight = R;
            mUp = U;
            Look = L;
        }

        public void Walk(float units)
        {
            // Moves along Look, so positive units move away from the view target; Update passes
            // negative amounts to go forward.
            Position += (Look * units);
        }

        public void Fly(float units)
        {
            Position += (mUp * units);
        }

        /// <summary>
        /// The Y part of Right is dropped and not renormalized, so strafing stays level and any
        /// tilt in Right shortens the step.
        /// </summary>
        public void Strafe(float units)
        {
            // Only on the XZ plane
            Position += new Vector3(mRight.X, 0, mRight.Z) * units;
        }

        public void Pitch(float angle)
        {
            Matrix R;
            // Rotates about the camera's own Right axis, leaving Right unchanged.
            R = Matrix.CreateFromAxisAngle(mRight, angle);
            // rotate the up and look vector by rotation matrix
            mUp = Vector3.Transform(mUp, R);
            Look = Vector3.Transform(Look, R);
        }

        public void Yaw(float angle)
        {
            Matrix R;
            // Turns about world Y rather than the camera's Up, so yaw adds no roll.
            R = Matrix.CreateRotationY(angle);
            // rotate the right and look vector by the rotation matrix
            mRight = Vector3.Transform(mRight, R);
            Look = Vector3.Transform(Look, R);
        }

        public void UpdateMouse(MouseState state, float units)
        {
            // The delta is last minus current, so moving the mouse left or up gives positive yaw
            // and pitch; the first call measures from (0,0).
            mDeltaX = mLastMouseX - state.X;
            mDeltaY = mLastMouseY - state.Y;
            mLastMouseX = state.X;
            mLastMouseY = state.Y;

            Yaw(mDeltaX * units);
            Pitch(mDeltaY * units);
        }

        public void Update(GameTime gameTime)
        {
            // Frame time in milliseconds: about 16.7 at 60 fps, so a full right-stick push pitches
            // about 0.0167 radians per frame and W moves about 417 units.
            float TIMEDELTA = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (Animation.Count > 0)
            {
                // set ego position on stage
                Animation.Update(gameTime, ref Position, ref Look);
                // Passing (0,-1,0) is what gives an upright view: with Look (0,0,1), Place sets
                // Right to (1,0,0) and BuildView then derives Up (0,1,0).
                Place(this.Position, this.Look, new Vector3(0f, -1f, 0f));
            }

            // Input needs a controlling player; its index selects which keyboard and gamepad state
            // is read.
            if (GameHelper.ControllingPlayer.HasValue && !isStatic)
            {
                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer].IsKeyDown(Keys.W))
                {
                    Walk(-mCameraVelocity * TIMEDELTA);
                }
                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer].IsKeyDown(Keys.S))
                {
                    Walk(mCameraVelocity * TIMEDELTA);
                }
                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer].IsKeyDown(Keys.A))
                {
                    Strafe(-mCameraVelocity * TIMEDELTA);
                }
                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer].IsKeyDown(Keys.D))
                {
                    Strafe(mCameraVelocity * TIMEDELTA);
                }

                Pitch(InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.Y * TIMEDELTA * 0.001f);
                Yaw(-InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.X * TIMEDELTA * 0.001f);
                // Sticks are scaled ten times more for movement than for turning; pushing the left
                // stick up gives a negative Walk, that is, forward.
                Walk(-InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.Y * TIMEDELTA * 0.01f);
                Strafe(InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.X * TIMEDELTA * 0.01f);
            }
            // Runs every frame, static or not, so ViewMatrix reflects this frame's changes.
            BuildView();
        }

        public void BuildView()
        {
            // Keep camera's axes orthogonal to each other
            Look.Normalize();
            // Up = Look × Right, then Right = Up × Look restores perpendicular unit axes; with
            // Look (0,0,1) and Right (1,0,0) this gives Up (0,1,0) and keeps Right (1,0,0).
            mUp = Vector3.Cross(Look, mRight);
            mUp.Normalize();
            mRight = Vector3.Cross(mUp, Look);
            mRight.Normalize();

            // Build the view matrix.
            float x = -Vector3.Dot(mRight, Position);
            float y = -Vector3.Dot(mUp, Position);
            float z = -Vector3.Dot(Look, Position);



            // The axes fill the rotation columns and the translation row holds minus the position
            // projected on each axis; Position (0,0,10) with Look (0,0,1) gives M43 = -10, so the
            // world origin lands at view z -10.
            ViewMatrix.M11 = mRight.X;
            ViewMatrix.M21 = mRight.Y;
            ViewMatrix.M31 = mRight.Z;
            ViewMatrix.M41 = x;
            ViewMatrix.M12 = mUp.X;
            ViewMatrix.M22 = mUp.Y;
            ViewMatrix.M32 = mUp.Z;
            ViewMatrix.M42 = y;
            ViewMatrix.M13 = Look.X;
            ViewMatrix.M23 = Look.Y;
            ViewMatrix.M33 = Look.Z;
            ViewMatrix.M43 = z;
            ViewMatrix.M14 = 0.0f;
            ViewMatrix.M24 = 0.0f;
            ViewMatrix.M34 = 0.0f;
            ViewMatrix.M44 = 1.0f;

            ViewProj = this.ViewMatrix * this.ProjectionMatrix;

            // A new object is made each call, so a stored reference to an old Frustum keeps the
            // old volume.
            Frustum = new BoundingFrustum(this.ViewProj);
        }

        #endregion
    }
}
