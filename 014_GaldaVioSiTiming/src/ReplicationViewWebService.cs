/*
 * Replicates through an HTTP service whose address comes from a ServiceUrlControl that is loaded
 * from the ini file when the view opens and saved back when replication starts. Push posts one
 * queue message as XML and reads back the destination queue order as plain text, and Pull sends
 * the event ID, direction, source database ID and last queue order as parameters and reads an XML
 * message from the response. Both report through ReportWebServiceResult and fail when the call
 * does.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ReplicationViewWebService : ReplicationViewBase
	{
		private ServiceUrlControl serviceUrl;
		private SpinBox timeOut;

		public ReplicationViewWebService(SiTiming application, View parentView, bool isCombinedEventView)
			: base(application, parentView, isCombinedEventView)
		{
		}

		protected override void CreateTransportControls()
		{
			// The key names the ini entry the URL is read from and written to, and the last
			// argument is the default address.
			serviceUrl = new ServiceUrlControl(this, "ReplicationServiceUrl", "https://live.events.example/home/combinedevent/replication.service");

			timeOut = new SpinBox(this);
			timeOut.Text = "Timeout - having started a succesful conversation with the Service this is the maximum number of minutes this client will wait for the Service to finish and return a result.";
			// Bounds the wait in minutes, from 1 to 10.
			timeOut.SetRange(1, 1, 10, 1);
		}

		public override string GetName()
		{
			return "Replicator Web Service";
		}

		protected override void OpenViewShowData()
		{
			// The URL is loaded before the base method runs, since that ends by calling
			// StartStopTimer(false).
			serviceUrl.ReadFromIni();

			base.OpenViewShowData();
		}

		protected override MultipleQuestion[] StartQuestions()
		{
			return serviceUrl.StartQuestions();
		}

		protected override void StartStopTimer(bool running)
		{
			serviceUrl.Enabled = !running;

			if (running)
			{
				// The URL is saved only when replication starts.
				serviceUrl.WriteToIni();
			}
		}

		protected override bool Push(ReplicationQueue nextPush, out int destinationQueueOrder)
		{
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("combinedeventid", DataTableCacheGet.CombinedEvent.ID.ToString());
			parameters.Add("replicationdirection", ReplicationHelper.Direction.up.ToString());

			ReplicationQueueMessage pushUpMessage = nextPush.MessageToSend;
			bool ok = true;
			int destinationQueueOrderTemp = 0;

			WebServiceResult result = WebServiceResult.CallGaldaVioWebService(serviceUrl.Value, timeOut.Value, parameters, null,
				delegate(Stream requestStream)
				{
					// Disposing the writer flushes the XML into the request body before the
					// content type is returned.
					using (TextWriter writer = new StreamWriter(requestStream))
					{
						XmlSerialisationHelper.Serialise<ReplicationQueueMessage>(writer, pushUpMessage);
					}
					return "text/xml";
				},
				delegate(StreamReader responseStream)
				{
					string response = responseStream.ReadToEnd();
					// The response body must be a bare integer; for example "57" gives a
					// destination queue order of 57, while any other text is logged and fails the
					// push even if the call succeeded.
					if (!int.TryParse(response, out destinationQueueOrderTemp))
					{
						LogMessage("Invalid destination queue order returned: " + response);
						ok = false;
					}
				});

			ReportWebServiceResult(result);
			destinationQueueOrder = destinationQueueOrderTemp;
			// Success needs both a successful call and a readable queue order.
			return result.Success && ok;
		}

		protected override bool Pull(out ReplicationQueueMessage pullMessage)
		{
			CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;

			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("combinedeventid", combinedEvent.ID.ToString());
			parameters.Add("replicationdirection", ReplicationHelper.Direction.down.ToString());
			parameters.Add("sourcedatabaseid", Application.Database.DatabaseId.ToString());
			parameters.Add("lastqueueorder", ReplicationQueue.GetLastQueueOrder(combinedEvent).ToString());

			ReplicationQueueMessage message = null;
			// There is no request body here; every input travels as a parameter.
			WebServiceResult result = WebServiceResult.CallGaldaVioWebService(serviceUrl.Value, timeOut.Value, parameters, null, null,
				delegate(StreamReader responseStream)
				{
					// The message is deserialised straight from the response body, and when the
					// call fails it stays null.
					message = XmlSerialisationHelper.Deserialise<ReplicationQueueMessage>(responseStream);
				});

			ReportWebServiceResult(result);
			pullMessage = message;
			return result.Success;
		}

		private void ReportWebServiceResult(WebServiceResult result)
		{
			if (!result.Success)
			{
				// Joins all the result's messages into one log entry, one per line.
				LogMessage("Destination database failed to process replication message:\r\n" + string.Join("\r\n", result.Messages));
				return;
			}

			LogMessage("Successful contact with Service.");
		}
	}
}
