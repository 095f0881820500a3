/*
 * Writes each exception the WCF dispatcher reports to debug output from both error callbacks; the
 * fault message is left unchanged and the error is reported as not handled.
 */
using EmailParserBackendApi.InternalServices;
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace EmailParserBackendApi
{
	public class ChannelErrorHandler : IErrorHandler
	{
		public ChannelErrorHandler()
		{
		}

		public bool HandleError(Exception error)
		{
			OutputHandler.SendMessage(error.Message, OutputHandler.MessageType.debug);
			return false;
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			OutputHandler.SendMessage(error.Message, OutputHandler.MessageType.debug);
		}
	}
}
