// Stand-in for the Alipay open-platform SDK (AopSdk, Aop.Api; no NuGet package): only the response
// base class that PosAliPay reads, plus one small internal type in each of Aop.Api.Request,
// Aop.Api.Response and Aop.Api.Util, because PosVspPay imports those namespaces and a namespace
// exists only when a type is declared in it.
namespace Aop.Api
{
    /// <summary>Common fields of every gateway answer (code, msg, sub_code, sub_msg and the raw body).</summary>
    public abstract class AopResponse
    {
        /// <summary>Gateway result code; "10000" means success, "40004" a refused business request.</summary>
        public string Code { get; set; }
        public string Msg { get; set; }
        /// <summary>Detailed error code; the gateway fills it only when the call failed.</summary>
        public string SubCode { get; set; }
        public string SubMsg { get; set; }
        /// <summary>The raw response text as received.</summary>
        public string Body { get; set; }

        /// <summary>True when the gateway reported a detailed error (sub_code present).</summary>
        public bool IsError
        {
            get { return !string.IsNullOrEmpty(SubCode); }
        }
    }
}

namespace Aop.Api.Request
{
    /// <summary>Placeholder so the namespace exists; no request type is used by the callers.</summary>
    internal static class RequestNamespace { }
}

namespace Aop.Api.Response
{
    /// <summary>Placeholder so the namespace exists; no response type is used by the callers.</summary>
    internal static class ResponseNamespace { }
}

namespace Aop.Api.Util
{
    /// <summary>Placeholder so the namespace exists; no utility type is used by the callers.</summary>
    internal static class UtilNamespace { }
}
