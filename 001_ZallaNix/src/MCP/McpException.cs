using System;
using Newtonsoft.Json.Linq;

namespace ZallaNix.MCP
{
    internal static class ErrorCodes
    {
        public const int ParseError = -32700;
        public const int MethodNotFound = -32601;
        public const int InvalidParams = -32602;
        public const int InternalError = -32603;
    }

    // Answered to the agent as a JSON-RPC error.
    internal class McpException : Exception
    {
        public int Code { get; }
        public JToken ErrorData { get; }

        public McpException(int code, string message, JToken data = null) : base(message)
        {
            Code = code;
            ErrorData = data;
        }
    }
}
