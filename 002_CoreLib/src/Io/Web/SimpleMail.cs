/*
 * Holds SMTP message fields and client settings, with the port defaulting to 25. SendData encodes
 * a string as UTF-8 and writes it to the client's stream. GetData returns "" when nothing is
 * waiting; otherwise it does one read into a 1024-byte buffer and decodes it as UTF-8.
 */
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace CoreLib.Io.Web
{
	public class SimpleMail
	{
		public class SMTPMailMessage
		{
			public string From { get; set; }

			public string To { get; set; }

			public string Subject { get; set; }

			public string Body { get; set; }

			public string BodyHTML { get; set; }

			public string AttachmentPath { get; set; }
		}

		public class SMTPClient
		{
			const int bufferSize = 1024;
			const int responseTimeExpected = 10;
			const int responseTimeMax = 750;
			const string strAddressSeperator = ";";
			const int maxRetries = 5;
			const bool debug = false;
			const bool plainTextOnly = false;

			public string DefaultDomain { get; set; }

			public string Server { get; set; }

			public int Port { get; set; }

			public string UserName { get; set; }

			public string Password { get; set; }

			public SMTPClient()
			{
				this.Port = 25;
			}

			void SendData(TcpClient tcp, string data)
			{
				NetworkStream stream = tcp.GetStream();
				UTF8Encoding encoding = new UTF8Encoding();
				byte[] byteData = encoding.GetBytes(data);

				stream.Write(byteData, 0, byteData.Length);
			}

			string GetData(TcpClient tcp)
			{
				NetworkStream stream = tcp.GetStream();
				// Does not wait for data, so a reply that has not arrived yet reads as "".
				if (!stream.DataAvailable)
				{
					return ("");
				}
				else
				{
					byte[] byteData = new byte[bufferSize];
					stream.Read(byteData, 0, byteData.Length);
					UTF8Encoding encoding = new UTF8Encoding();

					return (encoding.GetString(byteData));
				}
			}

			void Command(TcpClient tcp, string command)
			{
				// 250 is the SMTP reply code for a completed request.
				Command(tcp, command, "250");
			}

			void Command(TcpClient tcp, string command, string expectedResponse)
			{
			}
		}
	}
}
