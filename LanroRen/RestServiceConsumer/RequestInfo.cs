using System.Net.Http.Headers;

namespace LanroRen.RestServiceConsumer
{
    /// <summary>
    /// Now an actual class to help with instantiating RequestInfo
    /// </summary>
    public class RequestInfo
    {
        /// <summary>
        /// Gets the controller name.
        /// </summary>
        /// <value>The name of the controller.</value>
        public string controllerName { get; private set; }
        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        /// <value>The name of the action.</value>
        public string actionName { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the first parameter of a GET 
        /// request should be an id or a query string.
        /// </summary>
        /// <value><c>true</c> if uses id as first param; otherwise, <c>false</c>.</value>
        public bool firstParamId { get; private set; }
        /// <summary>
        /// Gets the name of the parameter(s) for a request that uses a query string.
        /// Strings are in sequential order as GET is ?string1=value1&amp;string2=value2&amp;.
        /// Do not include '=x'.
        /// </summary>
        /// <value>The name of the parameter.</value>
        public string[] paramNames { get; private set; }
        /// <summary>
        /// Gets the format header.
        /// </summary>
        /// <value>The format header.</value>
        public MediaTypeWithQualityHeaderValue formatHeader { get; private set; }
        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public RequestMethod method { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="RestServiceConsumer.RequestInfo"/> class.
        /// </summary>
        /// <param name="controllerName">Name of the controller.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="method">Method.</param>
        /// <param name="firstParamId">If set to <c>true</c> first parameter id.</param>
        /// <param name="paramNames">Parameter names.</param>
        /// <param name="formatHeader">Format header.</param>
        public RequestInfo(
            string controllerName,
            string actionName,
            RequestMethod method,
            bool firstParamId = false,
            string[] paramNames = null,
            MediaTypeWithQualityHeaderValue formatHeader = null)
        {
            // All values are set only here; the private setters forbid later change.
            this.controllerName = controllerName;
            this.actionName = actionName;
            this.method = method;
            // An empty array is treated like null, so paramNames is either null or non-empty and
            // callers need only test for null.
            if (paramNames != null && paramNames.Length > 0)
            {
                // The caller's array is stored as is, so changes to it afterwards show through
                // here.
                this.paramNames = paramNames;
            }
            this.firstParamId = firstParamId;
            // Without an explicit header the request asks for application/json.
            if (formatHeader == null)
            {
                this.formatHeader = new MediaTypeWithQualityHeaderValue("application/json");
            }
            else
            {
                this.formatHeader = formatHeader;
            }
        }
    }
}
