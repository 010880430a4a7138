using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Quavarel
{
	/// <summary>
	/// A <see cref="KoTimeTools"/> object can be used to operate on and with DateTimes.
	/// </summary>
	public static class KoTimeTools
	{
		#region Static
		private static object mutex = new object(); 
		private static DateTime? internetTime = null;
		private static TimeSpan internetDelta = new TimeSpan();
		public static volatile bool isDownloading = false;
		#endregion

		#region Static Properties
		public static DateTime? InternetTime
		{
			get { lock(mutex) { return internetTime; } }
			private set { lock(mutex) { internetTime = value; } }
		}

		public static TimeSpan InternetDelta
		{ 
			get { lock(mutex) { return internetDelta; } }
			private set { lock(mutex) { internetDelta = value; } }
		}
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Local clock shifted by the last measured offset from the NTP server. With
		/// useInternetTime false, or before any successful download, the offset is zero and this is
		/// plain DateTime.Now.
		/// </summary>
		public static DateTime Now(bool useInternetTime)
		{
			TimeSpan delta = useInternetTime ? InternetDelta : new TimeSpan();
			return DateTime.Now + delta;
		}

		/// <summary>
		/// Compares calendar fields only, so Kind and time of day are ignored.
		/// </summary>
		public static bool IsSameDay(DateTime lhs, DateTime rhs)
		{
			return lhs.Year == rhs.Year && lhs.Month == rhs.Month && lhs.Day == rhs.Day;
		}

		public static void ClearInternetTime()
		{
			InternetTime = null;
			InternetDelta = new TimeSpan();
		}

		/// <summary>
		/// Starts the NTP query on a new thread and returns at once. The callback runs on that
		/// thread, not on the caller's.
		/// </summary>
		public static void DownloadInternetTime(
			int timeout = 3000,
			Action<DateTime?, string> callback = null
		){
			Thread injThread = new Thread(GetInternetTime);
			// Thread.Start takes a single object, so the timeout and the callback travel together
			// as one pair.
			var timeout_callback = new System.Collections.Generic.KeyValuePair <int, Action<DateTime?, string>> (timeout, callback);
			injThread.Start(timeout_callback);
			isDownloading = true;
		}

		private static void GetInternetTime(object _parameters)
		{
			var parameters = (System.Collections.Generic.KeyValuePair <int, Action<DateTime?, string>>) _parameters;

			// this is the error that we'll return. We set it to null first and set again only if
			// there's an error
			string error = null;

			// get the NTP time and store it
			try
			{
				// NTP message size - 16 bytes of the digest (RFC 2030)
				var ntpData = new byte[48];

				//Setting the Leap Indicator, Version Number and Mode values
				ntpData[0] = 0x23; // LI = 0 (no warning), VN = 4, Mode = 3 (Client Mode)

				// find a speciific time.nist server. There might be a few servers with 
				// this address
				var addresses = Dns.GetHostEntry("time.nist.gov").AddressList;

				// The UDP port number assigned to NTP is 123
				var endPoint = new IPEndPoint(addresses[0], 123);

				// UDP allows only one message send/awaiting response closed automatically
				var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.Connect(endPoint);

				// if you don't get an answer in time, we don't need an internet time
				socket.ReceiveTimeout = parameters.Key;

				socket.Send(ntpData);
				int response = socket.Receive(ntpData);

				socket.Close();

				//We're expecting the response to be at least 44 chars long
				if(response >= 44)
				{
					//Offset to get to the "Transmit Timestamp" field (time at which the reply 
					//departed the server for the client, in 64-bit timestamp format."

					//Get the seconds part
					UInt32 intPart = BitConverter.ToUInt32(ntpData, 40);

					//Get the seconds fraction
					UInt32 fractPart = BitConverter.ToUInt32(ntpData, 44);

					//Convert From big-endian to little-endian
					intPart = KoMathTools.SwapEndianness(intPart);
					fractPart = KoMathTools.SwapEndianness(fractPart);

					// The fraction is in units of 1/2^32 s, so a fractPart of 0x80000000 adds 500
					// ms. Multiplying by 1000L widens to long before the uint can overflow.
					var milliseconds = (intPart * 1000L) + ((fractPart * 1000L) / 0x100000000L);

					//**UTC** time
					InternetTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(TimeSpan.FromMilliseconds(milliseconds));

					// This is a difference, so Now() can add it to local time. For example, a
					// server at 12:00:05 UTC and a device at 12:00:00 UTC give +5 s.
					InternetDelta = InternetTime.Value - DateTime.UtcNow;
				}
				else
				{
					InternetTime = null;
					InternetDelta = new TimeSpan();
					error = string.Format("Only recieved {0} bytes. Expected 44", response);
				}
			}
			catch(Exception ex)
			{
				// Any failure, such as DNS or a receive timeout, resets to no internet time so
				// that Now(true) falls back to the local clock.
				InternetTime = null;
				InternetDelta = new TimeSpan();
				error = ex.Message;
			}

			// set this to false to indicate the download process is done
			isDownloading = false;

			// On failure the callback receives a null time together with the error text.
			if(parameters.Value != null)
				parameters.Value(InternetTime, error);
		}
		#endregion
	}
}
