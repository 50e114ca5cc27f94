// Stand-in for the AI services the assistant uses (not their code): the assistant stream and chat, the NPC profile
// with its avatar files, speech-to-text and DeepQ. A language model cannot be had: every answer is made from the
// question (StandInSpeech.Reply) and spoken as StandInSpeech audio whose length follows the answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public partial class BackendServer
    {
        const int SpeechRate = 24000;

        void AddAiRoutes()
        {
            routes["/api/ai-npc/v3/chat/completions/stream"] = AssistantStream;
            routes["/api/ai-npc/v1/chat/completions"] = AssistantChat;
            routes["/api/ai-npc/v1/npc/"] = NpcProfile;
            routes["/files/npc/"] = NpcFile;
            routes["/api/speech-to-text"] = SpeechToText;
            routes["/api/deepq/solve"] = DeepQ;
        }

        string NpcName(string npcId) => (string)Data["npcs"][npcId ?? ""]?["name"] ?? "Assistant";

        /// <summary>What the user asked: the text, or what the audio says.</summary>
        static string Question(string input, string inputType) =>
            inputType == "audio/wav" ? StandInSpeech.Decode(StandInSpeech.Samples(Convert.FromBase64String(input))).text : input;

        /// <summary>Multipart parts: the transcription, the answer in a few chunks, then its speech as one WAV.</summary>
        (int, object) AssistantStream(JObject request)
        {
            if (Data["npcs"][(string)request["npcId"] ?? ""] == null) return (404, $"No NPC {request["npcId"]}");
            var question = Question((string)request["chatInput"]["inputData"], (string)request["chatInput"]["inputType"]);
            var answer = StandInSpeech.Reply(question, NpcName((string)request["npcId"]));
            var body = new MemoryStream();
            void Part(string headers, byte[] content)
            {
                var head = Encoding.UTF8.GetBytes($"--boundary\r\n{headers}\r\n\r\n");
                body.Write(head);
                body.Write(content);
                body.Write(Encoding.UTF8.GetBytes("\r\n"));
            }
            Part("X-Stream-Type: transcription", Encoding.UTF8.GetBytes(question));
            var words = answer.Split(' ');
            for (int i = 0; i < words.Length; i += 4) Part("X-Stream-Type: llm_response", Encoding.UTF8.GetBytes(string.Join(" ", words.Skip(i).Take(4)) + (i + 4 < words.Length ? " " : "")));
            Part("X-Stream-Type: text_to_speech\r\nContent-Type: audio/wav", StandInSpeech.EncodeWav(answer, SpeechRate));
            body.Write(Encoding.UTF8.GetBytes("--boundary--\r\n"));
            return (200, body.ToArray());
        }

        /// <summary>The persona chat: the answer's speech, and the history with this question and answer added.</summary>
        (int, object) AssistantChat(JObject request)
        {
            var input = request["inputData"] ?? request["chatInput"];
            var question = Question((string)input["text"] ?? (string)input["inputData"], (string)input["inputType"]);
            var answer = StandInSpeech.Reply(question, NpcName((string)request["npcId"]));
            var history = new JArray((request["history"] as JArray ?? new JArray()).Select(h => h.DeepClone()));
            history.Add(new JObject { ["content"] = question, ["role"] = "user" });
            history.Add(new JObject { ["content"] = answer, ["role"] = "assistant" });
            return (200, new JObject
            {
                ["data"] = new JObject { ["chatOutput"] = new JObject { ["outputData"] = Convert.ToBase64String(StandInSpeech.EncodeWav(answer, SpeechRate)) }, ["history"] = history }
            }.ToString());
        }

        /// <summary>GET /api/ai-npc/v1/npc/{npcId}/basic</summary>
        (int, object) NpcProfile(JObject request)
        {
            var npcId = ((string)request["_path"]).Split('/')[5];
            if (!(Data["npcs"][npcId] is JObject npc)) return (404, $"No NPC {npcId}");
            return (200, new JObject
            {
                ["data"] = new JObject
                {
                    ["roleAvatarId"] = npc["roleAvatarId"], ["name"] = npc["name"], ["roleAvatarType"] = npc["roleAvatarType"],
                    ["avatarData"] = new JObject
                    {
                        ["vrmBinaryDataUrl"] = $"{Url}/files/npc/{npcId}/model.vrm",
                        ["headIconDataUrl"] = npc["headIcon"] == null ? "" : $"{Url}/files/npc/{npcId}/head.png"
                    }
                }
            }.ToString());
        }

        /// <summary>GET /files/npc/{npcId}/model.vrm (a blank placeholder model) or head.png.</summary>
        (int, object) NpcFile(JObject request)
        {
            var parts = ((string)request["_path"]).Split('/');
            var npc = Data["npcs"][parts[3]];
            if (parts[4] == "head.png" && npc?["headIcon"] != null) return (200, Convert.FromBase64String((string)npc["headIcon"]));
            if (parts[4] == "model.vrm" && (bool?)npc?["hasModel"] == true) return (200, Encoding.ASCII.GetBytes("glTF placeholder model of " + npc["name"]));
            return (404, "No such file");
        }

        /// <summary>The text spoken so far in the audio; final once the sentence has ended.</summary>
        (int, object) SpeechToText(JObject request)
        {
            var (text, final) = StandInSpeech.Decode(StandInSpeech.Samples(Convert.FromBase64String((string)request["audio"])));
            var alternatives = text.Length == 0 ? new JArray() : new JArray(new JObject { ["text"] = text });
            return (200, new JObject { ["final"] = final, ["alternatives"] = alternatives }.ToString());
        }

        (int, object) DeepQ(JObject request)
        {
            var question = (string)request["text"] ?? Question((string)request["audio"], "audio/wav");
            var answer = StandInSpeech.Reply(question, "DeepQ");
            return (200, new JObject { ["question"] = question, ["answer"] = answer, ["audio"] = Convert.ToBase64String(StandInSpeech.EncodeWav(answer, 16000)) }.ToString());
        }
    }
}
