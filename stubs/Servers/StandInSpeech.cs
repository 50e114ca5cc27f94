// Stand-in for speech itself (not any product's code): the host's "say", the speech-to-text, assistant and DeepQ
// stand-ins and the Inworld SDK stand-in share this audible form of text, so that what a stand-in recognizes is
// computed from the audio it gets. Each character is a short burst at a level given by its code, bursts are parted
// by a silent sample, and a sentence ends with half a second of silence. A reply is made from the question.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace StandInServers
{
    public static class StandInSpeech
    {
        const float LevelStep = 1f / 512f;
        const int EndSilenceSamples = 1000;

        /// <summary>The samples of the spoken text, with the silence that ends the sentence.</summary>
        public static float[] Encode(string text, int sampleRate)
        {
            var samples = new List<float>();
            int burst = Math.Max(2, sampleRate / 50);
            foreach (char c in text)
            {
                float level = (Math.Min((int)c, 255) + 1) * LevelStep;
                for (int i = 0; i < burst; i++) samples.Add(i % 2 == 0 ? level : -level);
                samples.Add(0f);
            }
            samples.AddRange(new float[sampleRate / 2]);
            return samples.ToArray();
        }

        /// <summary>The text spoken in the samples, and whether its sentence has ended.</summary>
        public static (string text, bool final) Decode(float[] samples)
        {
            var text = new StringBuilder();
            int i = 0, silent = 0;
            while (i < samples.Length)
            {
                if (Math.Abs(samples[i]) < LevelStep / 4)
                {
                    if (++silent >= EndSilenceSamples && text.Length > 0) return (text.ToString(), true);
                    i++;
                    continue;
                }
                silent = 0;
                double sum = 0;
                int start = i;
                for (; i < samples.Length && Math.Abs(samples[i]) >= LevelStep / 4; i++) sum += Math.Abs(samples[i]);
                text.Append((char)(Math.Round(sum / (i - start) / LevelStep) - 1));
            }
            return (text.ToString(), false);
        }

        public static byte[] EncodeWav(string text, int sampleRate) => Wav(Encode(text, sampleRate), sampleRate);

        public static byte[] Wav(float[] samples, int sampleRate)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + samples.Length * 2);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(sampleRate);
            writer.Write(sampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples.Length * 2);
            foreach (var s in samples) writer.Write((short)Math.Round(s * 32767));
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>The samples of a PCM16 WAV, or of bare PCM16 bytes.</summary>
        public static float[] Samples(byte[] wavOrPcm)
        {
            int start = wavOrPcm.Length >= 44 && Encoding.ASCII.GetString(wavOrPcm, 0, 4) == "RIFF" ? 44 : 0;
            return Enumerable.Range(0, (wavOrPcm.Length - start) / 2).Select(i => BitConverter.ToInt16(wavOrPcm, start + i * 2) / 32768f).ToArray();
        }

        /// <summary>No language model can be had: the reply repeats what was understood.</summary>
        public static string Reply(string question, string speaker) =>
            string.IsNullOrWhiteSpace(question) ? $"{speaker} here. I did not catch that, could you say it again?" : $"{speaker} here. You asked: {question.Trim()} That is a good question.";
    }
}
