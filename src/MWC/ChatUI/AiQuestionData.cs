using System;

namespace VRMeeting.MWC.ChatUI
{
    /// <summary>
    /// A preset question: its text, the recording of it (a WAV under Resources/Data/StreamingAssets) and the
    /// language its answer is to be translated to, if any.
    /// </summary>
    [Serializable]
    public class AiQuestionData
    {
        public string questText;
        public string questWavFilename;
        public bool returnNeedsTranslate;
        public string translateLangCode;
    }
}
