// Stand-in for the toaster content service that SMCommon.API.GetToaster calls. It listens on
// 127.0.0.1, decodes each request (UTF-8 JSON as Base64, LockBoxFactoryV3's encoding) and answers a
// toaster document made from the request's fields: product, language, toaster type, event instance
// id and the keys merged from the event message.
// Run: mono ToasterService.exe [http://127.0.0.1:PORT/]; it stops on Enter or when killed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ToasterService
{
	public class ToasterService
	{
		/// <summary>
		/// The fields of every request; any other field was merged from the event message.
		/// </summary>
		private static readonly string[] RequestFields = { "ProductId", "ECommId", "SerialNumber", "ProductVersion", "Language", "SegmentId", "InstanceId", "ToasterType" };

		private HttpListener listener = new HttpListener();

		public void Start(string prefix)
		{
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				using (HttpListenerResponse response = context.Response)
				{
					try
					{
						string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
						byte[] reply = Encoding.UTF8.GetBytes(Answer(body).ToString());
						response.ContentType = "application/json";
						response.OutputStream.Write(reply, 0, reply.Length);
					}
					catch (Exception)
					{
						response.StatusCode = 400;
					}
				}
			}
		}

		public static JObject Answer(string encodedRequest)
		{
			JObject request = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(encodedRequest)));
			var eventKeys = new JObject(request.Properties().Where(field => !RequestFields.Contains(field.Name)));
			return new JObject(
				new JProperty("ProductId", request["ProductId"]),
				new JProperty("Language", request["Language"]),
				new JProperty("ToasterType", request["ToasterType"]),
				new JProperty("InstanceId", request["InstanceId"]),
				new JProperty("EventKeys", eventKeys));
		}

		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:48080/";
			var service = new ToasterService();
			service.Start(prefix);
			Console.WriteLine("Toaster service listening on " + prefix);
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			service.Stop();
		}
	}
}
