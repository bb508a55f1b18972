/*
 * Sends a typed letter to an online form and fetches the text of an incoming letter, using
 * addresses read from the app configuration. Neither method lets an exception escape. SendText
 * reports failure by returning false, and GetLetter returns a fixed apology message instead of the
 * downloaded text.
 */
using System;
using System.Net;
using System.Collections.Specialized;

namespace DesktopMeadow {
	class PostalSystem {
		public class LetterCell {
			public string Timestamp { get; set; }
			public string LetterContent { get; set; }
			public string Deliverable { get; set; }
		}

		public static bool SendText(string text) {
			try {
				WebClient client = new WebClient();
				var requestParameters = new NameValueCollection();
				requestParameters.Add("entry.510653889", text);
				requestParameters.Add("pageHistory", "0");

				//===============
				//The form's address is the LetterFormUrl setting in App.config!
				//===============
				Uri url = new Uri(System.Configuration.ConfigurationManager.AppSettings["LetterFormUrl"]);
				// UploadValues posts the collection as a URL-encoded form body. Any failure lands
				// in the catch, including a missing config entry, which makes the Uri constructor
				// throw.
				client.UploadValues(url, "POST", requestParameters);
			} catch {
				return false;
			}

			return true;
		}

		public static string GetLetter() {
			WebClient client = new WebClient();
			client.Headers.Add(
				"User-Agent",
				"Mozilla/5.0 (Windows NT 6.2; WOW64; rv:22.0) Gecko/20100101 Firefox/22.0"
			);
			client.Headers.Add("DNT", "1");
			client.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
			client.Headers.Add("Accept-Encoding", "deflate");
			client.Headers.Add("Accept-Language", "en-US,en;q=0.5");
			try {
				return client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["LetterUrl"]);
			} catch {
				return "Shoot and darn - your postal bird is having trouble connecting to the network! Check if your computer's connected to the internet. \nIf it is... we might be having some server trouble. Hang in there!\n\n-The Management";
			}
		}
	}
}
