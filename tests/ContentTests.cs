/*
 * Loads every shipped content file and plays the Music cue inside the shared game, checking that
 * the cue stops with its category and that a cue placed through the FENVOLOR sound helper gets its
 * distance.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Comedy_Night;
using FENVOLOR.SoundEngine;
using Xunit;

namespace ComedyNight.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture game;

        public ContentTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The game's LoadContent has loaded every name the code gives; every asset shipped loads
        /// with its own reader too.
        /// </summary>
        [Fact]
        public void EveryAssetLoads()
        {
            // More than 50 .xnb files under the output folder's Content shows the content was
            // copied with the build.
            string root = Path.Combine(AppContext.BaseDirectory, "Content");
            string[] files = Directory.GetFiles(root, "*.xnb", SearchOption.AllDirectories);
            Assert.True(files.Length > 50);

            game.Do(() =>
            {
                foreach (string file in files)
                {
                    // Asset names are paths relative to Content, without extension and with
                    // forward slashes, e.g. Avatars/CheeringSitting.
                    string name = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
                    // Load<object> takes whatever type the file's own reader gives.
                    Assert.NotNull(game.Game.Content.Load<object>(name));
                }
            });
        }

        [Fact]
        public void MusicCuePlaysInTheMusicCategory()
        {
            SoundBank soundBank = GameFixture.Field<SoundBank>(game.Game, "soundBank");
            Cue cue = null;

            game.Do(() =>
            {
                Main.musicCategory.SetVolume(0.3f);
                cue = soundBank.GetCue("Music");
                cue.Play();
            });
            // Two game frames pass before the cue's state is read, here and after the stop.
            game.Frames(2);
            Assert.True(cue.IsPlaying);

            // Stopping the category stops the cue playing in it.
            game.Do(() => Main.musicCategory.Stop(AudioStopOptions.Immediate));
            game.Frames(2);
            Assert.True(cue.IsStopped);
            Assert.Equal("Music", Main.musicCategory.Name);
        }

        // The settings carry XACT's standard variables, which a cue's Apply3D sets.
        [Fact]
        public void MusicCuePositionedThroughFenvolorPlays()
        {
            SoundBank soundBank = GameFixture.Field<SoundBank>(game.Game, "soundBank");
            Cue cue = null;

            game.Do(() =>
            {
                cue = soundBank.GetCue("Music");
                SFX.UpdateSoundPosition(cue, new Vector3(3f, 0f, -4f), Vector3.Zero, Vector3.Forward, Vector3.Up);
                cue.Play();
            });
            game.Frames(2);
            Assert.True(cue.IsPlaying);
            // Emitter at (3, 0, -4) and listener at the origin are sqrt(9 + 16) = 5 apart.
            Assert.Equal(5f, cue.GetVariable("Distance"));

            game.Do(() => cue.Stop(AudioStopOptions.Immediate));
        }
    }
}
