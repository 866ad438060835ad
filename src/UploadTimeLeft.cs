/*
 * Estimates remaining upload time across repeated calls. The caller sets BytesRemaining before
 * each GetRemainingSeconds call. Each call adds the progress since the previous call to a running
 * total, averages it per call, and divides the bytes left by that average.
 */
using System;
using System.Text;

namespace FTPMakerClient {
	class UploadTimeLeft {
		long lastBytesRemaining;
		long bytesRemaining;
		int iteration;
		long bytesSentUpToNow;

		public UploadTimeLeft() {
			iteration = 0;
			bytesSentUpToNow = 0;
		}

		public long BytesRemaining {
			set { bytesRemaining = value; }
		}

		public String GetRemainingSeconds() {
			return ToTimeString(SecondsRemaining);
		}

		int SecondsRemaining {
			get {
				int seconds;
				// This must run before the next line overwrites lastBytesRemaining, because the
				// delta is measured against the previous call's value.
				bytesSentUpToNow += BytesSentInTheLastIteration;
				lastBytesRemaining = bytesRemaining;
				try {
					// Example: 1000 bytes left then 800 gives 200 sent and an average of 200, so
					// 4. On the first call the average is 0, and the division throws, giving 50.
					seconds = (int)(bytesRemaining / BytesPerIteration);
				} catch (ArithmeticException) {
					seconds = 50;
				}

				if (seconds < 0) {
					seconds = 1;
				}

				iteration++;

				return seconds;
			}
		}

		int BytesPerIteration {
			get {
				if (iteration == 0) {
					return 0;
				}
				return (int)(bytesSentUpToNow / iteration);
			}
		}

		int BytesSentInTheLastIteration {
			get {
				int bytesSentInTheLastIteration = 0;
				if (lastBytesRemaining > 0) {
					bytesSentInTheLastIteration = (int)(lastBytesRemaining - bytesRemaining);
				}
				return bytesSentInTheLastIteration;
			}
		}

		/// <summary>
		/// Zero hours and minutes are left out and seconds get two digits, so 3725 gives "1h 2m
		/// 05s"; whole days are dropped.
		/// </summary>
		static String ToTimeString(int seconds) {
			TimeSpan ts = new TimeSpan(0, 0, seconds);
			StringBuilder sb = new StringBuilder();
			if (ts.Hours > 0) {
				sb.Append(ts.Hours);
				sb.Append("h ");
			}
			if (ts.Minutes > 0) {
				sb.Append(ts.Minutes);
				sb.Append("m ");
			}

			String secondsStr = String.Format("{0:00}", ts.Seconds);
			sb.Append(secondsStr);
			sb.Append("s");
			return sb.ToString();
		}

	}
}
