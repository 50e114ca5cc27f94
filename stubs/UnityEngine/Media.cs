// Stand-in for the Unity engine (AudioClip, AudioSource, Microphone, Texture2D, Sprite): not Unity's code.
// Nothing is heard or drawn: clips hold samples, a source plays for the clip's length in engine time, the microphone
// is a device the host feeds, and LoadImage reads the size from a PNG or JPEG header.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>Copies samples from offsetSamples on, wrapping around the clip's end, as the engine does.</summary>
        public bool GetData(float[] target, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < target.Length; i++) target[i] = data[(offsetSamples * channels + i) % data.Length];
            return true;
        }

        public bool SetData(float[] source, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < source.Length; i++) data[(offsetSamples * channels + i) % data.Length] = source[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float startedAt = float.NaN;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying => !float.IsNaN(startedAt) && clip != null && (loop || Time.time - startedAt < clip.length);
        public void Play() => startedAt = Time.time;
        public void Stop() => startedAt = float.NaN;
    }

    /// <summary>The device: Start gives a looping clip that the host writes samples into, as if spoken.</summary>
    public static class Microphone
    {
        static AudioClip recording;
        static int position;
        public static string[] devices => new[] { "Microphone" };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            position = 0;
            return recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }
        public static void End(string deviceName) => recording = null;
        public static bool IsRecording(string deviceName) => recording != null;
        public static int GetPosition(string deviceName) => position;

        /// <summary>The host's part (not Unity API): what the user says reaches the recording clip.</summary>
        public static void Feed(float[] samples)
        {
            if (recording == null) return;
            recording.SetData(samples, position);
            position = (position + samples.Length) % recording.samples;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Sprite : Object { }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG (IHDR) or JPEG (SOF) header; false for other data.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return false;
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[offset + i];
            return value;
        }
    }

}
