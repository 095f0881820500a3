/*
 * Endpoint behavior that does its work only on the service side. ApplyDispatchBehavior attaches a
 * ChannelErrorHandler to the endpoint's channel dispatcher so errors there reach the debug output,
 * and the remaining interface methods are left empty.
 */
using EmailParserBackendApi.InternalServices;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace EmailParserBackendApi
{
	public class ShowChannelErrorsOnTheConsoleBehavior : IEndpointBehavior
	{
		public ShowChannelErrorsOnTheConsoleBehavior()
		{
		}

		#region IEndpointBehavior implements
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpoint_dispatcher)
		{
			endpoint_dispatcher.ChannelDispatcher.ErrorHandlers.Add(new ChannelErrorHandler());
			// Audits message authentication for both successful and failed attempts.
			endpoint_dispatcher.DispatchRuntime.MessageAuthenticationAuditLevel = AuditLevel.SuccessOrFailure;
		}

		private void Listener_Opened(object sender, EventArgs e)
		{

		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
		#endregion
	};
}
