/*
 * Defines the token usage counts and error details of a Responses API reply, with each snake_case
 * JSON key bound to a property through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;
using System;

namespace AiAssistantLite.WpfPages.Models
{
    // Responses API response (minimal fields we use)
    public sealed class ResponsesApiUsage
    {
        /// <summary>
        /// Counts are nullable, so a missing key stays null instead of reading as zero.
        /// </summary>
        [JsonProperty("input_tokens")] 
        public int? InputTokens { get; set; }

        [JsonProperty("output_tokens")] 
        public int? OutputTokens { get; set; }

        [JsonProperty("total_tokens")] 
        public int? TotalTokens { get; set; }
    }

    public sealed class ResponsesApiError
    {
        [JsonProperty("message")] 
        public string Message { get; set; }

        [JsonProperty("type")] 
        public string Type { get; set; }

        [JsonProperty("code")] 
        public string Code { get; set; }

        [JsonProperty("param")] 
        public string Param { get; set; }
    }
}
