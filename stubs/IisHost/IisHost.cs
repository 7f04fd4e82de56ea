// Part of the IIS replacement (nginx + fastcgi-mono-server4, see README "Start"): a WCF service behaviour
// that lets Mono's WCF serve the REST services as IIS did. Each app's web.config registers it:
//   <extensions><behaviorExtensions><add name="iisHost" type="IisHost.IisHostElement, IisHost" /></behaviorExtensions></extensions>
// and lists <iisHost /> in the service's behaviour.
// ParamsModule (end of file) works around a Mono quirk of Request.Params for WebForms pages.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Transactions;
using System.Web;
using System.Xml;

namespace IisHost
{
    public class IisHostElement : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(IisHostBehavior);
        protected override object CreateBehavior() => new IisHostBehavior();
    }

    public class IisHostBehavior : IServiceBehavior, IOperationBehavior
    {
        // Service behaviours run before webHttp: point each operation at the class method that carries
        // WebGet/WebInvoke (Mono's REST formatter reads them from SyncMethod only), and add this behaviour
        // to each operation, which runs after webHttp has set the formatter and invoker.
        public void ApplyDispatchBehavior(ServiceDescription service, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new BadRequestHandler());
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                foreach (OperationDescription operation in endpoint.Contract.Operations)
                {
                    // The interface that declares it: a contract's operations include those of the interfaces it extends.
                    InterfaceMapping map = service.ServiceType.GetInterfaceMap(operation.SyncMethod.DeclaringType);
                    int i = Array.IndexOf(map.InterfaceMethods, operation.SyncMethod);
                    if (i >= 0 && (map.TargetMethods[i].IsDefined(typeof(WebGetAttribute), false) || map.TargetMethods[i].IsDefined(typeof(WebInvokeAttribute), false)))
                        operation.SyncMethod = map.TargetMethods[i];
                    if (!operation.Behaviors.Contains(typeof(IisHostBehavior)))
                        operation.Behaviors.Add(this);
                }
            }
        }

        public void ApplyDispatchBehavior(OperationDescription operation, DispatchOperation dispatch)
        {
            dispatch.Formatter = new Formatter(dispatch.Formatter, operation, dispatch.Parent.EndpointDispatcher.EndpointAddress.Uri);
            dispatch.Invoker = new Invoker(dispatch.Invoker, operation.SyncMethod);
        }

        public void AddBindingParameters(ServiceDescription service, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
        public void Validate(ServiceDescription service, ServiceHostBase host) { }
        public void AddBindingParameters(OperationDescription operation, BindingParameterCollection parameters) { }
        public void ApplyClientBehavior(OperationDescription operation, ClientOperation client) { }
        public void Validate(OperationDescription operation) { }
    }

    // A request body that fails to deserialize answers 400; Mono lets any other exception end the process.
    // Mono reads a wrapped XML request of more than one part wrongly (each part re-reads the wrapper with
    // the first part's serializer) and refuses one that leaves a part out, so this reads the parts itself,
    // in order, as WCF does: a part the body leaves out keeps its default. Mono also looks in the body for
    // a query variable the request leaves out, which fails; as in WCF, it keeps its default.
    class Formatter : IDispatchMessageFormatter
    {
        readonly IDispatchMessageFormatter inner;
        readonly MessageDescription request;
        readonly UriTemplate template;
        readonly UriTemplate fromUri;
        readonly Uri baseAddress;

        public Formatter(IDispatchMessageFormatter inner, OperationDescription operation, Uri baseAddress)
        {
            this.baseAddress = baseAddress;
            this.inner = inner;
            request = operation.Messages[0];
            WebInvokeAttribute invoke = operation.SyncMethod.GetCustomAttribute<WebInvokeAttribute>();
            if (invoke?.UriTemplate != null && request.Body.Parts.Count > 0 &&
                (invoke.BodyStyle == WebMessageBodyStyle.Wrapped || invoke.BodyStyle == WebMessageBodyStyle.WrappedRequest))
                template = new UriTemplate(invoke.UriTemplate);
            string uri = invoke?.UriTemplate ?? operation.SyncMethod.GetCustomAttribute<WebGetAttribute>()?.UriTemplate;
            if (uri != null)
            {
                UriTemplate all = new UriTemplate(uri);
                if (request.Body.Parts.All(p => all.PathSegmentVariableNames.Concat(all.QueryValueVariableNames).Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                    fromUri = all;
            }
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            try
            {
                if (template != null && message.Properties.TryGetValue(WebBodyFormatMessageProperty.Name, out object format) &&
                    ((WebBodyFormatMessageProperty)format).Format == WebContentFormat.Xml)
                    ReadWrapped(message, parameters);
                else if (fromUri?.Match(baseAddress, message.Headers.To) is UriTemplateMatch match &&
                    request.Body.Parts.Any(p => match.BoundVariables[p.Name] == null))
                {
                    WebOperationContext.Current.IncomingRequest.UriTemplateMatch = match;
                    ReadWrapped(message, parameters, match);
                }
                else
                    inner.DeserializeRequest(message, parameters);
            }
            catch (Exception e) when (!(e is TargetInvocationException))
            {
                throw new TargetInvocationException(new BadRequestException(e.Message));
            }
        }

        void ReadWrapped(Message message, object[] parameters, UriTemplateMatch uriOnly = null)
        {
            // OperationContext.Current is not yet this request's here (Mono can still hold an earlier one),
            // so the match comes from the message itself.
            UriTemplateMatch match = uriOnly ?? template.Match(baseAddress, message.Headers.To);
            XmlDictionaryReader body = uriOnly == null ? message.GetReaderAtBodyContents() : null;
            body?.ReadStartElement(request.Body.WrapperName, request.Body.WrapperNamespace);
            for (int i = 0; i < parameters.Length; i++)
            {
                MessagePartDescription part = request.Body.Parts[i];
                string value = match?.BoundVariables[part.Name];
                if (value != null)
                    parameters[i] = new QueryStringConverter().ConvertStringToValue(value, part.Type);
                else if (body != null && body.IsStartElement(part.Name, part.Namespace))
                    parameters[i] = new DataContractSerializer(part.Type, part.Name, part.Namespace).ReadObject(body);
                else
                    parameters[i] = part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null;
            }
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result) => inner.SerializeReply(version, parameters, result);
    }

    class BadRequestException : Exception
    {
        public BadRequestException(string message) : base(message) { }
    }

    // Answers a request that failed to deserialize with a bare 400, and an operation that threw with a
    // bare 500: Mono's writer of some faults throws outside the operation, which ends the whole server.
    class BadRequestHandler : IErrorHandler
    {
        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            Console.Error.WriteLine(error);   // to the server's log (run/fastcgi.out), as IIS logs a failed request
            fault = Message.CreateMessage(version, (string)null, (object)error.Message);
            fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty
            {
                StatusCode = error is BadRequestException ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError
            });
        }
    }

    // Runs each call with HttpContext.Current set to the request's context, as under IIS.
    class Invoker : IOperationInvoker
    {
        readonly IOperationInvoker inner;
        readonly string wildcard, prefix;
        readonly int wildcardInput = -1;

        public Invoker(IOperationInvoker inner, MethodInfo method)
        {
            this.inner = inner;
            string template = method.GetCustomAttribute<WebGetAttribute>()?.UriTemplate ?? method.GetCustomAttribute<WebInvokeAttribute>()?.UriTemplate;
            int star = template == null ? -1 : template.IndexOf("{*");
            if (star < 0)
                return;
            prefix = template.Substring(0, star);
            wildcard = template.Substring(star + 2, template.IndexOf('}', star) - star - 2);
            int input = 0;
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                if (parameter.IsOut)
                    continue;
                if (string.Equals(parameter.Name, wildcard, StringComparison.OrdinalIgnoreCase))
                    wildcardInput = input;
                input++;
            }
        }

        public object[] AllocateInputs() => inner.AllocateInputs();
        public bool IsSynchronous => inner.IsSynchronous;
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => inner.InvokeBegin(instance, inputs, callback, state);
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => inner.InvokeEnd(instance, out outputs, result);

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            // Mono's answer to a call that threw can leave an abort pending on the pool thread, which
            // then aborts the next call run there; under IIS one request never ends another. A pending
            // abort is cleared, and one that only shows at the call's first step sets the call up again.
            try
            {
                if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
                    System.Threading.Thread.ResetAbort();
            }
            catch (System.Threading.ThreadAbortException)
            {
                System.Threading.Thread.ResetAbort();
            }
            HttpContext saved = HttpContext.Current;
            HttpContext context;
            string contentType;
            try
            {
                context = Prepare(out contentType);
            }
            catch (System.Threading.ThreadAbortException)
            {
                System.Threading.Thread.ResetAbort();
                context = Prepare(out contentType);
            }
            if (wildcard != null)
                StripPrefix(inputs);
            try
            {
                // A pool thread can carry an ambient transaction left over from earlier work under Mono;
                // each call starts without one, as on IIS.
                using (new TransactionScope(TransactionScopeOption.Suppress))
                    return inner.Invoke(instance, inputs, out outputs);
            }
            finally
            {
                if (context != null && context.Response.ContentType != contentType)
                    WebOperationContext.Current.OutgoingResponse.ContentType = context.Response.ContentType;
                HttpContext.Current = saved;
            }
        }

        // The request's HttpContext made current, its body rewound and the caller's address handed on.
        static HttpContext Prepare(out string contentType)
        {
            HttpContext context = RequestHttpContext();
            contentType = null;
            if (context != null)
            {
                HttpContext.Current = context;
                if (context.Request.InputStream.CanSeek)
                    context.Request.InputStream.Position = 0;
                contentType = context.Response.ContentType;
                // Mono's ASP.NET channel leaves out the caller's address, which IIS's hands on.
                MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
                if (!properties.ContainsKey(RemoteEndpointMessageProperty.Name))
                    properties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(context.Request.UserHostAddress, 0));
            }
            return context;
        }

        // Mono's RequestContext under ASP.NET has a Context property (AspNetHttpContextInfo) whose Source is the HttpContext.
        static HttpContext RequestHttpContext()
        {
            object request = OperationContext.Current?.RequestContext;
            object info = request?.GetType().GetProperty("Context")?.GetValue(request);
            return info?.GetType().GetProperty("Source")?.GetValue(info) as HttpContext;
        }

        // Mono hands a {*name} value on with the template's literal text before it ("dir/a/b" for "dir/{*path}").
        void StripPrefix(object[] inputs)
        {
            UriTemplateMatch match = WebOperationContext.Current.IncomingRequest.UriTemplateMatch;
            string value = match?.BoundVariables[wildcard];
            if (value == null || prefix.Length == 0 || !value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return;
            value = value.Substring(prefix.Length);
            match.BoundVariables[wildcard] = value;
            if (wildcardInput >= 0 && inputs[wildcardInput] is string)
                inputs[wildcardInput] = value;
        }
    }

    /// <summary>
    /// Mono's Request.Params merges its sources the first time it is counted, so a page enumerating
    /// Params.Keys before that fails on the second key (the merge changed the collection). This module
    /// counts it once the request's state is acquired, as the portal's web.config registers it:
    /// &lt;httpModules&gt;&lt;add name="iisParams" type="IisHost.ParamsModule, IisHost" /&gt;&lt;/httpModules&gt;
    /// </summary>
    public class ParamsModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.PostAcquireRequestState += (sender, e) => { int merged = ((HttpApplication)sender).Request.Params.Count; };
        }

        public void Dispose()
        {
        }
    }
}
