/*
 * Audio helpers: MouthState pairs a time with whether a mouth is open, SFX loads lists of these
 * from XML files and places a cue or sound instance in 3D relative to a camera, and
 * SoundEffectVolumeControl moves a volume linearly toward a target over a fade time, with one
 * Volume call per frame.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;
using System.IO;

namespace FENVOLOR.SoundEngine
{
    public class MouthState
    {
        public float time;
        public bool isOpen;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build each entry.
        /// </summary>
        public MouthState()
        {

        }

        public MouthState(float currentTime, bool mouthState)
        {
            time = currentTime;
            isOpen = mouthState;
        }
    }

    public static class SFX
    {
        /// <summary>
        /// Update the sound for style
        /// </summary>
        public static void UpdateSoundPosition(Cue cue, Vector3 sourcePos, Vector3 camPos, Vector3 camForward, Vector3 camUp)
        {
            // A fresh emitter and listener are made on each call, with velocities left at their
            // defaults.
            AudioEmitter Emitter = new AudioEmitter();
            Emitter.Position = sourcePos;
            AudioListener Listener = new AudioListener();
            Listener.Position = camPos;
            Listener.Forward = camForward;
            Listener.Up = camUp;

            cue.Apply3D(Listener, Emitter);
        }

        public static void UpdateSoundPosition(SoundEffectInstance sfxInstance, Vector3 sourcePos, Vector3 camPos, Vector3 camForward, Vector3 camUp)
        {
            AudioEmitter Emitter = new AudioEmitter();
            Emitter.Position = sourcePos;
            AudioListener Listener = new AudioListener();
            Listener.Position = camPos;
            Listener.Forward = camForward;
            Listener.Up = camUp;

            sfxInstance.Apply3D(Listener, Emitter);
        }

        public static List<MouthState> LoadSpeachSync(string filename)
        {
            // A null name or a missing file yields an empty list instead of an error.
            if(filename == null)
                return new List<MouthState>();

            List<MouthState> mouthStateData = new List<MouthState>();

            if (File.Exists(filename))
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<MouthState>));

                    // Expects XmlSerializer's default list layout: an ArrayOfMouthState root
                    // holding MouthState elements with time and isOpen children.
                    mouthStateData = (List<MouthState>)serializer.Deserialize(reader.BaseStream);
                }
            }

            return mouthStateData;
        }
    }

    public class SoundEffectVolumeControl
    {
        float currentVolume = 0.0f;
        float elapsedTime = 0.0f;
        float startVolume = 0.0f;

        public SoundEffectVolumeControl(float startVolume)
        {
            this.startVolume = startVolume;
            currentVolume = startVolume;
        }

        public float Volume(GameTime gameTime,float fadeTime, float targetVolume)
        {
            // Time accumulates only while the volume differs from the target.
            if (currentVolume != targetVolume)
            {
                elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (elapsedTime >= fadeTime)
                {
                    elapsedTime = targetVolume;
                    startVolume = targetVolume;
                }


                // With start 0, target 1 and fadeTime 2, after 0.5 seconds the volume is 0.25; a
                // fadeTime of 0 or less jumps straight to the target.
                currentVolume = MathHelper.Lerp(startVolume, targetVolume, fadeTime > 0 ? (elapsedTime / fadeTime) : 1);

                if (elapsedTime == targetVolume)
                {
                    elapsedTime = 0.0f;
                }
            }

            return currentVolume;
        }
    }
}
