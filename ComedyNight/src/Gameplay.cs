/*
 * Sets up and runs the comedy club scene. LoadContent builds the club and transparent stage models
 * with a shared lightmap material, and adds ten hidden audience avatars to Main.Live.players. It
 * also places the two performer avatars and hooks the menu, audience-menu, media-player and
 * network sound events. Each frame, Update advances the models and avatars, starts a looping
 * camera path when asked, drives the trial voice clip and pause and song buttons, and chooses
 * between the audience and performer menus from the player's role. Draw renders the 3D scene in a
 * fixed order; Draw2D draws the menus on top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Comedy_Night.Avatars;
using Comedy_Night.Entities;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;
using Comedy_Night.Live;

namespace Comedy_Night
{
    class Gameplay
    {
        /// <summary>
        /// Main.Live has to exist before this runs. Each call to LoadPlayer appends to
        /// Main.Live.players, so running this a second time would add another ten audience members.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            Main.myAvatar.LoadRandomAvatar();
            Main.myAvatar.Rotation.Y = MathHelper.ToRadians(180);
            Main.myAvatar.Position = new Vector3(-0.7658176f, 0, -0.6700881f);

            // Reset and Update read and stop this instance, so it has to be loaded before either
            // of them runs.
            sfxTrial1 = content.Load<SoundEffect>("SFX/VoiceTrial1").CreateInstance();

            Effect DualTexture = content.Load<Effect>("Effects/DualTexture");

            scene.LoadContent(content);
            // The scene and the stage share one DualTexture effect and one material instance built
            // on the club lightmap texture.
            scene.SetModelEffect(DualTexture, true);
            DualTextureMaterial myDualMat = new DualTextureMaterial(content.Load<Texture2D>("Scene/Club_Lightmap"));
            scene.Material = myDualMat;

            stage.LoadContent(content);
            stage.SetModelEffect(DualTexture, true);
            stage.Material = myDualMat;

            // Each call passes a seat position, a yaw in radians and a brightness value that
            // LoadPlayer copies into all three ambient colour channels. Every seat sits at the
            // same floor height of -0.7054919.
            LoadPlayer(content, new Vector3(-0.327304f,-0.7054919f,1.268839f), 0.9044369f, 0.1f);
            LoadPlayer(content, new Vector3(-1.970454f, -0.7054919f, 1.092884f), -1.003964f, 0.1f);
            LoadPlayer(content, new Vector3(0.5174965f, -0.7054919f, 1.348763f), -1.179866f, 0.1f);
            LoadPlayer(content, new Vector3(2.095072f, -0.7054919f, 1.500812f), 0.9044369f, -0.1f);
            LoadPlayer(content, new Vector3(2.144892f, -0.7054919f, 2.225329f), 1.000667f, -0.1f);
            LoadPlayer(content, new Vector3(0.5410562f, -0.7054919f, 2.273174f), -1.106294f, 0f);
            LoadPlayer(content, new Vector3(-0.3670531f, -0.7054919f, 2.181823f), 1.087938f, -0.1f);
            LoadPlayer(content, new Vector3(-2.061785f,-0.7054919f,1.973966f), -1.219434f, -0.1f);
            LoadPlayer(content, new Vector3(-0.2421224f, -0.7054919f, 3.026803f), 0.8801106f, -0.2f);
            // The yaw here lies outside ±π but works as an angle: adding 2π gives about -1.0428
            // rad.
            LoadPlayer(content, new Vector3(-1.838142f, -0.7054919f, 2.925762f), -7.32598f, -0.2f);

            // The left performer stands where Main.myAvatar was placed above, and the right one is
            // 0.74 along X. Both start hidden.
            Main.Live.leftAvatar.LoadContent(content);
            Main.Live.leftAvatar.Position = new Vector3(-0.7658176f, 0, -0.6700881f);
            Main.Live.leftAvatar.Rotation.Y = MathHelper.ToRadians(180);
            Main.Live.leftAvatar.isVisible = false;

            Main.Live.rightAvatar.LoadContent(content);
            Main.Live.rightAvatar.Position = new Vector3(0.74f, 0, -0.6700881f);
            Main.Live.rightAvatar.Rotation.Y = MathHelper.ToRadians(180);
            Main.Live.rightAvatar.isVisible = false;

            menu.LoadContent(content);
            menu.Clicked += new InGameMenu.FiredEvent(menu_Clicked);

            audienceMenu.LoadContent(content);
            audienceMenu.Click += new AudienceInGameMenu.FiredEvent(audienceMenu_Click);
            performerInGameMenu.LoadContent(content);

            MediaPlayer.ActiveSongChanged += new EventHandler<EventArgs>(MediaPlayer_ActiveSongChanged);

            // The array sizes, three laughs and two boos, match the Random.Next(3) and Next(2)
            // calls that index them.
            sfxLaugh[0] = content.Load<SoundEffect>("SFX/Laugh/laugh3").CreateInstance();
            sfxLaugh[1] = content.Load<SoundEffect>("SFX/Laugh/laugh4").CreateInstance();
            sfxLaugh[2] = content.Load<SoundEffect>("SFX/Laugh/laugh5").CreateInstance();

            sfxBoo[0] = content.Load<SoundEffect>("SFX/Boo/1star").CreateInstance();
            sfxBoo[1] = content.Load<SoundEffect>("SFX/Boo/Boo2").CreateInstance();

            Main.Live.PlaySFX += new LIVE.FiredSFX(Live_PlaySFX);

            // Only the left plane sets Scale; the right plane keeps whatever default BasicModel
            // gives it.
            shadowPlane.Scale = 1f;
            shadowPlane.Position = new Vector3(-0.7997465f,0.005171756f, -1.262626f);
            shadowPlane.LoadContent(content);

            shadowPlaneRight.Position = new Vector3(0.6262111f, 0.007886731f, -1.310701f);
            shadowPlaneRight.LoadContent(content);

            // This replaces the state built in the field initializer. The output colour is source
            // × destination + destination × device BlendFactor, so the shadow planes scale what is
            // already drawn rather than covering it.
            blendSubtract = new BlendState();
            blendSubtract.ColorSourceBlend = Blend.DestinationColor;
            blendSubtract.ColorDestinationBlend = Blend.BlendFactor;
            blendSubtract.ColorBlendFunction = BlendFunction.Add;
        }
        /// <summary>
        /// Leaves any network session, clears the players and disables both menus. Reset sets
        /// isCameraAnim to true, so it is cleared only after Reset; otherwise Update would start
        /// the camera loop again.
        /// </summary>
        public void PlayerSignsOut()
        {
            if (Main.Live.NetworkSession != null)
            {
                Main.Live.LeaveSession();
            }
            Main.Live.ResetPlayers();

            performerInGameMenu.isEnabled = false;
            audienceMenu.isEnabled = false;

            

            Reset();
            isCameraAnim = false;
        }
        /// <summary>
        /// Setting isCameraAnim lets the next Update build a camera loop if none is running. Inside
        /// a session the menu follows the role. In trial mode a non-performer gets the audience
        /// menu even without a session.
        /// </summary>
        public void Reset()
        {
            isCameraAnim = true;
            sfxTrial1.Stop();

            if (Main.Live.NetworkSession != null)
            {
                if (!Main.Live.isPerformer)
                {
                    audienceMenu.isVisible = true;
                    audienceMenu.isEnabled = true;
                    performerInGameMenu.isVisible = false;
                    performerInGameMenu.isEnabled = false;
                }
                else
                {
                    audienceMenu.isVisible = false;
                    audienceMenu.isEnabled = false;
                    performerInGameMenu.isVisible = true;
                    performerInGameMenu.isEnabled = true;
                }
            }
            if (Guide.IsTrialMode && !Main.Live.isPerformer)
            {
                audienceMenu.isVisible = true;
                audienceMenu.isEnabled = true;
                performerInGameMenu.isVisible = false;
                performerInGameMenu.isEnabled = false;
            }
        }
        /// <summary>
        /// Raised by Main.Live. A code below 3 plays a random one of the three laughs, and 3 or
        /// above plays a random boo. For example, 2 gives a laugh and 4 gives a boo. Unlike the
        /// click handler, this does not check whether the instance is already playing.
        /// </summary>
        void Live_PlaySFX(object sender, int sfx)
        {
            if (sfx < 3)
            {
                int randomSFX = GameHelper.Random.Next(3);
                sfxLaugh[randomSFX].Volume = 0.25f;
                sfxLaugh[randomSFX].Play();
            }
            if (sfx >= 3)
            {
                int randomSFX = GameHelper.Random.Next(2);
                sfxBoo[randomSFX].Volume = 0.25f;
                sfxBoo[randomSFX].Play();
            }
        }
        /// <summary>
        /// Ignored while a message box is shown or the performer menu is enabled. A reaction fires
        /// only when animTimer has reached 1. Resetting it to 0 starts a one-second fade in Update,
        /// which limits input to one reaction per second.
        /// </summary>
        void audienceMenu_Click(object sender, Buttons button)
        {
            if (Main.MessageBoxManager.isMessageDisplayed) return;
            if (performerInGameMenu.isEnabled) return;

            if (Guide.IsTrialMode)
            {
                if (!Main.Live.isPerformer)
                {
                    if (button == Buttons.A && animTimer.TransitionPosition == 1f)
                    {
                        animTimer.TransitionPosition = 0f;
                        // The unconditional break means only the first entry in players reacts,
                        // with no network message. With an empty list nothing plays, but the
                        // cooldown still restarts.
                        foreach (AudienceAvatar player in Main.Live.players)
                        {
                            int randomSFX = GameHelper.Random.Next(3);
                            // Next(0, 2) returns 0 or 1, so clapping and cheering are equally
                            // likely.
                            int randNum = GameHelper.Random.Next(0, 2);
                            if (randNum == 0)
                            {
                                player.PlayAnimation(AudienceAvatar.AnimationType.Clapping);
                                // A laugh starts only when its instance is stopped, so repeated
                                // presses do not cut off a laugh that is already playing.
                                if (sfxLaugh[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxLaugh[randomSFX].Volume = 0.25f;
                                    sfxLaugh[randomSFX].Play();
                                }
                            }
                            else
                            {
                                if (sfxLaugh[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxLaugh[randomSFX].Volume = 0.25f;
                                    sfxLaugh[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.Cheering);
                            }
                            break;
                        }
                    }
                    if (button == Buttons.X && animTimer.TransitionPosition == 1f)
                    {
                        animTimer.TransitionPosition = 0f;
                        foreach (AudienceAvatar player in Main.Live.players)
                        {
                            int randomSFX = GameHelper.Random.Next(2);
                            int randNum = GameHelper.Random.Next(0, 2);
                            if (randNum == 0)
                            {
                                if (sfxBoo[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxBoo[randomSFX].Volume = 0.25f;
                                    sfxBoo[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.HeadShaking);
                            }
                            else
                            {
                                if (sfxBoo[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxBoo[randomSFX].Volume = 0.25f;
                                    sfxBoo[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.ThumbsDown);
                            }
                            break;
                        }
                    }
                }
                return;
            }


            // Outside trial mode, the first player whose gamer is local reacts. The same reaction
            // is sent through Main.Live so other machines can show it.
            if (button == Buttons.A && animTimer.TransitionPosition == 1f)
            {
                animTimer.TransitionPosition = 0f;
                foreach (AudienceAvatar player in Main.Live.players)
                {
                    if (player.NetworkGamer != null)
                    {
                        if (player.NetworkGamer.IsLocal)
                        {
                            int randomSFX = GameHelper.Random.Next(3);
                            int randNum = GameHelper.Random.Next(0, 2);
                            if (randNum == 0)
                            {
                                player.PlayAnimation(AudienceAvatar.AnimationType.Clapping);
                                // Codes sent here: 2 for clapping, 1 for cheering, and in the X
                                // branch 3 for head shaking and 4 for thumbs down.
                                Main.Live.SendAnimation(2);
                                if (sfxLaugh[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxLaugh[randomSFX].Volume = 0.25f;
                                    sfxLaugh[randomSFX].Play();
                                }
                            }
                            else
                            {
                                if (sfxLaugh[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxLaugh[randomSFX].Volume = 0.25f;
                                    sfxLaugh[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.Cheering);
                                Main.Live.SendAnimation(1);
                            }
                            break;
                        }
                    }
                }
            }
            if (button == Buttons.X && animTimer.TransitionPosition == 1f)
            {
                animTimer.TransitionPosition = 0f;
                foreach (AudienceAvatar player in Main.Live.players)
                {
                    if (player.NetworkGamer != null)
                    {
                        if (player.NetworkGamer.IsLocal)
                        {
                            int randomSFX = GameHelper.Random.Next(2);
                            int randNum = GameHelper.Random.Next(0, 2);
                            if (randNum == 0)
                            {
                                if (sfxBoo[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxBoo[randomSFX].Volume = 0.25f;
                                    sfxBoo[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.HeadShaking);
                                Main.Live.SendAnimation(3);
                            }
                            else
                            {
                                if (sfxBoo[randomSFX].State == SoundState.Stopped)
                                {
                                    sfxBoo[randomSFX].Volume = 0.25f;
                                    sfxBoo[randomSFX].Play();
                                }
                                player.PlayAnimation(AudienceAvatar.AnimationType.ThumbsDown);
                                Main.Live.SendAnimation(4);
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prefers "artist - title", then "album - title", then the title alone. Any exception
        /// while reading the song info is swallowed, so the message is just not shown.
        /// </summary>
        void MediaPlayer_ActiveSongChanged(object sender, EventArgs e)
        {
            try
            {
                if (MediaPlayer.Queue.ActiveSong.Artist.Name.Length > 0)
                {
                    Main.LiveDisplayMessage.ShowMessage("playing: " + MediaPlayer.Queue.ActiveSong.Artist.Name + " - " + MediaPlayer.Queue.ActiveSong.Name, Color.White, null);
                }
                else if (MediaPlayer.Queue.ActiveSong.Album.Name.Length > 0)
                {
                    Main.LiveDisplayMessage.ShowMessage("playing: " + MediaPlayer.Queue.ActiveSong.Album.Name + " - " + MediaPlayer.Queue.ActiveSong.Name, Color.White, null);
                }
                else
                {
                    Main.LiveDisplayMessage.ShowMessage("playing: " + MediaPlayer.Queue.ActiveSong.Name, Color.White, null);
                }
            }
            catch {; }
            

        }
        /// <summary>
        /// Only the A button is handled. It opens the gamer card of the clicked network gamer for
        /// the controlling player.
        /// </summary>
        private void menu_Clicked(object sender, int index, NetworkGamer networkGamer, Buttons button)
        {
            switch (button)
            {
                case Buttons.A:
                    Guide.ShowGamerCard((PlayerIndex)GameHelper.ControllingPlayer, networkGamer);
                    break;
            }
        }
        /// <summary>
        /// The avatar is hidden when created. The same value goes into all three ambient colour
        /// channels, so it sets a grey level.
        /// </summary>
        void LoadPlayer(ContentManager content, Vector3 position, float rotation, float ambientColor)
        {
            AudienceAvatar player = new AudienceAvatar();
            player.LoadContent(content);
            player.Position = position;
            player.Rotation.Y = rotation;
            player.AmbientColor = new Vector3(ambientColor);
            
            player.isVisible = false;

            Main.Live.players.Add(player);
        }
        /// <summary>
        /// The animTimer fade lasts one second and acts as the reaction cooldown checked in
        /// audienceMenu_Click.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            scene.Update(gameTime);
            stage.Update(gameTime);
            animTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(1),true);

            Main.Live.leftAvatar.Update(gameTime);
            Main.Live.rightAvatar.Update(gameTime);

            audienceMenu.Update(gameTime);
            performerInGameMenu.Update(gameTime);

            // A new path is built only when no camera animation is enabled and isCameraAnim is
            // set. Because it loops in reverse, it stays enabled, and this block does not run
            // again while it is active.
            if (!Main.Camera.Animation.isEnabled && isCameraAnim)
            {
                Main.Camera.Animation = new AnimationStudio();
                Main.Camera.Animation.Clear();
                Main.Camera.Animation.Add(30, AnimCurve.Smooth, new Vector3(-0.268701f, 0.895653f, 5.148787f), new Vector3(-3.200613f, 1.294255f, 4.529628f), new Vector3(0.001702939f, 0.1121925f, 0.9936851f), new Vector3(-0.3693769f, 0.1327496f, 0.9197491f));
                Main.Camera.Animation.Add(30, AnimCurve.Smooth, new Vector3(1.668418f, 1.205255f, 4.836019f), new Vector3(0.3002184f, 0.07583161f, 0.9508514f));
                Main.Camera.Animation.isEnabled = true;
                Main.Camera.Animation.isReverseLooping = true;

                // In trial mode for a non-performer, the voice clip plays once per new camera
                // loop. Music and the music category are turned down to 0.25 while it plays at
                // 0.7.
                if (Guide.IsTrialMode && !Main.Live.isPerformer && sfxTrial1.State == SoundState.Stopped)
                {
                    MediaPlayer.Volume = 0.25f;
                    Main.musicCategory.SetVolume(0.25f);
                    sfxTrial1.Volume = 0.7f;
                    sfxTrial1.Play();
                }

            }

            // The left performer's mouth moves only while the trial clip is playing.
            if (Guide.IsTrialMode)
            {
                if (sfxTrial1.State == SoundState.Playing)
                {
                    Main.Live.leftAvatar.isTalking = true;
                }
                else
                {
                    Main.Live.leftAvatar.isTalking = false;
                }
            }

            // Start toggles the pause menu only during gameplay inside a session. When there is no
            // controlling player, the pause is cleared.
            if (GameHelper.ControllingPlayer != null)
            {
                if (Main.gameState == Main.GameState.gameplay && Main.Live.NetworkSession != null)
                {
                    if (InputState.IsNewButtonPress(Buttons.Start, GameHelper.ControllingPlayer.Value))
                    {
                        menu.isPaused = !menu.isPaused;
                    }
                }
            }
            else
            {
                menu.isPaused = false;
            }
            menu.Update(gameTime);

            
            // The shoulder buttons skip back or forward through the media queue, but only while a
            // song is active.
            if (GameHelper.ControllingPlayer != null && MediaPlayer.Queue.ActiveSong != null)
            {
                if (InputState.IsNewButtonPress(Buttons.LeftShoulder, GameHelper.ControllingPlayer.Value))
                {
                    MediaPlayer.MovePrevious();
                }
                if (InputState.IsNewButtonPress(Buttons.RightShoulder, GameHelper.ControllingPlayer.Value))
                {
                    MediaPlayer.MoveNext();
                }          
            }
            // The menu is enabled by role again each frame. The visibility of the chosen menu
            // stays as Reset left it; only the other menu is hidden here.
            if (Main.Live.NetworkSession != null)
            {
                if (!Main.Live.isPerformer)
                {
                    audienceMenu.isEnabled = true;
                    performerInGameMenu.isVisible = false;
                    performerInGameMenu.isEnabled = false;
                }
                else
                {
                    audienceMenu.isVisible = false;
                    audienceMenu.isEnabled = false;
                    performerInGameMenu.isEnabled = true;
                }
            }

            if (Guide.IsTrialMode && !Main.Live.isPerformer)
            {
                audienceMenu.isEnabled = true;
                performerInGameMenu.isVisible = false;
                performerInGameMenu.isEnabled = false;
            }

            foreach (AudienceAvatar player in Main.Live.players)
            {
                player.Update(gameTime);
            }

            shadowPlane.Update(gameTime);
            shadowPlaneRight.Update(gameTime);
        }
        /// <summary>
        /// The scene is drawn opaque first, then the performers, then the alpha-blended stage so it
        /// blends over them, then the audience. The wrap sampler lets tiled textures repeat.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            GameHelper.Enable3DDrawing(Main.Graphics.GraphicsDevice);
            Main.Graphics.GraphicsDevice.SamplerStates[0] = mySamplerState;
            scene.Draw(Main.Camera);
            

            Main.Live.leftAvatar.Draw(gameTime, spriteBatch);
            Main.Live.rightAvatar.Draw(gameTime, spriteBatch);

            

            GameHelper.EnableAlphaDrawing(Main.Graphics.GraphicsDevice);
            stage.Draw(Main.Camera);


            foreach (AudienceAvatar player in Main.Live.players)
            {
                player.Draw(gameTime, spriteBatch);
            }

            // A shadow plane is drawn only while its performer's spotlight fade is above zero. The
            // device keeps blendSubtract as its BlendState after this method returns.
            Main.Graphics.GraphicsDevice.BlendState = blendSubtract;
            if (Main.Live.leftAvatar.Spotlight.TransitionPosition > 0f) shadowPlane.Draw(Main.Camera);
            if (Main.Live.rightAvatar.Spotlight.TransitionPosition > 0f) shadowPlaneRight.Draw(Main.Camera);
        }
        /// <summary>
        /// While the pause menu is open, only it is drawn, and the audience and performer menus are
        /// skipped.
        /// </summary>
        public void Draw2D(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!menu.isPaused)
            {
                audienceMenu.Draw(gameTime, spriteBatch);
                performerInGameMenu.Draw(gameTime, spriteBatch);
            }
            menu.Draw(gameTime, spriteBatch);
        }

        //Instantiate the classes & variables/
        BasicModel scene = new BasicModel("Scene/Stage_mesh");
        BasicModel stage = new BasicModel("Scene/StageTransparent_mesh");

        /// <summary>
        /// Wrap addressing on U, V and W, set on sampler 0 before the scene is drawn.
        /// </summary>
        SamplerState mySamplerState = new SamplerState() 
        {
            AddressU = TextureAddressMode.Wrap,
            AddressV = TextureAddressMode.Wrap,
            AddressW = TextureAddressMode.Wrap
        };
        public InGameMenu menu = new InGameMenu();

        AudienceInGameMenu audienceMenu = new AudienceInGameMenu();
        PerformerInGameMenu performerInGameMenu = new PerformerInGameMenu();

        SoundEffectInstance sfxTrial1;
        SoundEffectInstance[] sfxLaugh = new SoundEffectInstance[3];
        SoundEffectInstance[] sfxBoo = new SoundEffectInstance[2];

        BasicModel shadowPlane = new BasicModel("ShadowPlane");
        BasicModel shadowPlaneRight = new BasicModel("ShadowPlane");
        BlendState blendSubtract = new BlendState();

        FadeTimer animTimer = new FadeTimer();

        /// <summary>
        /// While true, Update builds a camera loop whenever none is enabled. Reset sets it and
        /// PlayerSignsOut clears it.
        /// </summary>
        public bool isCameraAnim;
    }
}
