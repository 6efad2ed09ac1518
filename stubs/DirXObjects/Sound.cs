// Stand-in for DirXObjects.SoundControl of the maker's engine library. There is no audio device here:
// it keeps what would play (music, background, random and action sounds, lip-sync) and plays nothing.
using System.Collections.Generic;

namespace DirXObjects
{
    public class AudioTrack
    {
        public string file = "";
        public double CurrentPosition, Duration;
    }

    public class SoundControl
    {
        public bool sound_on = true;
        public int master_volume = 100, bck_volume = 100, action_volume = 100;
        public int bck_on = -1, music_on = -1;
        public string bck_string = "", music_string = "";
        public bool rnd_on = false;
        public int rnd_prob, rnd_dist;
        public List<string> rnd_sound = new List<string>();
        public int action_type = 0, action_dir = 0;
        public float action_speed = 1;
        public int lipsync = -1, ls_aud_ind = 0;
        public bool lipsync_off = false;
        public List<AudioTrack> ad = new List<AudioTrack> { new AudioTrack() };
        public List<string> played = new List<string>();

        // A spoken line: it lasts one frame a character (with no decoder here) from now on.
        public void PlaySound(string file, bool interrupt)
        {
            if (interrupt)
                ad.Clear();
            ad.Add(new AudioTrack { file = file, Duration = System.IO.Path.GetFileNameWithoutExtension(file).Length });
            ls_aud_ind = ad.Count - 1;
            played.Add(file);
        }

        public void StopAllSound(int src)
        {
            ad.Clear();
            ad.Add(new AudioTrack());
            ls_aud_ind = 0;
            bck_on = -1;
            bck_string = "";
            music_on = -1;
            music_string = "";
            rnd_on = false;
        }

        public void StartBckSound(string file)
        {
            bck_on = 1;
            bck_string = file;
        }

        public void StopBackgroundSound(int src)
        {
            bck_on = -1;
            bck_string = "";
        }

        public void BckVolume(int vol)
        {
            bck_volume = vol;
        }

        public void AddRndSound(string file)
        {
            rnd_sound.Add(file);
            rnd_on = true;
        }

        public void StopRndSound(int src)
        {
            rnd_sound.Clear();
            rnd_on = false;
        }

        public void InitActionSound(int stype, int sdir, float speed)
        {
            action_type = stype;
            action_dir = sdir;
            action_speed = speed;
        }

        public void ActionVolume(int vol)
        {
            action_volume = vol;
        }

        public void StopEffectsSound(int src)
        {
            action_type = 0;
        }

        public void StartMusic(string file)
        {
            music_on = 1;
            music_string = file;
        }

        public void StartCombatMusic()
        {
            music_on = 2;
            music_string = "combat";
        }

        public void StopMusic()
        {
            music_on = -1;
            music_string = "";
        }

        // Called each frame: the playing tracks move on by a frame.
        public void Process(int occupied)
        {
            foreach (AudioTrack t in ad)
                if (t.CurrentPosition < t.Duration) t.CurrentPosition++;
        }
    }
}
