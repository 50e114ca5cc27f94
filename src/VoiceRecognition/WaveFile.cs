using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace VRPrototype.VoiceRecognition.Utilities
{
    /// <summary>
    /// PCM WAV files to and from audio clips.
    /// </summary>
    public static class WaveFile
    {
        /// <summary>
        /// Reads a PCM16 WAV. A data size larger than the bytes present (a WAV still being received) is cut to them.
        /// </summary>
        public static AudioClip ParseWAV(string inName, byte[] inWavBytes)
        {
            int channels = BitConverter.ToInt16(inWavBytes, 22);
            int frequency = BitConverter.ToInt32(inWavBytes, 24);
            int position = 12;
            while (Encoding.ASCII.GetString(inWavBytes, position, 4) != "data")
            {
                position += 8 + BitConverter.ToInt32(inWavBytes, position + 4);
            }
            int dataSize = Math.Min(BitConverter.ToInt32(inWavBytes, position + 4), inWavBytes.Length - position - 8);
            float[] samples = new float[dataSize / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(inWavBytes, position + 8 + i * 2) / 32768f;
            }
            AudioClip clip = AudioClip.Create(inName, samples.Length / channels, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Writes the clip as a PCM WAV of 16 bits a sample.
        /// </summary>
        public static byte[] CreateWAV(AudioClip inClip, int inBitsPerSample)
        {
            float[] samples = new float[inClip.samples * inClip.channels];
            inClip.GetData(samples, 0);
            int blockAlign = inClip.channels * inBitsPerSample / 8;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)inClip.channels);
                writer.Write(inClip.frequency);
                writer.Write(inClip.frequency * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)inBitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (float sample in samples)
                {
                    writer.Write((short)Mathf.Clamp(sample * 32767f, -32768f, 32767f));
                }
                return stream.ToArray();
            }
        }
    }
}

namespace VRPrototype.VoiceRecognition.Definitions
{
    /// <summary>
    /// Languages for speech recognition, named like the app's language settings ("en-US" is en_US).
    /// </summary>
    public enum LanguageCode
    {
        en_US,
        de_DE,
        zh_TW,
        ja_JP,
    }
}
