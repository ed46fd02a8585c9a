/*
 * Plain data classes for chat replies that Newtonsoft.Json deserializes. Message, OpenAIResponse,
 * Choice and Usage use lowercase property names that match the chat completions JSON fields
 * directly. The Responses API classes use PascalCase properties mapped by JsonProperty attributes.
 * A ResponsesApiResponse holds a list of output items, and each output item holds content items
 * carrying text. ResponsesApiStreamEvent wraps a type, a text delta, a full response or an error
 * for a streamed reply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AiAssistantLite.WpfPages.Models
{
    public class Message
    {
        public string role { get; set; }
        public string content { get; set; }
    }

    /// <summary>
    /// The chat completions reply that ResponsesApiAdapter fills from a Responses API reply.
    /// </summary>
    public class OpenAIResponse
    {
        public string id { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword object serve as the property name, so it binds to the
        /// JSON field "object".
        /// </summary>
        public string @object { get; set; }
        public int created { get; set; }
        public List<Choice> choices { get; set; }
        public Usage usage { get; set; }
    }

    public class Choice
    {
        public int index { get; set; }
        public Message message { get; set; }
        public string finish_reason { get; set; }
    }

    public class Usage
    {
        /// <summary>
        /// Nullable, so a reply that omits a token count leaves null here instead of reporting
        /// zero.
        /// </summary>
        public int? prompt_tokens { get; set; }
        public int? completion_tokens { get; set; }
        public int? total_tokens { get; set; }
    }

    public sealed class ResponsesApiResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("created_at")]
        public long? CreatedAt { get; set; }


        [JsonProperty("output")]
        public List<ResponsesApiOutputItem> Output { get; set; }

        [JsonProperty("usage")]
        public ResponsesApiUsage Usage { get; set; }

        [JsonProperty("error")]
        public ResponsesApiError Error { get; set; }
    }

    /// <summary>
    /// One class covers every streamed event kind, and any field absent from an event's JSON stays
    /// null after deserialization.
    /// </summary>
    public sealed class ResponsesApiStreamEvent
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("delta")]
        public string Delta { get; set; }

        [JsonProperty("response")]
        public ResponsesApiResponse Response { get; set; }

        [JsonProperty("error")]
        public ResponsesApiError Error { get; set; }
    }

    public sealed class ResponsesApiOutputItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("content")]
        public List<ResponsesApiContentItem> Content { get; set; }
    }

    public sealed class ResponsesApiContentItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
