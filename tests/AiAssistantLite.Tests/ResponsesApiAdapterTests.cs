/*
 * Exercises ResponsesApiAdapter, which turns a Responses API reply into the older chat-completions
 * shape: one choice at index 0 with finish reason "stop" and role "assistant", with token counts
 * renamed. The choice's text is joined from the output_text parts of message items only. An error
 * with a non-blank message becomes an exception instead of a reply.
 */
extern alias WpfPages;

using System;
using System.Collections.Generic;
using WpfPages::AiAssistantLite.WpfPages.Models;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class ResponsesApiAdapterTests
    {
        [Fact]
        public void ReplyBecomesOneChatCompletionChoiceWithTextFromMessageOutputOnly()
        {
            // The reply mixes in parts that must be dropped: an output_text inside a reasoning
            // item, a refusal part and a null entry. Only the two output_text parts of the message
            // item survive.
            ResponsesApiResponse reply = new ResponsesApiResponse
            {
                Id = "resp_1",
                Object = "response",
                CreatedAt = 1700000000,
                Output = new List<ResponsesApiOutputItem>
                {
                    new ResponsesApiOutputItem { Type = "reasoning", Content = new List<ResponsesApiContentItem> { new ResponsesApiContentItem { Type = "output_text", Text = "hidden" } } },
                    new ResponsesApiOutputItem
                    {
                        Type = "message",
                        Role = "assistant",
                        Content = new List<ResponsesApiContentItem>
                        {
                            new ResponsesApiContentItem { Type = "output_text", Text = "Dzień " },
                            new ResponsesApiContentItem { Type = "refusal", Text = "no" },
                            null,
                            new ResponsesApiContentItem { Type = "output_text", Text = "dobry" }
                        }
                    }
                },
                Usage = new ResponsesApiUsage { InputTokens = 3, OutputTokens = 2, TotalTokens = 5 }
            };

            OpenAIResponse legacy = ResponsesApiAdapter.ToLegacyChatCompletionsResponse(reply);

            Assert.Equal("resp_1", legacy.id);
            Assert.Equal("response", legacy.@object);
            Assert.Equal(1700000000, legacy.created);
            Choice choice = Assert.Single(legacy.choices);
            Assert.Equal(0, choice.index);
            Assert.Equal("stop", choice.finish_reason);
            Assert.Equal("assistant", choice.message.role);
            // "Dzień " and "dobry" are joined with no separator added, so the trailing space in
            // the first part is what gives "Dzień dobry".
            Assert.Equal("Dzień dobry", choice.message.content);
            // Input, output and total tokens map to prompt, completion and total tokens: 3, 2 and
            // 5.
            Assert.Equal(3, legacy.usage.prompt_tokens);
            Assert.Equal(2, legacy.usage.completion_tokens);
            Assert.Equal(5, legacy.usage.total_tokens);
        }

        [Fact]
        public void ErrorMessageThrowsAndEmptyReplyGivesEmptyText()
        {
            Exception error = Assert.Throws<Exception>(() => ResponsesApiAdapter.ToLegacyChatCompletionsResponse(
                new ResponsesApiResponse { Error = new ResponsesApiError { Message = "quota exceeded" } }));
            // The message gets the prefix "OpenAI error: " and is thrown as a plain Exception, not
            // a derived type.
            Assert.Equal("OpenAI error: quota exceeded", error.Message);
            Assert.Throws<ArgumentNullException>(() => ResponsesApiAdapter.ToLegacyChatCompletionsResponse(null));

            // A whitespace-only error message is not treated as an error. The result is an empty
            // reply that still has one assistant choice, and with no usage in the input the token
            // counts stay null.
            OpenAIResponse empty = ResponsesApiAdapter.ToLegacyChatCompletionsResponse(
                new ResponsesApiResponse { Error = new ResponsesApiError { Message = " " } });
            Assert.Equal(string.Empty, empty.choices[0].message.content);
            Assert.Equal("assistant", empty.choices[0].message.role);
            Assert.Null(empty.usage.total_tokens);
        }
    }
}
