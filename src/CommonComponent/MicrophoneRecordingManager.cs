/*
 * Keeps one looping microphone clip recording on the default device, restarting it when needed,
 * and reports the device's write position in that clip.
 */
using UnityEngine;

namespace CommonComponent.MicrophoneRecording
{
    /// <summary>
    /// The app's one microphone recording: a looping clip the device keeps writing into.
    /// </summary>
    public static class MicrophoneRecordingManager
    {
        private const int RECORDING_SECONDS = 10;
        private const int RECORDING_FREQUENCY = 16000;

        private static AudioClip recordedClip;

        public static AudioClip GetRecordedClip()
        {
            if (recordedClip == null || !Microphone.IsRecording(null))
            {
                recordedClip = Microphone.Start(null, true, RECORDING_SECONDS, RECORDING_FREQUENCY);
            }
            return recordedClip;
        }

        public static int GetWritingPositionInSamples()
        {
            // Positions wrap to 0 after 160000 samples (10 s at 16000 Hz), since the clip loops.
            return Microphone.GetPosition(null);
        }
    }
}
