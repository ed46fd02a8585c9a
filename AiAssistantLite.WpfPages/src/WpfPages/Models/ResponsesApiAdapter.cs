/*
 * Turns a Responses API reply into the chat completions model that callers read. ExtractOutputText
 * walks the output items and joins, in order, the output_text pieces of each message item.
 * ToLegacyChatCompletionsResponse first throws on an error message, then wraps that text in a
 * single choice. It also carries over the reply's id, creation time, role and token counts.
 * Neither method keeps any state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AiAssistantLite.WpfPages.Models
{

    // Small adapter from the Responses API model to the chat completions model that callers read.
    public static class ResponsesApiAdapter
    {

        // Extract best-effort plain text from Responses output.
        // Typical shape: resp.output[] = { type: "message", content: [ { type: "output_text", text: "..." }, ... ] }
        public static string ExtractOutputText(ResponsesApiResponse resp)
        {
            // A null reply or an empty output list gives an empty string, not null.
            if (resp?.Output == null || resp.Output.Count == 0)
                return string.Empty;

            var sb = new StringBuilder();

            foreach (var o in resp.Output)
            {
                // Null items and items of any other type are skipped, so o is non-null below.
                if (!string.Equals(o?.Type, "message", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (o.Content != null)
                {
                    foreach (var c in o.Content)
                    {
                        if (c == null) continue;

                        // Responses API uses output_text items for assistant text
                        if (string.Equals(c.Type, "output_text", StringComparison.OrdinalIgnoreCase) &&
                            !string.IsNullOrEmpty(c.Text))
                        {
                            // Pieces are joined with no separator, so "Hel" and "lo" give "Hello",
                            // even across message items.
                            sb.Append(c.Text);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        // Convert Responses API object into the chat completions model.
        public static OpenAIResponse ToLegacyChatCompletionsResponse(ResponsesApiResponse resp)
        {
            // Unlike ExtractOutputText, this method throws on a null reply instead of returning
            // empty text.
            if (resp == null) throw new ArgumentNullException(nameof(resp));

            // An error object with a blank message does not throw, and the reply converts as if it
            // succeeded.
            if (resp.Error != null && !string.IsNullOrWhiteSpace(resp.Error.Message))
            {
                throw new Exception($"OpenAI error: {resp.Error.Message}");
            }

            // A missing creation time becomes 0, and missing usage leaves all three token counts
            // null.
            var text = ExtractOutputText(resp);

            // Build a pseudo chat completion
            return new OpenAIResponse
            {
                id = resp.Id,
                @object = resp.Object,
                created = (int)(resp.CreatedAt ?? 0),
                choices = new List<Choice>
                {
                    new Choice
                    {
                        // All text goes into one choice at index 0 with finish_reason fixed to
                        // "stop". The role comes from the first message item and falls back to
                        // "assistant" when there is no such item or its role is null.
                        index = 0,
                        finish_reason = "stop",
                        message = new Message
                        {
                            role = resp.Output
                                      ?.FirstOrDefault(o =>
                                          string.Equals(o?.Type, "message", StringComparison.OrdinalIgnoreCase))
                                      ?.Role ?? "assistant",
                            content = text
                        }
                    }
                },
                usage = new Usage
                {
                    prompt_tokens     = resp.Usage?.InputTokens,
                    completion_tokens = resp.Usage?.OutputTokens,
                    total_tokens      = resp.Usage?.TotalTokens
                }
            };
        }
    }
}
