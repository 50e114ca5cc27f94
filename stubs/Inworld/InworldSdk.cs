// Stand-in for the Inworld SDK (no registry serves it): not its code. The character's service cannot be had: the
// controller hears the audio sent to it (StandInSpeech), and when a sentence ends the character replies with text
// and speech made from the question.
using System;
using System.Collections.Generic;
using Google.Protobuf;
using StandInServers;

namespace Inworld
{
    public class InworldReply
    {
        public string question;
        public string answer;
        /// <summary>The answer's speech as a PCM16 WAV.</summary>
        public byte[] audio;
    }

    public class InworldController
    {
        const int SampleRate = 16000;
        static InworldController instance;
        readonly List<float> heard = new List<float>();

        public static InworldController Instance => instance ??= new InworldController();

        /// <summary>Raised when the character answers.</summary>
        public event Action<InworldReply> OnCharacterReply;

        /// <summary>PCM16 audio of the player, 16 kHz.</summary>
        public void SendAudioData(ByteString data)
        {
            heard.AddRange(StandInSpeech.Samples(data.ToByteArray()));
            var (text, final) = StandInSpeech.Decode(heard.ToArray());
            if (!final) return;
            heard.Clear();
            SendText(text);
        }

        public void SendText(string text)
        {
            var answer = StandInSpeech.Reply(text, "Inworld");
            OnCharacterReply?.Invoke(new InworldReply { question = text, answer = answer, audio = StandInSpeech.EncodeWav(answer, SampleRate) });
        }
    }

    public static class WavUtility
    {
        public static void ConvertAudioClipDataToInt16ByteArray(float[] data, int dataLength, byte[] output)
        {
            for (int i = 0; i < dataLength; i++)
            {
                short sample = (short)Math.Round(Math.Clamp(data[i], -1f, 1f) * 32767);
                output[i * 2] = (byte)sample;
                output[i * 2 + 1] = (byte)(sample >> 8);
            }
        }
    }
}
