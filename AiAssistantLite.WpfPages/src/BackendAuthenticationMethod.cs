/*
 * Names three backend authentication choices, with None as the default zero value.
 */
namespace AiAssistantLite
{
    internal enum BackendAuthenticationMethod
    {
        None,

        EmailDevice,

        Microsoft
    }
}
