/*
 * Holds the JSON-RPC error codes and the exception that McpServerHost turns into an error object,
 * with Code as its code, the message as its message and ErrorData, when set, as its data.
 */
using System;
using Newtonsoft.Json.Linq;

namespace ZallaNix.MCP
{
    internal static class ErrorCodes
    {
        public const int ParseError = -32700, MethodNotFound = -32601, InvalidParams = -32602, InternalError = -32603;
    }

    // answered to the agent as a JSON-RPC error
    internal class McpException : Exception
    {
        public readonly int Code;
        public readonly JToken ErrorData;

        public McpException(int code, string message, JToken data = null) : base(message)
        {
            Code = code;
            ErrorData = data;
        }
    }
}
