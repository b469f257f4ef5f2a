/*
 * Loads sound effects and songs through the global content manager and plays them by name. Effect
 * names are stored lowercased, and lookups lowercase the request, so case doesn't matter. A name
 * not found is retried with a "sounds\" prefix. Missing or failed sounds are written to the
 * console instead of throwing. Music plays through the shared MediaPlayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Engine
{
    public class SoundManager
    {
        List<SoundEffect> _soundEffects = new List<SoundEffect>();
        List<Song> _songs = new List<Song>();
        
        public void LoadSound(string sound_ref)
        {
            // if already loaded
            if (_soundEffects.Any(x => x.Name == sound_ref.ToLower()))
            {
                System.Console.WriteLine("SoundEffect {0} already loaded", sound_ref);
                return;
            }

            var sound = Globals.Content.Load<SoundEffect>(sound_ref);
            sound.Name = sound_ref.ToLower();
            _soundEffects.Add(sound);
        }

        public void PlaySound(string sound_ref, float vol, float pan = 0f)
        {            
            // look for sound
            sound_ref = sound_ref.ToLower();
            // Both sides are lowercased, so "Jump" and "jump" find the same effect.
            var soundeffect = _soundEffects.Find(x => x.Name.ToLower() == sound_ref);
            
            // if not found
            if(soundeffect == null)
            {
                // check full path
                var full_path = "sounds\\" + sound_ref;
                soundeffect = _soundEffects.Find(x => x.Name.ToLower() == (full_path));
                if (soundeffect == null)
                {
                    System.Console.WriteLine("Sound {0} not loaded.", sound_ref); // not found
                    return;
                }
                
            }            

            // The effect's name is printed when Play reports that it could not start the sound.
            if(!soundeffect.Play(vol, 0, pan))
                System.Console.WriteLine("Sound {0} failed to play", soundeffect.Name);
        }

        public void PlaySound(string sound_ref)
        {
            PlaySound(sound_ref, 1f, 0f);
        }


        public void LoadMusic(string music_ref)
        {
            // if already loaded
            if (_songs.Any(x => x.Name == music_ref))
            {
                System.Console.WriteLine("SoundEffect {0} already loaded", music_ref);
                return;
            }

            _songs.Add(Globals.Content.Load<Song>(music_ref));
        }

        public void PlayMusic(string music_ref)
        {
            // look for sound            
            // A song is named after its bare file name, so a path such as "Sounds\razzle_music" is
            // matched by its last part.
            var song = _songs.Find(x => x.Name.ToLower() == music_ref.Split('\\').Last().ToLower());

            // if not found
            if (song == null)
            {
                // check full path
                var full_path = "sounds\\" + music_ref.ToLower();
                song = _songs.Find(x => x.Name.ToLower() == (full_path));
                if (song == null)
                {
                    System.Console.WriteLine("Song {0} not loaded.", music_ref); // not found
                    return;
                }
            }

            // MediaPlayer plays one song at a time, so this replaces any song already playing.
            MediaPlayer.Play(song);
        }

        public bool IsMusicLooping
        {
            get { return MediaPlayer.IsRepeating; }
            set { MediaPlayer.IsRepeating = value; }
        }

        public void StopMusic()
        {
            MediaPlayer.Stop();
        }
    }
}
