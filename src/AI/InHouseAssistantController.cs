/*
 * Runs an AI assistant conversation. It takes the user's question either as microphone samples or
 * as recognized or typed text, posts it as JSON with the NPC id, recent history and preferred
 * language, and presents the reply. Voice input flows from StartConversation into a float-sample
 * queue, which ProcessMessage turns into WAV bytes when the local player stops speaking; text
 * arrives through the speech-to-text callbacks or SendTextToAi. Each request runs as a coroutine
 * tagged with an incrementing id, and the first request to be answered stops and cancels the
 * earlier ones still listed. With streaming on, a worker task parses the boundary-delimited reply
 * in HttpClientStreamHandler, whose queued UI and audio actions the coroutine runs on the main
 * thread every 100 ms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bunny83.SimpleJSON;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace VRMeeting.AI
{
    /// <summary>
    /// Unity coroutines can only be started from the main thread, so the methods here that start
    /// requests or raise EventBus events must be called there; only the stream parsing in
    /// HttpClientStreamHandler runs on a worker thread.
    /// </summary>
    public class InHouseAssistantController : IAssistantController
    {
        #region Private Field
        /// <summary>
        /// Set in Awake to m_BufferSeconds * m_AudioRate, e.g. 10 * 16000 = 160000, and used only
        /// as the modulus that folds currentMicPosition back into range when it becomes the next
        /// lastMicPosition.
        /// </summary>
        private int m_BufferSize; // Buffer size, rec 's' seconds, 16 bits per sample

        [SerializeField]
        private int m_AudioRate = 16000;// Rate

        [SerializeField]
        private int m_BufferSeconds = 10; // Recordi 's' seconds

        /// <summary>
        /// Channel count and rate are taken from the first microphone clip passed in (-1 means not
        /// seen yet); later clips with other values are skipped, and CombineAudioFloatQueue builds
        /// its WAV with these values.
        /// </summary>
        private int channels = -1;
        private int frequency = -1;
        /// <summary>
        /// Sample positions in the looping microphone clip: lastMicPosition is where the next read
        /// starts, currentMicPosition the position reported on the latest call.
        /// </summary>
        private int lastMicPosition = 0;
        private int currentMicPosition = 0;
        /// <summary>
        /// Set to null at the start of ProcessMessage, then filled with the combined WAV bytes that
        /// GetChatAnswerText base64-encodes into an audio request.
        /// </summary>
        private byte[] audioBinaryData = null;
        /// <summary>
        /// Microphone sample chunks waiting to be combined; it is created in Start, so it must not
        /// be used before Start has run.
        /// </summary>
        private Queue<float[]> _audioFloatQueue = null;
        /// <summary>
        /// Gate for CaptureAudioToBufferList: captured samples are queued only while this is true;
        /// DestroyResource sets it back to false.
        /// </summary>
        private bool isPrivateStartTalk = false;
        /// <summary>
        /// Packet count from the last stopped-speaking event; when VAD is supported, ProcessMessage
        /// drops the utterance if it is 5 or fewer. Reset to -1 by DestroyResource.
        /// </summary>
        private int audioDataCount = -1;
        /// <summary>
        /// Live request coroutines in start order, so ids ascend; StopPreviousCoroutines relies on
        /// this order to stop everything listed before a given id.
        /// </summary>
        private List<CoroutineInfo> listCoroutine = new();
        /// <summary>
        /// Next request id, incremented after every start and reset to 0 by DestroyResource.
        /// </summary>
        private int coroutineId = 0;
        /// <summary>
        /// Per request id, false until its first response has been handled and true afterwards, so
        /// the stop-earlier-requests step runs once per id.
        /// </summary>
        private Dictionary<int, bool> getResponseDictionary = new();

        /// <summary>
        /// Pairs a request id with its Coroutine handle so an older request can be found and
        /// stopped by id.
        /// </summary>
        private class CoroutineInfo
        {
            public int Id { get; set; }
            public Coroutine Coroutine { get; set; }

            public CoroutineInfo(int id, Coroutine coroutine)
            {
                Id = id;
                Coroutine = coroutine;
            }
        }

        // HttpClient for streaming support
        private Dictionary<int, CancellationTokenSource> httpClientCancellationTokens = new();

        /// <summary>
        /// Both endpoints are swapped for stage variants when the stage config flag is set and then
        /// passed through ToServerUrl in Awake; apiUrl serves the single-reply path, apiStreamUrl
        /// the streaming one.
        /// </summary>
        private string apiUrl = "https://assistant.example/api/ai-npc/v1/chat/completions";
        private string apiStreamUrl = "https://assistant.example/api/ai-npc/v3/chat/completions/stream";
        /// <summary>
        /// Chooses the branch in GetChatAnswerText: true posts to apiStreamUrl through HttpClient,
        /// false posts to apiUrl through UnityWebRequest and waits for one JSON reply.
        /// </summary>
        private bool isStream = true;
        /// <summary>
        /// Alternating user and assistant entries sent as history with each request; each completed
        /// exchange appends two entries, and TrimHistoryList cuts the list to 20 before a request
        /// is built.
        /// </summary>
        private List<object> mHistoryList = new();
        private static string prev_answer = ""; // Previous AI answer for context awareness

        /// <summary>
        /// Pending question text from speech recognition or SendTextToAi; GetChatAnswerText copies
        /// it into the request and then empties it.
        /// </summary>
        private string mQuestion = "";

        /// <summary>
        /// Recreated and started at the beginning of each GetChatAnswerText call.
        /// </summary>
        private Stopwatch stopwatch = null;

        private bool isInit = false;
        /// <summary>
        /// Static, so one value is shared by every instance; CaptureAudioToBufferList empties it
        /// when a new audio session starts.
        /// </summary>
        public static string Prev_Answer
        {
            get { return prev_answer; }
            set { prev_answer = value; }
        }

        /// <summary>
        /// Logs each read; Init sets isInit to true and no member here sets it back to false.
        /// </summary>
        public override bool IsInit
        {
            get 
            {
                UnityEngine.Debug.Log(string.Format("[{0}][IsInit] isInit: {1}", TAG, isInit));
                return isInit;
            }
        }

        #endregion

        #region HttpClient Stream Handler
        /// <summary>
        /// Parses a streamed multipart reply on a worker thread. Parts are separated by
        /// "--boundary"; each carries headers ended by a blank line and an X-Stream-Type of
        /// transcription, llm_response or text_to_speech. Text parts update Question and Answer,
        /// while an audio part switches to a mode in which all bytes up to the next boundary are
        /// fed to FeedPCM16Bytes. UI events and AudioClip work are wrapped in Actions on
        /// MainThreadActions, for the owning coroutine to run on the main thread.
        /// </summary>
        public class HttpClientStreamHandler
        {
            /// <summary>
            /// Separator between parts; its 10-byte length sets how many trailing bytes are held
            /// back when a boundary may be split across two reads.
            /// </summary>
            private static readonly byte[] boundaryBytes = Encoding.UTF8.GetBytes("--boundary");
            /// <summary>
            /// Minimum target duration, in seconds, for a release that is not forced; counting
            /// 48000 bytes per second, 2,880,000 bytes must be queued before audio goes out without
            /// a flush.
            /// </summary>
            private const float FIRST_AUDIO_DURATION = 60.0f;
            /// <summary>
            /// Bytes received but not yet consumed; ProcessBuffer removes parts from the front once
            /// they are parsed.
            /// </summary>
            private List<byte> fullBuffer = new List<byte>();
            private string answer = "";
            /// <summary>
            /// Value of answer when the last audio part ended, so the text gained during the next
            /// audio stretch can be measured.
            /// </summary>
            private string latestAudioAnswer = "";
            private string question = "";
            private int coroutineID;
            private List<object> mHistoryList;

            // Audio related fields
            private Queue<byte> audioByteBuffer = new();
            /// <summary>
            /// Guards audioByteBuffer and the release decision in FeedPCM16Bytes.
            /// </summary>
            private object bufferLock = new();
            /// <summary>
            /// Clip parsed from the first released batch of the current audio part; it is set and
            /// cleared inside main-thread actions and goes back to null after a forced flush, so
            /// the next part starts a fresh clip.
            /// </summary>
            private AudioClip audioClip;
            /// <summary>
            /// Started when the first audio part begins, or by the first clip action, and not
            /// restarted between parts; its elapsed time is compared with totalTime to pace
            /// releases.
            /// </summary>
            private Stopwatch clipStartStopwatch;
            /// <summary>
            /// Seconds of audio released so far; each release adds its duration, and the first clip
            /// action sets it to 1.
            /// </summary>
            private float totalTime;
            private bool isInAudioBoundary = false; // Track if we're inside an audio boundary

            // Thread-safe action queue for main thread execution
            private Queue<Action> mainThreadActions = new Queue<Action>();
            
            // Public properties to access results
            public string Question => question;
            public string Answer => answer;
            /// <summary>
            /// Filled on the worker thread and drained by ProcessStreamingWithHttpClient; both
            /// sides lock on this queue object.
            /// </summary>
            public Queue<Action> MainThreadActions => mainThreadActions;
            /// <summary>
            /// ".fff" formats only the fraction of the second, e.g. ".042", used as a log prefix.
            /// </summary>
            private string GetTimestamp()
            {
                return DateTime.Now.ToString(".fff");
            }
            
            public HttpClientStreamHandler(int coroutineID, List<object> mHistoryList)
            {
                this.coroutineID = coroutineID;
                this.mHistoryList = mHistoryList;
            }
            
            /// <summary>
            /// Reads up to 256 KiB at a time until ReadAsync returns 0 and reparses after every
            /// read, so each part is handled as soon as its bytes arrive rather than after the
            /// whole reply. Cancellation during a read can surface as an exception from ReadAsync;
            /// cancellation between reads is caught by the check that follows.
            /// </summary>
            public async Task ProcessStreamAsync(Stream stream, CancellationToken cancellationToken)
            {
                byte[] buffer = new byte[256 * 1024];
                int bytesRead;

                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Convert buffer to list and add to fullBuffer
                    byte[] actualData = new byte[bytesRead];
                    // Only the first bytesRead bytes are new; the rest of buffer still holds data
                    // from earlier reads.
                    Array.Copy(buffer, 0, actualData, 0, bytesRead);
                    fullBuffer.AddRange(actualData);

                    ProcessBuffer();
                }

                // Process any remaining data
                if (fullBuffer.Count > 0)
                {
                    // One last pass over everything the server sent; no more bytes arrive after
                    // this.
                    ProcessBuffer();
                }
            }
            
            /// <summary>
            /// Called from the worker thread; the lock matches the one the coroutine takes before
            /// dequeuing.
            /// </summary>
            private void EnqueueMainThreadAction(Action action)
            {
                lock (mainThreadActions)
                {
                    mainThreadActions.Enqueue(action);
                }
            }
            
            /// <summary>
            /// Consumes as many complete parts from the front of fullBuffer as it can and stops
            /// when it needs more data. Outside audio mode a part runs from one boundary to the
            /// next, or to what has arrived so far; inside audio mode bytes are streamed out up to
            /// the next boundary, whose arrival ends the audio part with a forced flush. Whatever
            /// is left stays in fullBuffer for the next call.
            /// </summary>
            private void ProcessBuffer()
            {
                while (true)
                {
                    // Search snapshot; fullBuffer is changed further down, so the array is rebuilt
                    // at the top of every pass.
                    var fullBytes = fullBuffer.ToArray();
                    int index = IndexOf(fullBytes, boundaryBytes, 0);
                    
                    // Priority: Handle audio boundary mode first
                    if (isInAudioBoundary)
                    {

                        
                        // In audio mode everything up to the next boundary is audio payload. If none
                        // has arrived yet, the last bytes that could be the start of a boundary
                        // split by the read are kept back for the next read.
                        int contentEnd = index == -1 ? Math.Max(0, fullBuffer.Count - boundaryBytes.Length + 1) : index;
                    
                        // Example: 1000 bytes with no boundary give contentEnd 1000 - 10 + 1 =
                        // 991, so 991 bytes go to the audio and 9 stay, enough to hold "--boundar"
                        // if a boundary was cut there. With a boundary at 0 nothing is fed and the
                        // mode ends at once.
                        if (contentEnd > 0)
                        {
                            byte[] allContent = fullBuffer.GetRange(0, contentEnd).ToArray();
                            
                            // Try to parse and remove
                            if (ParsePart(allContent, index != -1))
                            {
                                // ParsePart returns true in audio mode, so the fed bytes are
                                // always removed here.
                                fullBuffer.RemoveRange(0, contentEnd);
                            }
                        }

                        // wait for more data while still inside audio
                        if (index == -1)
                        {
                            // Still inside audio with no boundary yet; the held-back tail waits
                            // for the next read.
                            break;
                        }

                        // Now exit the boundary
                        isInAudioBoundary = false;
                        // The boundary has arrived: the empty feed with forceFlush releases
                        // everything still queued for this part, less a trailing CRLF.
                        FeedPCM16Bytes(new byte[0], true);

                        // feed next chunk text to ui
                        var newContent = "";
                        // newContent is the answer text that arrived since the previous audio part
                        // ended; it is used only for the log length below.
                        if (answer != latestAudioAnswer)
                        {
                            newContent = answer.Substring(latestAudioAnswer.Length);
                            latestAudioAnswer = answer;
                        }
                        UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] Exiting audio boundary mode. newContent={newContent.Length}");
                        // The boundary now sits at the front of fullBuffer, so the next pass
                        // parses it as an ordinary part.
                        continue;
                    }
                    
                    // No more boundaries
                    if (index == -1)
                    {
                        // Outside audio with no boundary, nothing can be parsed; bytes in front of
                        // a boundary are discarded only when the part after them is removed.
                        break;
                    }
                    
                    // The part runs from this boundary up to the next one, or, if the next has not
                    // arrived yet, to the end of the buffer less the bytes that could start it.
                    int nextIndex = IndexOf(fullBytes, boundaryBytes, index + boundaryBytes.Length);
                    // Example: "--boundary--\r\n" alone is 14 bytes with index 0 and no next
                    // boundary, so bufferNextIndex = max(0, 14 - 9) = 5 and partLen 5 fails the
                    // check below; the end-marker test after the loop then clears it.
                    int bufferNextIndex = nextIndex != -1 ? nextIndex : Math.Max(index, fullBuffer.Count - boundaryBytes.Length + 1);
                    int partLen = bufferNextIndex - index;

                    // A part no longer than the boundary itself has no headers yet.
                    if (partLen <= boundaryBytes.Length)
                    {
                        break;
                    }

                    var partBytes = fullBuffer.GetRange(index, partLen).ToArray();

                    // false means the headers are incomplete, a text part has no closing boundary
                    // yet, or the type is unknown; the loop stops and the bytes stay for a later
                    // pass.
                    if (!ParsePart(partBytes, nextIndex != -1))
                        break;

                    // Removes any bytes in front of index along with the part. Without a next
                    // boundary this is bufferNextIndex, which for an audio part leaves the
                    // held-back tail for audio mode.
                    int removeLength = nextIndex != -1 ? nextIndex : bufferNextIndex;
                    
                    // Only remove up to what we actually have in the buffer
                    if (removeLength > 0 && removeLength <= fullBuffer.Count)
                    {
                        fullBuffer.RemoveRange(0, removeLength);
                    }
                }
                
                // Handle end of stream marker
                if (fullBuffer.Count > 0 && !isInAudioBoundary)
                {
                    // Only a buffer holding exactly the closing marker is cleared; any other
                    // leftover is kept.
                    byte[] tempBytes = fullBuffer.ToArray();
                    string tempString = Encoding.UTF8.GetString(tempBytes, 0, fullBuffer.Count);
                    if (tempString == "--boundary--\r\n")
                    {
                        UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] Received end boundary marker. Clearing buffer.");
                        fullBuffer.Clear();
                    }
                }
            }
            
            /// <summary>
            /// Handles one part and returns true when it was used and may be removed, false to keep
            /// it for another pass. Outside audio mode the part begins with the boundary line, so
            /// headerStr includes it, and the Contains checks still find the header lines. Text
            /// parts need nextBoundaryExist because their content may still be partial; audio parts
            /// do not, since later bytes are taken in audio mode.
            /// </summary>
            private bool ParsePart(byte[] part, bool nextBoundaryExist)
            {
                // If we're inside audio boundary, just append audio data
                if (isInAudioBoundary)
                {
                    // In audio mode every byte handed in is audio; this branch is reached from
                    // ProcessBuffer's audio path.
                    if (part.Length > 0)
                    {
                        FeedPCM16Bytes(part);
                    }
                    return true;
                }
                
                int pos = 0;

                // Headers end at the first blank line; without one the part stays in the buffer.
                byte[] delim = Encoding.UTF8.GetBytes("\r\n\r\n");
                int headerEnd = IndexOf(part, delim, pos);
                if (headerEnd == -1)
                {
                    return false;
                }

                string headerStr = Encoding.UTF8.GetString(part, pos, headerEnd - pos);
                int contentStart = headerEnd + delim.Length;

                // When the next boundary is present the content runs up to it and so ends with the
                // CRLF in front of it; the text branches trim that, and FeedPCM16Bytes drops it on
                // flush.
                byte[] contentBytes = new byte[part.Length - contentStart];
                if (contentBytes.Length > 0)
                    Array.Copy(part, contentStart, contentBytes, 0, contentBytes.Length);

                // Example: content "What time is it?\r\n" gives question "What time is it?". This
                // branch only sets Question and switches the UI to Responding; no chat text is
                // created here.
                if (headerStr.Contains("X-Stream-Type: transcription"))
                {
                    if (!nextBoundaryExist)
                        return false;
                    
                    string questionText = Encoding.UTF8.GetString(contentBytes).TrimEnd('\r', '\n');

                    question = questionText;
                    UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] question={question.Length}");
                    
                    // Queue UI updates to main thread
                    EnqueueMainThreadAction(() => {
                        // Runs later, on the main thread.
                        CommonComponent.EventBus.TriggerEvent<VRMeeting.UI.Event.SetAiNpcUiStatusEvent>(new VRMeeting.UI.Event.SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));
                    });

                    return true;
                }
                else if (headerStr.Contains("X-Stream-Type: llm_response"))
                {
                    // Needs the next boundary for the same reason as transcription: without it the
                    // chunk could be cut short.
                    if (!nextBoundaryExist)
                        return false;
                    
                    string chunk = Encoding.UTF8.GetString(contentBytes).TrimEnd('\r', '\n');

                    // oldLength 0 means this chunk is the first text of the answer.
                    int oldLength = answer.Length;
                    int newLength = chunk.Length;
                    answer += chunk;

                    if (newLength > 0)
                    {
                        // The closure gets fixed copies because answer keeps growing on the worker
                        // thread before the action runs. Example: chunks "Hel" then "lo" enqueue
                        // create("Hel") and then append("lo").
                        int answerLengthCopy = oldLength;
                        string answerCopy = answer;
                        string responseChunkCopy = chunk;
                        EnqueueMainThreadAction(() => {
                            if (answerLengthCopy == 0)
                            {
                                CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.CreateAiNpcChatTextEvent(answerCopy));
                                return;
                            }
                            else
                            {
                                CommonComponent.EventBus.TriggerEvent<VRMeeting.UI.Event.AppendLatestAiNpcChatTextEvent>(new VRMeeting.UI.Event.AppendLatestAiNpcChatTextEvent(responseChunkCopy));
                            }
                        });
                    }

                    return true;
                }
                else if (headerStr.Contains("X-Stream-Type: text_to_speech") &&
                         headerStr.Contains("Content-Type: audio/wav"))
                {
                    // Feed the initial content bytes
                    if (contentBytes.Length > 0)
                    {
                        // The bytes after this part's headers that have already arrived open the
                        // audio stream.
                        FeedPCM16Bytes(contentBytes);
                    }
                    // From here ProcessBuffer treats everything up to the next boundary as audio;
                    // the mode ends when that boundary is found.
                    isInAudioBoundary = true;
                    if (clipStartStopwatch == null)
                    {
                        clipStartStopwatch = Stopwatch.StartNew();
                    }

                    // we do not check the closing boundary, because content is almost similar with none audio chunk data
                    return true;
                }
                else
                {
                    UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] Unknown stream type in header: {headerStr}");
                    // Returns false, so ProcessBuffer stops and the part stays in fullBuffer.
                    return false;
                }
            }
            
            /// <summary>
            /// Forward byte search returning the first match at or after start, or -1. Example: a
            /// 15-byte buffer and the 10-byte boundary give maxIndex 5, so only starts 0 to 5 are
            /// tried and start 6 returns -1 at once.
            /// </summary>
            private int IndexOf(byte[] buffer, byte[] pattern, int start)
            {
                // Validation checks
                if (pattern.Length == 0 || buffer.Length == 0 || start < 0 || start >= buffer.Length)
                {
                    return -1;
                }
                    
                int maxIndex = buffer.Length - pattern.Length;
                if (start > maxIndex)
                {
                    return -1;
                }
                
                for (int i = start; i <= maxIndex; i++)
                {
                    bool ok = true;
                    for (int j = 0; j < pattern.Length; j++)
                    {
                        // Additional safety check before accessing buffer[i + j]
                        if (i + j >= buffer.Length)
                        {
                            ok = false;
                            break;
                        }
                        
                        if (buffer[i + j] != pattern[j])
                        {
                            ok = false;
                            break;
                        }
                    }
                    if (ok)
                    {
                        return i;
                    }
                }
                
                return -1;
            }

            /// <summary>
            /// Queues audio bytes and decides whether to release a batch to the main thread.
            /// Without forceFlush a batch goes out only when at least FIRST_AUDIO_DURATION seconds
            /// are queued (counting 48000 bytes per second), when clipStartStopwatch has run a full
            /// second if no clip exists yet, and when released audio is at most 0.05 s ahead of
            /// that stopwatch. With forceFlush the whole queue goes out. The first batch of a part
            /// is parsed by WaveFile.ParseWAV; later batches are read as raw 16-bit samples.
            /// </summary>
            private void FeedPCM16Bytes(byte[] pcmBytes, bool forceFlush = false)
            {
                byte[] pcmBytesTrim = new byte[0];
                lock (bufferLock)
                {
                    int preCount = audioByteBuffer.Count;

                    foreach (var b in pcmBytes)
                    {
                        audioByteBuffer.Enqueue(b);
                    }

                    // fallback to limit max bytes to use
                    float targetSecond = FIRST_AUDIO_DURATION;

                    // A forced flush with no clip skips the pacing checks, and every other call
                    // goes through them; for a forced flush the targetSecond worked out here is
                    // replaced below.
                    if (audioClip != null || !forceFlush)
                    {
                        // prevent first audio clip too small to replaying audio and cause gab
                        if (audioClip == null && clipStartStopwatch != null)
                        {
                            // The bytes were already queued above, so returning early only delays
                            // their release.
                            var clipTimeElapsed =  clipStartStopwatch.Elapsed.TotalSeconds;
                            if (clipTimeElapsed < 1)
                            {
                                return;
                            }
                        }
                        
                        // not force flash, wait if next will be flash
                        if (!forceFlush && totalTime != 0 && clipStartStopwatch != null)
                        {
                            // Example: totalTime 62.5 with 10 s elapsed gives diff 52.5, so the
                            // new bytes wait.
                            var diff = totalTime - clipStartStopwatch.Elapsed.TotalSeconds;
                            if (diff > 0.05)
                            {
                                // wait next trigger
                                return;
                            }
                        }
                        
                        // Example: 2,900,000 queued bytes give 60.41 s, floored to 60.4, so
                        // maxBytes is 2,899,200 and 800 bytes stay queued. 1,000,000 bytes give
                        // 20.8, raised to 60, so maxBytes 2,880,000 exceeds the queue and nothing
                        // is released.
                        targetSecond = audioByteBuffer.Count / 48000f;
                        targetSecond = Mathf.Floor(targetSecond * 10f) / 10f;

                        if (targetSecond < FIRST_AUDIO_DURATION)
                        {
                            targetSecond = FIRST_AUDIO_DURATION;
                        }
                    }

                    // Calculate how many bytes we need
                    int maxBytes = (int)(48000 * targetSecond);
                    // Rounded down to an even count so no 16-bit sample is split.
                    maxBytes = maxBytes % 2 == 0 ? maxBytes : maxBytes - 1;

                    // Releases the whole queue, and targetSecond becomes its real length: e.g.
                    // 9602 bytes ending in CRLF give about 0.2 s and 9600 released bytes.
                    if (forceFlush)
                    {
                        targetSecond = audioByteBuffer.Count / 48000f;
                        int bytesToDequeue = audioByteBuffer.Count;
                        byte[] cr = new byte[2];
                        var audioBytesArray = audioByteBuffer.ToArray();
                        // Reads the last two bytes to drop a trailing CRLF that belongs to the
                        // multipart framing rather than the audio, when two bytes are queued.
                        if (audioBytesArray.Length >= 2)
                        {
                            cr[0] = audioBytesArray[audioBytesArray.Length - 2];
                            cr[1] = audioBytesArray[audioBytesArray.Length - 1];
                        }

                        // cr stays zero when fewer than two bytes are queued, so nothing is
                        // trimmed then.
                        if (cr[0] == '\r' && cr[1] == '\n')
                        {
                            bytesToDequeue -= 2;
                        }

                        pcmBytesTrim = new byte[bytesToDequeue];
                        for (int i = 0; i < bytesToDequeue; i++)
                        {
                            pcmBytesTrim[i] = audioByteBuffer.Dequeue();
                        }

                        // Drops the CRLF left in the queue when it was trimmed.
                        audioByteBuffer.Clear();
                    }
                    // Check if we have enough bytes
                    else if (audioByteBuffer.Count >= maxBytes)
                    {
                        // Takes exactly maxBytes from the front; the rest waits for a later call.
                        int bytesToDequeue = maxBytes;
                        pcmBytesTrim = new byte[bytesToDequeue];
                        for (int i = 0; i < bytesToDequeue; i++)
                        {
                            pcmBytesTrim[i] = audioByteBuffer.Dequeue();
                        }
                    }
                    
                    // total spec not include timer, so that OK
                    int postCount = audioByteBuffer.Count;

                    if (pcmBytesTrim.Length > 0)
                    {
                        // Only released audio counts toward totalTime, which the pacing check
                        // compares with the clock.
                        totalTime += targetSecond;
                        UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] FeedPCM16Bytes pcmBytesLength={pcmBytes.Length} pcmBytesTrimLength={pcmBytesTrim.Length} audioByteBuffer={preCount}->{postCount} timeDiff={clipStartStopwatch?.Elapsed.TotalSeconds ?? 0d} timeCount={totalTime} targetSecond={targetSecond} forceFlush={forceFlush}");
                    }
                }

                if (pcmBytesTrim.Length == 0)
                    return;
                
                byte[] pcmBytesTrimCopy = new byte[pcmBytesTrim.Length];
                Array.Copy(pcmBytesTrim, pcmBytesTrimCopy, pcmBytesTrim.Length);
                
                bool forceFlushCopy = forceFlush;
                EnqueueMainThreadAction(() =>
                {
                    // Checked when the action runs on the main thread, so it sees the clip left by
                    // earlier actions.
                    if (audioClip == null)
                    {
                        // The first batch of a part is parsed into the clip, and its bytes are
                        // saved as received.
                        audioClip = VRPrototype.VoiceRecognition.Utilities.WaveFile.ParseWAV("chatAudio", pcmBytesTrimCopy);
                        CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.SaveAudioResponseEvent>(new VRMeeting.Events.Assistant.SaveAudioResponseEvent(pcmBytesTrimCopy));
                        if (clipStartStopwatch == null)
                        {
                            clipStartStopwatch = Stopwatch.StartNew();
                        }

                        totalTime = 1f;
                    }
                    else
                    {
                        float[] audioFloats = PCM16ToFloatArray(pcmBytesTrimCopy);
                        // Later batches reuse the first clip's channels and frequency and are
                        // re-encoded as 16-bit WAV before being saved.
                        var duplicateClip = AudioClip.Create("DuplicateClip", audioFloats.Length, audioClip.channels, audioClip.frequency, false);
                        duplicateClip.SetData(audioFloats, 0);
                        CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.SaveAudioResponseEvent>(new VRMeeting.Events.Assistant.SaveAudioResponseEvent(VRPrototype.VoiceRecognition.Utilities.WaveFile.CreateWAV(duplicateClip, 16)));
                    }
                    
                    if (forceFlushCopy)
                    {
                        // After a forced flush the next audio part starts a new clip.
                        audioClip = null;
                    }
                });
            }

            /// <summary>
            /// Each pair of bytes becomes one short in the machine's byte order, divided by 32768
            /// to give -1 to just under 1; an odd trailing byte is ignored.
            /// </summary>
            private float[] PCM16ToFloatArray(byte[] bytes)
            {
                int sampleCount = bytes.Length / 2;
                float[] result = new float[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                {
                    short sample = BitConverter.ToInt16(bytes, i * 2);
                    result[i] = sample / 32768f;
                }

                return result;
            }
        }
        #endregion

        /// <summary>
        /// Sets the sample ring size and picks the stage or normal endpoints before both go through
        /// ToServerUrl.
        /// </summary>
        private void Awake()
        {
            m_BufferSize = m_BufferSeconds * m_AudioRate;

            if (PDSSettingsUtils.ForceStageServerLocationConfig)
            {
                apiUrl = "https://assistant-stage.example/api/ai-npc/v1/chat/completions";
                apiStreamUrl = "https://assistant-stage.example/api/ai-npc/v3/chat/completions/stream";
            }
            apiUrl = VrMeetingWebServiceHelper.ToServerUrl(apiUrl);
            apiStreamUrl = VrMeetingWebServiceHelper.ToServerUrl(apiStreamUrl);
        }

        /// <summary>
        /// The stopped-speaking subscription exists only while the component is enabled; OnDisable
        /// removes it.
        /// </summary>
        private void OnEnable()
        {
            CommonComponent.EventBus.StartListeningEvent<VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerStoppedSpeakingEvent>(OnLocalPlayerStoppedSpeaking);
        }

        private void OnDisable()
        {
            CommonComponent.EventBus.StopListeningEvent<VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerStoppedSpeakingEvent>(OnLocalPlayerStoppedSpeaking);
        }

        /// <summary>
        /// When the user stops speaking, the audio gathered for the question is sent, while this is the current solution.
        /// </summary>
        private void OnLocalPlayerStoppedSpeaking(VRMeeting.Events.VoiceChat.VoiceChatLocalPlayerStoppedSpeakingEvent inEvent)
        {
            // Other controllers may receive the same event; only the one AssistantManager reports
            // as current sends a request.
            if (AssistantManager.instance.GetCurrentAssistantController() != this)
                return;
            audioDataCount = inEvent.packetCount;
            // ProcessMessage receives the same id that is stored in listCoroutine.
            CoroutineInfo coUtineInfo = new CoroutineInfo(coroutineId, StartCoroutine(ProcessMessage(coroutineId)));
            listCoroutine.Add(coUtineInfo);
            coroutineId++;
        }

        /// <summary>
        /// _audioFloatQueue exists only from here on.
        /// </summary>
        private void Start()
        {
            _audioFloatQueue = new Queue<float[]>();
        }

        private void OnDestroy()
        {
            base.StopAllCoroutines();
        }
        #region IAssistantController
        internal override void Init()
        {
            isInit = true;
        }

        /// <summary>
        /// Each call reads the microphone samples recorded since the previous call; see
        /// CaptureAudioToBufferList.
        /// </summary>
        internal override void StartConversation(AudioClip mic, int micPos, bool isFirstGetAudio)
        {
            base.StartCoroutine(CaptureAudioToBufferList(mic, micPos, isFirstGetAudio));
        }

        /// <summary>
        /// true clears any pending question and starts speech-to-text in the preferred language
        /// with this controller's two callbacks; false stops it.
        /// </summary>
        internal override void SessionConnect(bool isConnect)
        {
            UnityEngine.Debug.Log(string.Format("[{0}][SessionConnect][Entry] isConnect={1}", TAG, isConnect));
            if (isConnect)
            {
                mQuestion = "";

                string preferedLanguage = VRMeetingDataManager.instance ? VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.preferedLanguage : "en-US";
                // Settings hold tags like "en-US" while LanguageCode names use an underscore, so
                // "en-US" becomes "en_US" and is compared with each enum name.
                preferedLanguage = preferedLanguage.Replace("-", "_");

                VRPrototype.VoiceRecognition.Definitions.LanguageCode languageCode = VRPrototype.VoiceRecognition.Definitions.LanguageCode.en_US;

                // Falls back to en_US when no enum name matches.
                foreach(VRPrototype.VoiceRecognition.Definitions.LanguageCode code in Enum.GetValues(typeof(VRPrototype.VoiceRecognition.Definitions.LanguageCode)))
                {
                    if(preferedLanguage == code.ToString())
                    {
                        languageCode = code;
                        break;
                    }
                }

                UnityEngine.Debug.Log("[AssistantController] LocalStartSpeechToTextEventEx");

                // Recognition results and status updates come back through OnSpeechToTextRecognize
                // and OnSpeechToTextProcessingNotify.
                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.SpeechToText.LocalStartSpeechToTextEventEx(OnSpeechToTextRecognize, OnSpeechToTextProcessingNotify, languageCode));
            }
            else
            {
                UnityEngine.Debug.Log("[AssistantController] LocalStopSpeechToTextEvent");

                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.SpeechToText.LocalStopSpeechToTextEvent());
            }
            UnityEngine.Debug.Log("[AssistantController][SessionConnect][Leave]");
        }

        /// <summary>
        /// Interim and final results are handled alike: the first alternative's non-empty text
        /// replaces mQuestion, and an empty result leaves it unchanged. The request itself is
        /// started from OnSpeechToTextProcessingNotify.
        /// </summary>
        public void OnSpeechToTextRecognize(VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextRecognizeResult inEvent)
        {
            UnityEngine.Debug.Log("[AssistantController][OnSpeechToTextRecognize][Enter]");
            if (inEvent.alternatives != null && inEvent.alternatives.Length > 0)
            {
                UnityEngine.Debug.Log(string.Format("[{0}][OnSpeechToTextRecognize] final:{1}, isEmpty={2}", TAG, inEvent.final, string.IsNullOrEmpty(inEvent.alternatives[0].text)));
            }
            //For Google: there should be only has one result when inEvent.final = true;    ( |results[i].alternatives[j].confidence| > 0.0 )
            if (inEvent.final)
            {
                UnityEngine.Debug.Log("[AssistantController][OnSpeechToTextRecognize] Has final result, update to UI");
                if (inEvent.alternatives != null && inEvent.alternatives.Length > 0 && !string.IsNullOrEmpty(inEvent.alternatives[0].text))
                {
                    mQuestion = inEvent.alternatives[0].text;

                    UnityEngine.Debug.Log(string.Format("[{0}][OnSpeechToTextRecognize] isEmpty={1}", TAG, string.IsNullOrEmpty(mQuestion)));
                }
            }
            else
            {
                UnityEngine.Debug.Log("[AssistantController][OnSpeechToTextRecognize] No final result, check has text return or not");
                if (inEvent.alternatives != null && inEvent.alternatives.Length > 0 && !string.IsNullOrEmpty(inEvent.alternatives[0].text))
                {
                    mQuestion = inEvent.alternatives[0].text;

                    UnityEngine.Debug.Log(string.Format("[{0}][OnSpeechToTextRecognize] isEmpty={1}", TAG, string.IsNullOrEmpty(mQuestion)));
                }
            }
            UnityEngine.Debug.Log("[AssistantController][OnSpeechToTextRecognize][Leave]");
        }

        /// <summary>
        /// Sends a text request only once recognition reports final success and a non-empty
        /// question is stored.
        /// </summary>
        public void OnSpeechToTextProcessingNotify(VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextHandlerProcessingResponse inEvent)
        {
            UnityEngine.Debug.Log(string.Format("[{0}][OnSpeechToTextProcessingNotify] notify:{1} isEmpty={2}", TAG, inEvent.reason, string.IsNullOrEmpty(mQuestion)));
            //For Google: reason should be in RecognizingResult and has text
            if ((inEvent.reason == VRPrototype.VoiceRecognition.SpeechToTextService.SpeechToTextHandlerProcessingStatus.RecognizingFinalAndSuccess) && !string.IsNullOrEmpty(mQuestion))
            {
                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(true));

                CoroutineInfo coUtineInfo = new CoroutineInfo(coroutineId, StartCoroutine(GetChatAnswerText(coroutineId, true)));
                listCoroutine.Add(coUtineInfo);
                coroutineId++;
            }
        }

        /// <summary>
        /// Stops coroutines only; history, ids and HTTP tokens are left as they are.
        /// </summary>
        internal override void Clear()
        {
            base.StopAllCoroutines();
        }

        #endregion

        #region Function

        // Capture audio to buffer list in real-time
        private IEnumerator CaptureAudioToBufferList(AudioClip mic, int micPos, bool isFirstGetAudio)
        {
            if (channels == -1)
            {
                channels = mic.channels;
            }

            if (frequency == -1)
            {
                frequency = mic.frequency;
            }

            // The first call of a session empties prev_answer and only records the position; last
            // and current are then equal, so the check below returns.
            if (isFirstGetAudio)
            {
                prev_answer = ""; // Reset AI conversation context for new session
                currentMicPosition = micPos;
                lastMicPosition = micPos;
            }
            else
            {
                // The previous position becomes the start of this read, folded by m_BufferSize:
                // with m_BufferSize 160000, a position of 160000 becomes 0.
                lastMicPosition = currentMicPosition % m_BufferSize;
                currentMicPosition = micPos;
            }

            // No new samples since the last call.
            if (currentMicPosition == lastMicPosition)
            {
                UnityEngine.Debug.Log("[AssistantController][StartConversation] currentMicPosition <= lastMicPosition");
                yield break;
            }

            // A clip whose channels or rate differ from the first one is skipped, so the combined
            // WAV keeps one format.
            if (channels != mic.channels || frequency != mic.frequency)
            {
                UnityEngine.Debug.Log("[AssistantController][StartConversation] channels or frequency changed.");
                yield break;
            }

            if (isPrivateStartTalk)
            {
                int length = 0;

                if (currentMicPosition > lastMicPosition)
                {
                    length = currentMicPosition - lastMicPosition;
                }
                else
                {
                    // Wrap-around of the looping clip: with 160000 samples, last 159000 and
                    // current 1000 give 1000 + 1000 = 2000 samples, read from 159000.
                    length = currentMicPosition + (mic.samples - lastMicPosition);
                }

                float[] buffer = new float[length];

                if (!mic.GetData(buffer, lastMicPosition))
                {
                    UnityEngine.Debug.LogError("[AssistantController][StartConversation] mic can't GetData().");
                    yield break;
                }

                if (buffer == null)
                {
                    UnityEngine.Debug.LogError("[AssistantController][StartConversation] buffer is null");
                    yield break;
                }

                _audioFloatQueue.Enqueue(buffer);
            }
        }

        /// <summary>
        /// Runs when the local player stops speaking: rejects short utterances under VAD, combines
        /// the queued samples into WAV bytes and hands over to GetChatAnswerText with the same id.
        /// Each early exit removes the id from listCoroutine and clears the waiting status.
        /// </summary>
        private IEnumerator ProcessMessage(int coroutineID)
        {
            UnityEngine.Debug.Log("[AssistantController][ProcessMessage][Entry]");
            UnityEngine.Debug.Log(string.Format("[{0}][ProcessMessage]  coroutineID: {1}", TAG, coroutineID));

            audioBinaryData = null;

            UnityEngine.Debug.Log(string.Format("[{0}][ProcessMessage] audioDataCount.Count: {1}", TAG, audioDataCount));
            if (CommonComponent.VoiceChatManager.instance.IsSupportVadFeature())
            {
                // Five packets or fewer count as too short, and the queued samples are discarded
                // with it.
                if (audioDataCount <= 5)
                {
                    _audioFloatQueue.Clear();

                    listCoroutine.RemoveAll(x => x.Id == coroutineID);

                    CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                    yield break;
                }
            }

            // The queue is cleared right after combining, so one request carries one utterance's
            // samples.
            audioBinaryData = CombineAudioFloatQueue(_audioFloatQueue, channels, frequency);

            _audioFloatQueue.Clear();

            if (audioBinaryData == null)
            {
                UnityEngine.Debug.Log("[AssistantController][StartConversation] audioBinaryData == null");

                listCoroutine.RemoveAll(x => x.Id == coroutineID);

                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                yield break;
            }

            yield return GetChatAnswerText(coroutineID);
        }

        /// <summary>
        /// Joins the chunks in queue order into one float array, wraps it in an AudioClip with the
        /// given channels and rate, and encodes it as 16-bit WAV. Returns null when the queue holds
        /// no samples. Example: chunks of 2000 and 3000 samples give one 5000-sample clip.
        /// </summary>
        private byte[] CombineAudioFloatQueue(Queue<float[]> audioFloatQueue, int channels, int frequency)
        {
            // Get total sample length
            int totalSampleLength = 0;
            foreach (float[] sampleBuffer in audioFloatQueue)
            {
                totalSampleLength += sampleBuffer.Length;
            }

            if (totalSampleLength == 0)
            {
                UnityEngine.Debug.Log("[AssistantController][CombineAudioFloatQueue] totalSampleLength == 0");
                UnityEngine.Debug.Log(string.Format("[AssistantController][ProcessMessage] totalSampleLength == 0"));
                return null;
            }

            int offset = 0;

            float[] totalSample = new float[totalSampleLength];
            foreach (float[] sampleBuffer in audioFloatQueue)
            {
                sampleBuffer.CopyTo(totalSample, offset);
                offset += sampleBuffer.Length;
            }

            UnityEngine.Debug.Log(string.Format("[AssistantController][ProcessMessage] CombineAudioFloatQueue create MergedClip"));

            // totalSample.Length is passed as the clip's sample count.
            AudioClip audioClip = AudioClip.Create("MergedClip", totalSample.Length, channels, frequency, false);
            audioClip.SetData(totalSample, 0);

            return VRPrototype.VoiceRecognition.Utilities.WaveFile.CreateWAV(audioClip, 16);
        }
        #endregion

        /// <summary>
        /// Builds and sends one request. For text it sends mQuestion as text/plain and shows it as
        /// a user chat message; otherwise it base64-encodes audioBinaryData as audio/wav. The body
        /// also carries the NPC id, the trimmed history and the preferred language. It marks the id
        /// as not yet answered, sets the UI to Processing, then runs the streaming or the
        /// single-reply path.
        /// </summary>
        private IEnumerator GetChatAnswerText(int coroutineID, bool isText = false)
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();

            // Set to false first so the response handlers can tell this id has not been answered
            // yet.
            getResponseDictionary[coroutineID] = false;

            if (!isText)
            {
                if (audioBinaryData == null || audioBinaryData.Length == 0)
                {
                    UnityEngine.Debug.Log("[AssistantController][SendMessage] audioBinaryData == null or audioBinaryData.Length == 0");

                    listCoroutine.RemoveAll(x => x.Id == coroutineID);

                    CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                    yield break;
                }
            }

            // Trimmed before the history is copied into the request below.
            TrimHistoryList();

            string tempNpcId = (null != AssistantManager.instance.CurrentAssistantNpcSetting) ? AssistantManager.instance.CurrentAssistantNpcSetting.NpcId : "";
            
            // An empty NPC id is only logged; the request is still sent.
            if (string.IsNullOrEmpty(tempNpcId))
            {
                UnityEngine.Debug.LogError("[AssistantController][SendMessage] tempNpcId is null or empty");
            }

            // The anonymous object reads mQuestion here, so clearing mQuestion below does not
            // change the body.
            var requestData = new
            {
                npcId = tempNpcId,
                chatInput = new { inputData = isText ? mQuestion : Convert.ToBase64String(audioBinaryData), inputType = isText ? "text/plain" : "audio/wav" },
                history = mHistoryList.ToArray(),
                chatOutput = new { language = (VRMeetingDataManager.instance ? VRMeetingDataManager.instance.PersonalSavedData.CurrentData.setting.preferedLanguage : "en-US"), outputType = "audio/wav" }
            };

            UnityEngine.Debug.Log("[AssistantController][GetChatAnswerText] RequestData prepared, try to send request");

            if (isText)
            {
                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Assistant.CreateNewMessageEvent());
                CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.CreateUserChatTextEvent(mQuestion));
            }
                
            mQuestion = "";
            string rawData = Newtonsoft.Json.JsonConvert.SerializeObject(requestData, Newtonsoft.Json.Formatting.Indented);

            // sync ui status
            CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.SetAiNpcUiStatusEvent(AiSolutionStatus.Processing));

            // The nested coroutine is yielded, so this coroutine ends when streaming ends.
            if (isStream)
            {
                // Use HttpClient for better streaming performance
                yield return ProcessStreamingWithHttpClient(coroutineID, rawData);
            }
            else
            {
                // Original implementation with UnityWebRequest
                using (UnityEngine.Networking.UnityWebRequest req = new UnityEngine.Networking.UnityWebRequest(apiUrl, "POST"))
                {
                    if (!string.IsNullOrEmpty(rawData))
                    {
                        byte[] rawBuffer = (new System.Text.UTF8Encoding()).GetBytes(rawData);
                        req.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(rawBuffer);
                        req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();

                        req.SetRequestHeader("Content-Type", "application/json");
                        req.SetRequestHeader("accept", "application/json");

                        // Both paths send the same access token header.
                        var accessToken = CommonComponent.SocialManager.instance.GetAccessToken();
                        req.SetRequestHeader("AuthKey", accessToken);
                        if (PDSSettingsUtils.ForceStageServerLocationConfig)
                        {
                            req.SetRequestHeader("User-Agent", "VRSDET");
                        }

                        yield return req.SendWebRequest();
                        UnityEngine.Debug.Log("[AssistantController][GetChatAnswerText] web request returned : " + req.result.ToString());

                        if (req.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                        {
                            // Switch status to Responding
                            CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.SetAiNpcUiStatusEvent(AiSolutionStatus.Responding));

                            // Only the first response for this id stops older requests and clears
                            // the waiting state.
                            if (getResponseDictionary.ContainsKey(coroutineID) && getResponseDictionary[coroutineID] == false)
                            {
                                StopPreviousCoroutines(coroutineID);

                                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                                CommonComponent.EventBus.TriggerEvent(new VRMeeting.Events.Assistant.CreateNewMessageEvent());

                                getResponseDictionary[coroutineID] = true;
                            }

                            try
                            {
                                JSONNode jBody = JSON.Parse(req.downloadHandler.text);
                                var outputData = jBody["data"]["chatOutput"]["outputData"].Value;

                                // get history data
                                int count = jBody["data"]["history"].AsArray.Count;
                                // The reply's history array is read as ending with the user
                                // question followed by the assistant answer; those two are
                                // appended to the local history.
                                var historyUserQuestion = jBody["data"]["history"][count - 2]["content"].Value;
                                var historyGPTAnswer = jBody["data"]["history"][count - 1]["content"].Value;
                                mHistoryList.Add(new { content = historyUserQuestion, role = "user" });
                                mHistoryList.Add(new { content = historyGPTAnswer, role = "assistant" });

                                // insert audio data
                                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.SaveAudioResponseEvent>(new VRMeeting.Events.Assistant.SaveAudioResponseEvent(System.Convert.FromBase64String(outputData)));

                                // Update chatMessage

                                CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.CreateAiNpcChatTextEvent(historyGPTAnswer));
                            }
                            catch (System.Exception e)
                            {
                                UnityEngine.Debug.Log("[AssistantController][GetChatAnswerText] Parse data failed, raw data : " + req.downloadHandler.text + ", exception : " + e.Message);
                            }
                            finally
                            {
                                // The UI returns to Listening whether parsing succeeded or not.
                                CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.SetAiNpcUiStatusEvent(AiSolutionStatus.Listening));
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("[AssistantController][GetChatAnswerText] Error:" + req.error);

                            // This one error string skips the error events and leaves the id in
                            // listCoroutine.
                            if (req.error != "Unable to write data")
                            {
                                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.ErrorResponseEvent>(new VRMeeting.Events.Assistant.ErrorResponseEvent());

                                listCoroutine.RemoveAll(x => x.Id == coroutineID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams one request. It registers a CancellationTokenSource under the id, cancelling any
        /// earlier one for that id, starts the HTTP work on a thread-pool task and polls every 0.1
        /// s, running queued UI and audio actions on the main thread. When the task ends it reports
        /// a failure or, if not cancelled, sets Listening, stores the question and answer and marks
        /// the id answered; a cancelled request does neither.
        /// </summary>
        private IEnumerator ProcessStreamingWithHttpClient(int coroutineID, string jsonStr)
        {
            UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] Starting streaming request with HttpClient for coroutineID: {coroutineID}");

            if (httpClientCancellationTokens.ContainsKey(coroutineID))
            {
                httpClientCancellationTokens[coroutineID].Cancel();
            }

            var cancellationTokenSource = new CancellationTokenSource();
            httpClientCancellationTokens[coroutineID] = cancellationTokenSource;

            // The polling loop sits inside the using block, so the client is disposed only after
            // the task has set requestCompleted.
            using (var httpClient = new HttpClient())
            {
                // Thirty minutes replaces HttpClient's default timeout of 100 seconds.
                httpClient.Timeout = TimeSpan.FromMinutes(30);

                httpClient.DefaultRequestHeaders.Add("accept", "application/json");
                
                var accessToken = CommonComponent.SocialManager.instance.GetAccessToken();
                httpClient.DefaultRequestHeaders.Add("AuthKey", accessToken);
                if (PDSSettingsUtils.ForceStageServerLocationConfig)
                {
                    httpClient.DefaultRequestHeaders.Add("User-Agent", "VRSDET");
                }

                var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");
                
                // Start streaming request using Task.Run
                bool requestCompleted = false;
                string question = "";
                string answer = "";
                Exception httpException = null;
                HttpClientStreamHandler streamHandler = null;
                
                // The task is not awaited; requestCompleted, streamHandler, question, answer and
                // httpException carry its results to the loop below.
                Task.Run(async () =>
                {
                    try
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, apiStreamUrl) { Content = content };

                        // ResponseHeadersRead returns once headers arrive, so the body can be read
                        // while the server is still sending it.
                        using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token))
                        {
                            // A non-success status throws and is reported as an error after the
                            // loop.
                            response.EnsureSuccessStatusCode();

                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // Created only after the headers arrive, so the loop below sees
                                // null until then.
                                streamHandler = new HttpClientStreamHandler(coroutineID, mHistoryList);
                                
                                await streamHandler.ProcessStreamAsync(stream, cancellationTokenSource.Token);
                                
                                // Store results from the streaming handler
                                question = streamHandler.Question;
                                answer = streamHandler.Answer;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception after cancellation is not treated as an error, so a
                        // cancelled request ends quietly.
                        if (!cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            httpException = e;
                            UnityEngine.Debug.LogError($"[AssistantController][ProcessStreamingWithHttpClient] HttpClient error: {e.Message}");
                        }
                    }
                    finally
                    {
                        // Set in finally so the polling loop ends on success, failure and
                        // cancellation alike.
                        requestCompleted = true;
                    }
                });

                // Main thread polling loop for UI updates
                while (!requestCompleted)
                {
                    // Process UI updates from streaming handler
                    if (streamHandler != null)
                    {
                        // Actions run while the lock is held, so the worker cannot enqueue until
                        // this batch is done.
                        lock (streamHandler.MainThreadActions)
                        {
                            while (streamHandler.MainThreadActions.Count > 0)
                            {
                                var action = streamHandler.MainThreadActions.Dequeue();
                                action?.Invoke();
                            }
                        }
                    }

                    // UI and audio updates can lag by up to this interval.
                    yield return new UnityEngine.WaitForSeconds(0.1f); // Poll every 100ms
                }
                
                // Final processing of any remaining UI updates
                if (streamHandler != null)
                {
                    // Runs actions queued between the last poll and completion.
                    lock (streamHandler.MainThreadActions)
                    {
                        while (streamHandler.MainThreadActions.Count > 0)
                        {
                            var action = streamHandler.MainThreadActions.Dequeue();
                            action?.Invoke();
                        }
                    }
                }
                
                // Handle results on main thread after task completion
                if (httpException != null)
                {
                    UnityEngine.Debug.LogError($"[AssistantController][ProcessStreamingWithHttpClient] Request failed: {httpException.Message}");
                    CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));
                    CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.ErrorResponseEvent>(new VRMeeting.Events.Assistant.ErrorResponseEvent());
                    listCoroutine.RemoveAll(x => x.Id == coroutineID);
                }
                else if (!cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Handle successful completion
                    UnityEngine.Debug.Log($"{GetTimestamp()}[{TAG}][HttpClientStreamHandler] Streaming completed successfully");
                    
                    // Set UI back to Listening state
                    CommonComponent.EventBus.TriggerEvent(new VRMeeting.UI.Event.SetAiNpcUiStatusEvent(AiSolutionStatus.Listening));
                    
                    // Update history list
                    if (!string.IsNullOrEmpty(question) && !string.IsNullOrEmpty(answer))
                    {
                        // The pair is stored only when both the transcription and the answer are
                        // non-empty.
                        mHistoryList.Add(new { content = question, role = "user" });
                        mHistoryList.Add(new { content = answer, role = "assistant" });
                    }
                    
                    // Marks the id answered and stops earlier requests, once the whole stream has
                    // been read.
                    ProcessReceivedData("", coroutineID);
                }
            }

            // ForceDropCurDownloadingData or StopPreviousCoroutines may already have removed this
            // id's token.
            if (httpClientCancellationTokens.ContainsKey(coroutineID))
            {
                httpClientCancellationTokens.Remove(coroutineID);
            }
        }

        /// <summary>
        /// On the first call for an id it stops older requests through StopPreviousCoroutines and
        /// clears the waiting status; later calls only log. An id missing from
        /// getResponseDictionary is logged as an error.
        /// </summary>
        private void ProcessReceivedData(string data, int coroutineID)
        {
            if (getResponseDictionary.ContainsKey(coroutineID))
            {
                UnityEngine.Debug.Log(string.Format("[{0}][ProcessReceivedData] coroutineID:{1} getResponseDictionary[coroutineID]:{2}", TAG, coroutineID.ToString(), getResponseDictionary[coroutineID]));
                if (getResponseDictionary[coroutineID] == false)
                {
                    StopPreviousCoroutines(coroutineID);

                    CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(false));

                    getResponseDictionary[coroutineID] = true;
                }
            }
            else
            {
                UnityEngine.Debug.LogError("[AssistantController][ProcessReceivedData] coroutineID : " + coroutineID.ToString() + " not found in getResponseDictionary.");
            }
        }

        /// <summary>
        /// This will stop all the previous Coroutines before the entered id.
        /// </summary>
        /// <param name="coroutineID"></param>
        private void StopPreviousCoroutines(int coroutineID)
        {
            UnityEngine.Debug.Log(string.Format("[{0}][FinishPreviousCoroutine] Coroutine {1} finished.", TAG, coroutineID));
            // Example: listCoroutine ids [3, 4, 5] and id 5 give index 2, so 3 and 4 are stopped,
            // their tokens cancelled and removed, and the list becomes [5]. An id not in the list
            // changes nothing.
            int index = listCoroutine.FindIndex((coroutineInfo) => coroutineInfo.Id == coroutineID);

            UnityEngine.Debug.Log(string.Format("[{0}][FinishPreviousCoroutine] index: {1}", TAG, index));
            if (index != -1)
            {
                // An entry with a null handle still has its token cancelled.
                for (int i = 0; i < index; i++)
                {
                    var tempCoroutine = listCoroutine[i].Coroutine;

                    if (tempCoroutine != null)
                    {
                        UnityEngine.Debug.Log(string.Format("[{0}][FinishPreviousCoroutine] Stop Coroutine {1}", TAG, listCoroutine[i].Id));
                        base.StopCoroutine(tempCoroutine);
                    }

                    if (httpClientCancellationTokens.ContainsKey(listCoroutine[i].Id))
                    {
                        UnityEngine.Debug.Log(string.Format("[{0}][FinishPreviousCoroutine] Cancel HttpClient Id {1}", TAG, listCoroutine[i].Id));
                        httpClientCancellationTokens[listCoroutine[i].Id].Cancel();
                        httpClientCancellationTokens.Remove(listCoroutine[i].Id);
                    }
                }

                listCoroutine.RemoveRange(0, index);
            }
        }

        /// <summary>
        /// Forwards to ProcessReceivedData with the same arguments.
        /// </summary>
        private void HandleDataReceived(string data, int coroutineID)
        {
            ProcessReceivedData(data, coroutineID);
        }

        /// <summary>
        /// Replaces whatever is queued with this one chunk, so the next ProcessMessage sends
        /// exactly these samples unless VAD rejects the utterance.
        /// </summary>
        public void InsertAudioData(float[] inAudioFloatData)
        {
            _audioFloatQueue.Clear();
            _audioFloatQueue.Enqueue(inAudioFloatData);
        }

        private void TrimHistoryList()
        {
            // Keep history data for 10 Q&A pairs.
            while (mHistoryList.Count > 20)
            {
                // Removes the oldest entries first: with 22 entries, the first user and assistant
                // pair goes.
                mHistoryList.RemoveAt(0);
            }
        }

        

        /// <summary>
        /// Full reset: stops coroutines, empties history, pending requests, response flags and
        /// samples, cancels every HTTP token and restarts ids at 0.
        /// </summary>
        private void DestroyResource()
        {
            base.StopAllCoroutines();
            mHistoryList.Clear();
            listCoroutine.Clear();
            coroutineId = 0;
            _audioFloatQueue.Clear();
            getResponseDictionary.Clear();

            // Cancelling makes each worker task end as cancelled; the coroutines polling them were
            // already stopped above.
            foreach (var cts in httpClientCancellationTokens.Values)
            {
                cts?.Cancel();
            }

            httpClientCancellationTokens.Clear();

            isPrivateStartTalk = false;
            audioDataCount = -1;
        }

        /// <summary>
        /// Empty text is ignored; otherwise the text becomes mQuestion and a text request starts
        /// under a new id, as a final speech result does.
        /// </summary>
        public override void SendTextToAi(string inText)
        {
            UnityEngine.Debug.Log("[InHouseAssistantController][SendTextToAi][Enter]");
            if (!string.IsNullOrEmpty(inText))
            {
                mQuestion = inText;
                CommonComponent.EventBus.TriggerEvent<VRMeeting.Events.Assistant.WaitResponseStatusEvent>(new VRMeeting.Events.Assistant.WaitResponseStatusEvent(true));

                CoroutineInfo coUtineInfo = new CoroutineInfo(coroutineId, StartCoroutine(GetChatAnswerText(coroutineId, true)));
                listCoroutine.Add(coUtineInfo);
                coroutineId++;
            }
            UnityEngine.Debug.Log("[InHouseAssistantController][SendTextToAi][Leave]");
        }
        
        /// <summary>
        /// Clears the history and then everything else through DestroyResource.
        /// </summary>
        public override void ClearHistoryList()
        {
            UnityEngine.Debug.Log("[InHouseAssistantController][ClearHistoryList][Enter]");

            if (null != mHistoryList)   
                mHistoryList.Clear();

            DestroyResource();

            UnityEngine.Debug.Log("[InHouseAssistantController][ClearHistoryList][Leave]");
        }
        
        /// <summary>
        /// Cancels every running HTTP stream, so each such coroutine's task ends as cancelled and
        /// no error, history entry or answered flag is recorded for it; the coroutines stay in
        /// listCoroutine.
        /// </summary>
        public override void ForceDropCurDownloadingData()
        {
            UnityEngine.Debug.Log("[InHouseAssistantController][ForceDropCurDownloadingData][Enter]");

            if (null != httpClientCancellationTokens)
            {
                foreach (var cts in httpClientCancellationTokens.Values)
                {
                    if (null != cts)
                        cts.Cancel();
                }
                httpClientCancellationTokens.Clear();
            }

            UnityEngine.Debug.Log("[InHouseAssistantController][ForceDropCurDownloadingData][Leave]");
        }

        /// <summary>
        /// Same millisecond-fraction format as the handler's GetTimestamp.
        /// </summary>
        private string GetTimestamp()
        {
            return DateTime.Now.ToString(".fff");
        }
    }
}
