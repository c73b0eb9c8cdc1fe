/*
 * Wraps WebClient to run GET, POST, form and multipart requests, either synchronously or through a
 * job queue, and turns each outcome into a PSWebResponse with a status, error text and body. The
 * public async methods only enqueue a worker. The worker stores one-shot headers and content type
 * in instance fields, and GetWebRequest applies them to the next request it builds and then clears
 * them. The worker then starts a WebClient async call and blocks on an AutoResetEvent until its
 * completion handler signals. On a timeout the handler queues the worker again with one fewer
 * retry; otherwise PostRequest and the caller's callback run on the main thread. ResponseHeaders
 * and the pending-header fields belong to the client instance, so every call made on one client
 * shares them.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using TaldaRio.Jobs;

using HttpRequest = System.Net.WebRequest;

using TaldaRio.Extensions;


namespace TaldaRio
{
	public class PSWebClient : WebClient
	{
		/// <summary>
		/// Outcome of one request. The async paths build it from the WebClient completion args; the
		/// sync and upload paths pass null args and fill it through the chained setters.
		/// </summary>
		public class PSWebResponse
		{
			private Hashtable resultHashtable;
			private ArrayList resultArray;
			
			public PSWebResponse(PSWebClient sender, AsyncCompletedEventArgs asyncEventArgs, string url = null)
			{
				Sender                  = sender;
				// When url is not valid per StringUtils.IsValid, LastURL from the sender is used,
				// or "<invalid>" when there is no sender.
				RequestUrl              = !StringUtils.IsValid(url) ? (Sender == null ? "<invalid>" : Sender.LastURL) : url;
				EventArgs               = asyncEventArgs;
				// Holds the sender's current dictionary reference; GetWebResponse builds a new
				// dictionary per response instead of clearing this one, so this reference keeps
				// the headers of the response it was read from.
				Headers                 = Sender == null ? null : Sender.ResponseHeaders;
				if (EventArgs != null)
				{
					var webException	= EventArgs.Error as WebException;
					// A WebException with no HttpWebResponse (for example a name-resolution
					// failure or a timeout) maps to Gone (410). A non-web error leaves the status
					// OK, so IsError then relies on the Error text.
					if (webException != null)
					{
						var response	= webException.Response as HttpWebResponse;
						StatusCode = response == null ? (HttpStatusCode)(long)HttpStatusCode.Gone : response.StatusCode;
					}
					else
					{
						StatusCode = HttpStatusCode.OK;
					}
				}
				else
				{
					StatusCode 		= HttpStatusCode.OK;
				}

				// StatusCodeLong is set only here, so it reflects the status derived from the
				// event args and not any later SetStatusCode value.
				StatusCodeLong      = (long)StatusCode;
				// Must run after EventArgs is assigned, because GetError and GetResult both read
				// it.
				SetError(GetError());
				SetResult(GetResult());
				
				// With null args the status is OK and Error is null, so the sync paths never log
				// here; they log in their own catch blocks.
				if (IsError)
				{
					TaskRunner.QueueOnMainThread(()=>
					{
              			PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Failed to execute WebClient request with error: {0}", Error));
              		});
				}
			}

			public PSWebClient      Sender { get; private set; }
			public AsyncCompletedEventArgs EventArgs { get; private set; }
			public HttpStatusCode   StatusCode { get; private set; }
			public long             StatusCodeLong { get; private set; }

			public bool             IsCancelled { get { return EventArgs != null && EventArgs.Cancelled; } }
			/// <summary>
			/// Any of three conditions marks an error; for example, a cancelled request counts as
			/// an error even while StatusCode is still OK.
			/// </summary>
			public bool             IsError { get { return IsCancelled || StatusCode != HttpStatusCode.OK || !string.IsNullOrEmpty(Error); } }
			public bool             IsOk { get { return !IsError; } }

			public string           Error { get; private set; }
			public byte[]	        Data { get; private set; }
			public string           RequestUrl { get; private set; }
			public Dictionary<string, string> Headers { get; private set; }
			
			/// <summary>
			/// Text result of PSWebClient operation (null if no data was received)
			/// </summary>
			public string Result { get; private set; }
			
			/// <summary>
			/// Only download-data, upload-data and upload-values completions yield bytes here; null
			/// args or any other args type yield null.
			/// </summary>
			private byte[] GetResult()
			{
				if (EventArgs != null)
				{
					var dlextra     = EventArgs as DownloadDataCompletedEventArgs;
					if (dlextra != null) { return dlextra.Result; }

					var ulda        = EventArgs as UploadDataCompletedEventArgs;
					if (ulda != null) { return ulda.Result; }

					var uldatacompl = EventArgs as UploadDataCompletedEventArgs;
					if (uldatacompl != null) { return uldatacompl.Result; }
					
					var uldvalcompl = EventArgs as UploadValuesCompletedEventArgs;
					if (uldvalcompl != null) { return uldvalcompl.Result; }
				}
				
				return null;
			}

			private string GetError()
			{
				// Cancellation takes priority over any exception message in the args.
				if (IsCancelled) { return "User cancelled";}
				if (EventArgs != null && EventArgs.Error != null) { return EventArgs.Error.Message; }
				
				return null;
			}
			
			public PSWebResponse SetError(string error)
			{
				Error = error;
				return this;
			}
			
			public PSWebResponse SetResult(byte[] result)
			{
				Data	= result;
				// Result stays null when no data arrived, and the body is always decoded as UTF-8.
				if (Data != null) { Result = Encoding.UTF8.GetString(Data);}
				return this;
			}

			public PSWebResponse SetStatusCode(HttpStatusCode code)
			{
				StatusCode = code; 
				return this;
			}
			
			/// <summary>
			/// Parses the JSON once and caches it. An empty or invalid Result yields an empty
			/// Hashtable, and a later SetResult does not reset the cache.
			/// </summary>
			public Hashtable GetResultHash()
			{
				if (resultHashtable == null)
				{
					resultHashtable = !StringUtils.IsValid(Result) ? new Hashtable() : Result.FromJSONString();
				}
				
				return resultHashtable;
			}
			
			public ArrayList GetResultArray()
			{
				if (resultArray == null)
				{
					resultArray = !StringUtils.IsValid(Result) ? new ArrayList() : Result.ArrayFromJSONString();
				}
				
				return resultArray;
			}
		};


		/// <summary>
		/// Total attempts per async request, counting the first one. The handler decrements before
		/// it tests, so 3 timeouts go 3→2 (retry), 2→1 (retry), 1→0 (give up and report), which is
		/// three tries in all.
		/// </summary>
		public const int RETRIES = 3;
		/// <summary>
		/// Timeout value in seconds for requests
		/// </summary>
		public float Timeout { get; private set; }

		/// <summary>
		/// CookieContainer to handle session cookies
		/// </summary>
		public CookieContainer CookieContainer { get; private set; }

		/// <summary>
		/// Contains headers values from last executed request
		/// </summary>
		public Dictionary<string, string> ResponseHeaders { get; private set; }

		/// <summary>
		/// Last URL used in any of the requests
		/// </summary>
		public string LastURL { get; private set; }
		
		public bool AutoRedirect { get; set; }
		

		/// <summary>
		/// One-shot values set by the request methods; GetWebRequest consumes them and resets them
		/// to null for the next request.
		/// </summary>
		private Dictionary<string,string> nextHeaders;
		private string nextContentType;
		/// <summary>
		/// Runs every worker method; StopAsyncJobs cancels the jobs still waiting in it.
		/// </summary>
		private AsyncJobQueue jobQueue;
		
		/* =================================
		 * Global Configuration methods
		 */
		
		static PSWebClient()
		{
			// ServicePointManager is process-wide, so this callback affects every HTTPS request
			// made in the process, not just the ones made by this class.
			ServicePointManager.ServerCertificateValidationCallback += MyRemoteCertificateValidationCallback;
		}

		/// <summary>
		/// Initialize new instance of PSWebClient
		/// </summary>
		/// <param name="container">CookieContainer to use for this client</param>
		public PSWebClient(CookieContainer container = null, bool autoRedirect = true, float timeout = -1, AsyncJobQueue queue = null)
		{
			// Any non-positive timeout becomes -1, and GetWebRequest then leaves the request's own
			// default timeout in place.
			Timeout        	   = timeout > 0 ? timeout : -1;
			CookieContainer    = container ?? new CookieContainer();
			AutoRedirect	   = autoRedirect;
			jobQueue           = queue ?? new AsyncJobQueue();
		}

		/// <summary>
		/// Setup runs on each HttpWebRequest after the client applies its own settings, so it can
		/// override them. PostRequest sees every response before onFinished does.
		/// </summary>
		public Action<HttpWebRequest> Setup { get; set; }
		public Action<PSWebResponse> PostRequest { get; set; }

		/// <summary>
		/// WebClient calls this for each request, and UploadFilesWorker calls it directly. Pending
		/// headers and content type are applied once and then cleared so they do not leak into a
		/// later request.
		/// </summary>
		protected override HttpRequest GetWebRequest(Uri uri)
		{
			var req 		   = base.GetWebRequest(uri);
			LastURL			   = uri.AbsoluteUri;

			if (nextHeaders != null)
			{
				foreach (var header in nextHeaders)
				{
					req.Headers.Add(header.Key, header.Value);
				}

				nextHeaders    = null;
			}

			if (!string.IsNullOrEmpty(nextContentType))
			{
				req.ContentType = nextContentType;
				nextContentType = null;
			}
			
			var r              = req as HttpWebRequest;
			if (r != null)
			{
				// Converts seconds to milliseconds; for example, a Timeout of 2.5 becomes 2500.
				if (Timeout > 0) { r.Timeout = (int)TimeSpan.FromSeconds(Timeout).TotalMilliseconds; }
				r.CookieContainer  = CookieContainer;
				r.AllowAutoRedirect = AutoRedirect;
				
				if (Setup != null) { Setup(r); }
			}

			return req;
		}

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			var resp           = base.GetWebResponse(request);

			// Header names are stored lower-cased, so callers must look them up in lower case.
			// UploadFilesWorker reads its response directly, so it never refreshes this
			// dictionary.
			ResponseHeaders    = new Dictionary<string, string>();
			if (resp != null && resp.Headers.Count > 0)
			{
				foreach (var header in resp.Headers.AllKeys)
				{
					ResponseHeaders[header.ToLowerInvariant()] = resp.Headers.Get(header);
				}
			}
			
			return resp;
		}

		/// <summary>
		/// Serialize cookie container to stream to store state
		/// </summary>
		public static void SerializeCookie(CookieContainer container, Stream stream)
		{
			var serializer = new DataContractSerializer(typeof(CookieContainer));
			serializer.WriteObject(stream, container);
		}

		public static CookieContainer DeserializeCookie(Stream stream)
		{
			var serializer = new DataContractSerializer(typeof(CookieContainer));
			return (CookieContainer)serializer.ReadObject(stream);
		}

		/// <summary>
		/// Cancels jobs still waiting in the queue and the WebClient operation in flight. That
		/// operation then completes with Cancelled set, which PSWebResponse reports as "User
		/// cancelled".
		/// </summary>
		public void StopAsyncJobs()
		{
			jobQueue.CancelJobs();
			CancelAsync();
		}

		/// <summary>
		/// The real code is returned only for protocol errors that carry an HttpWebResponse;
		/// everything else, including non-web exceptions, maps to BadRequest (400), unlike the Gone
		/// used by the async paths.
		/// </summary>
		private HttpStatusCode GetStatusCode(Exception e)
		{
			var we          = e as WebException;

			if (we != null && we.Status == WebExceptionStatus.ProtocolError)
			{
				var response    = we.Response as HttpWebResponse;
				if (response != null)
				{
					return response.StatusCode;
				}
			}

			return HttpStatusCode.BadRequest;
		}
		
		// ===================================
		
		private void OnRequestComplete(AutoResetEvent waitHandle, AsyncCompletedEventArgs args, Action<PSWebResponse> onFinished)
		{
			try
			{
				var    webresult = new PSWebResponse(this, args);

				TaskRunner.QueueOnMainThread(()=>
				{
					try
					{
						if (PostRequest != null) { PostRequest(webresult); }
						onFinished(webresult);
					}
					finally
					{
						waitHandle.Set();
					}
				});
		    }
		    catch (Exception e)
		    {
		        TaskRunner.QueueOnMainThread(()=>
		        {
		            PSLog.F(CommonLogCategories.Core, true, e).Invoke(PSLog.Format("WebClient failed to complete request"));
		        });

		    	// If building the response fails, a fatal log is queued and the worker is released
		    	// without calling onFinished.
		    	waitHandle.Set();
		    }
    	}

		/// <summary>
		/// Runs as a queued job and blocks it until the request is finished. onComplete is declared
		/// as null first so the lambda can refer to itself when unsubscribing.
		/// </summary>
		private void GetWorker(string url, Action<PSWebResponse> onFinished, Dictionary<string,string> headers = null, int retries = RETRIES)
		{
			var waitHandle 	   = new AutoResetEvent(false);

			nextHeaders        = headers;

			DownloadDataCompletedEventHandler onComplete   = null;
			onComplete         = (sender, args) => 
								 {
								 		// Unsubscribes first so this handler fires once; a retry
								 		// subscribes its own fresh handler.
								 		DownloadDataCompleted -= onComplete;

										var webException = args.Error as WebException;
										if (webException != null && webException.Status == WebExceptionStatus.Timeout)
										{
											if (--retries > 0)
											{
												// try again 
												jobQueue.Enqueue(() => GetWorker(url, onFinished, headers, retries));
												// Releases this job; the retry runs later as a
												// separate job with the reduced count.
												waitHandle.Set();
												return;
											}
									    }

									    OnRequestComplete(waitHandle, args, onFinished);
								 };

			DownloadDataCompleted += onComplete;

			PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("GET request url:{0}", ()=> new object[]{url}));
			DownloadDataAsync(new Uri(url));
			// On the normal path the handle is set only after onFinished has run on the main
			// thread, so this job stays busy until the caller's callback finishes.
			waitHandle.WaitOne();
		}

		/// <summary>
		/// Runs on the caller's thread with no retries. Any exception becomes a response carrying
		/// the error text and a code from GetStatusCode, so the caller always receives a response
		/// instead of an exception.
		/// </summary>
		public PSWebResponse GetSync(string url, Dictionary<string, string> headers = null)
		{
			PSWebResponse result = null;

			try
			{
				nextHeaders    = headers;

				PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("GET request url:{0}", ()=> new object[]{url}));

				var data = DownloadData(url);

				result = new PSWebResponse(this, null).SetResult(data);

			}
		    catch (Exception e)
		    {
				result = new PSWebResponse(this, null)
						.SetError(e.Message)
						.SetStatusCode(GetStatusCode(e));

	            var isVerbose = PSLog.IsEnabled(CommonLogCategories.HTTPVerbose);

		        // The URL is written to the log only when verbose HTTP logging is enabled.
		        PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Failed to execute GET request error:{0}, url:{1}", ()=> 
		        	new object[]{e.Message, !isVerbose ? "<hidden>" : url}));
		    }

			PostRequest.SafeInvoke(result);

			return result;
		}

        /// <summary>
		/// Execute GET request and returns result via callback
		/// </summary>
		public void Get(string url, Action<PSWebResponse> onFinished, Dictionary<string,string> headers = null)
		{
			jobQueue.Enqueue(() => GetWorker(url, onFinished, headers));
		}



		// ==================================
		
		
		public void Post(string url, Dictionary<string, object> data, Action<PSWebResponse> onFinished,  Dictionary<string,string> headers = null)
		{
			// The dictionary is encoded with ToPostBody and UTF-8, then sent through the async
			// byte path, which marks the body form-urlencoded.
			Post(url, Encoding.UTF8.GetBytes(data.ToPostBody()), onFinished, headers);
		}

		/// <summary>
		/// Only WebException is caught here; any other exception propagates to the caller. This
		/// path does not set nextContentType, unlike PostWorker.
		/// </summary>
		public PSWebResponse PostSync(string url, Dictionary<string, object> data, Dictionary<string,string> headers = null)
		{
			PSWebResponse result = null;

			try
			{
				nextHeaders    = headers;

				PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("POST request url:{0}", ()=> new object[]{url}));

				var serialized      = Encoding.UTF8.GetBytes(data.ToPostBody());
				byte[] resultRaw    = UploadData(url, serialized); 
				
				result              = new PSWebResponse(this, null).SetResult(resultRaw);
			}
		    catch (WebException e)
		    {
				result = new PSWebResponse(this, null)
						.SetError(e.Message)
						.SetStatusCode(GetStatusCode(e));

	            var isVerbose = PSLog.IsEnabled(CommonLogCategories.HTTPVerbose);

		        PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Failed to execute FORM request error:{0}, url:{1}", ()=> 
		        	new object[]{e.Message, !isVerbose ? "<hidden>" : url}));
			}

			PostRequest.SafeInvoke(result);

			return result;
		}

		private void PostWorker(string url, byte[] data, Action<PSWebResponse> onFinished,  Dictionary<string,string> headers = null, int retries = RETRIES)
		{
			var waitHandle 	   = new AutoResetEvent(false);

			nextHeaders	       = headers;
			// GetWebRequest consumes this value for this upload and then clears it.
			nextContentType    = "application/x-www-form-urlencoded";

			UploadDataCompletedEventHandler onComplete	= null;
			onComplete    = (sender, args) => 
							{
									UploadDataCompleted -= onComplete;

									var webException = args.Error as WebException;
									if (webException != null && webException.Status == WebExceptionStatus.Timeout)
									{
										if (--retries > 0)
										{
											// try again 
											jobQueue.Enqueue(() => PostWorker(url, data, onFinished, headers, retries));
											waitHandle.Set();
											return;
									    }
								    }

							    	OnRequestComplete(waitHandle, args, onFinished);
							};

			UploadDataCompleted += onComplete;

			PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("POST request url:{0}", ()=> new object[]{url}));
			UploadDataAsync(new Uri(url), data);
			waitHandle.WaitOne();
		}
		
		public void Post(string url, byte[] data, Action<PSWebResponse> onFinished,  Dictionary<string,string> headers = null)
		{
			jobQueue.Enqueue(() => PostWorker(url, data, onFinished, headers));
		}

		/// <summary>
		/// Each value goes through an as string cast, so any non-string value is sent as null.
		/// WebClient.UploadValues sets the form-urlencoded content type itself.
		/// </summary>
		public PSWebResponse SendFormSync(string url, Dictionary<string, object> formData, Dictionary<string,string> headers = null)
		{
			PSWebResponse result = null;

			try
			{
				nextHeaders      = headers;

				// send custom post data
				var data		 = new System.Collections.Specialized.NameValueCollection();
				if (formData != null)
				{
					foreach (var d in formData)
					{
						data.Add(d.Key, d.Value as string);
					}
				}

				PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("FORM request url:{0} body:{1}", ()=> new object[]{url, "<hidden>"}));
				byte[] resultRaw = UploadValues(url, data); 
				
				result           = new PSWebResponse(this, null).SetResult(resultRaw);
			}
		    catch (Exception e)
		    {
				result = new PSWebResponse(this, null)
						.SetError(e.Message)
						.SetStatusCode(GetStatusCode(e));

	            var isVerbose = PSLog.IsEnabled(CommonLogCategories.HTTPVerbose);

		        PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Failed to execute FORM request error:{0}, url:{1}", ()=> 
		        	new object[]{e.Message, !isVerbose ? "<hidden>" : url}));
		    }

			PostRequest.SafeInvoke(result);

			return result;
		}

		/// <summary>
		/// The value collection is rebuilt on every attempt, because a retry passes the original
		/// formData dictionary.
		/// </summary>
		private void SendFormWorker(string url, Dictionary<string, object> formData, Action<PSWebResponse> onFinished,  Dictionary<string,string> headers = null, int retries = RETRIES)
		{
			var waitHandle 	   = new AutoResetEvent(false);

			nextHeaders	       = headers;

			var data		   = new System.Collections.Specialized.NameValueCollection();
			if (formData != null)
			{
				foreach (var d in formData)
				{
					data.Add(d.Key, d.Value as string);
				}
			}

			UploadValuesCompletedEventHandler onComplete	= null;
			onComplete    = (sender, args) => 
							{
									UploadValuesCompleted -= onComplete;

									var webException = args.Error as WebException;
									if (webException != null && webException.Status == WebExceptionStatus.Timeout)
									{
										if (--retries > 0)
										{
											// try again 
											jobQueue.Enqueue(() => SendFormWorker(url, formData, onFinished, headers, retries));
											waitHandle.Set();
											return;
									    }
								    }

							    	OnRequestComplete(waitHandle, args, onFinished);
							};

			UploadValuesCompleted += onComplete;

			PSLog.D(CommonLogCategories.HTTPVerbose, true).Invoke(PSLog.Format("FORM request url:{0} body:{1}", ()=> new object[]{url, "<hidden>"}));
			UploadValuesAsync(new Uri(url), data);
			waitHandle.WaitOne();
		}

		/// <summary>
		/// Send post params (equal to sending form data)
		/// </summary>
		public void SendForm(string url, Dictionary<string, object> formData, Action<PSWebResponse> onFinished,  Dictionary<string,string> headers = null)
		{
			jobQueue.Enqueue(() => SendFormWorker(url, formData, onFinished, headers));
		}

		/// <summary>
		/// Send file
		/// </summary>
		private void UploadFilesWorker(string url, List<UploadFileDef> files, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string,string> headers = null, int retries = RETRIES)
		{
			PSWebResponse webResponse = null;
			try 
			{
				nextHeaders				= headers;
				var request 			= GetWebRequest(new Uri(url));
				request.Method			= "POST";
				// The boundary is the current tick count in hex behind a run of dashes, so it
				// differs on each call.
				var boundary			= "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
				request.ContentType		= "multipart/form-data; boundary=" + boundary;
				// The header declares the boundary without the leading "--"; each part separator
				// and the final "--" closing marker add it.
				boundary				= "--" + boundary;

				using (var requestStream = request.GetRequestStream()) 
				{
					//Write the values
					foreach (KeyValuePair<string, string> pair in formData)
					{
						var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
						requestStream.Write(buffer, 0, buffer.Length);
						buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", pair.Key, Environment.NewLine));
						requestStream.Write(buffer, 0, buffer.Length);
						// Part headers are ASCII while values and file names are UTF-8. Line
						// breaks come from Environment.NewLine, so the exact bytes depend on the
						// platform.
						buffer = Encoding.UTF8.GetBytes(pair.Value + Environment.NewLine);
						requestStream.Write(buffer, 0, buffer.Length);
					}
					
					//Write the files
					foreach (UploadFileDef file in files)
					{
						var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
						requestStream.Write(buffer, 0, buffer.Length);
						buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
							file.Name, file.Filename, Environment.NewLine));
						requestStream.Write(buffer, 0, buffer.Length);
						buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", file.ContentType, Environment.NewLine));
						requestStream.Write(buffer, 0, buffer.Length);
                        // Seekable streams are rewound so a retried upload sends the whole file.
                        if (file.Stream.CanSeek) { file.Stream.Position = 0; }
                        Utils.CopyTo(file.Stream, requestStream);
						buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
						requestStream.Write(buffer, 0, buffer.Length);
					}
					
					var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--");
					requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
				}

				try
				{
					using (var response = request.GetResponse()) 
					{
						using (var stream = response.GetResponseStream()) 
						{
							using (var memoryStream = new MemoryStream())
							{
                                Utils.CopyTo(stream, memoryStream);
								webResponse	= new PSWebResponse(this, null);
								webResponse.SetResult(memoryStream.ToArray());
								// GetResponse throws a WebException for non-success codes, so
								// reaching this line implies success.
								webResponse.SetStatusCode(HttpStatusCode.OK);
							}
						}
					}
				}
				catch (WebException webEx)
				{
					// Only timeouts from GetResponse are retried. A timeout while opening the
					// request stream is thrown outside this try and lands in the outer catch as
					// Gone.
					if (webEx.Status == WebExceptionStatus.Timeout)
					{
						if (--retries > 0)
						{
							// try again 
							jobQueue.Enqueue(() => UploadFilesWorker(url, files, formData, onFinished, headers, retries));
							return;
					    }
				    }

					webResponse = new PSWebResponse(this, null);
			        webResponse.SetError(webEx.Message);

					// Protocol errors keep the server's status code; every other failure maps to
					// Gone.
					if (webEx.Status == WebExceptionStatus.ProtocolError)
					{
						var httpResp 	= webEx.Response as HttpWebResponse;
						webResponse.SetStatusCode(httpResp == null ? HttpStatusCode.Gone : httpResp.StatusCode);
					}
					else
					{
						webResponse.SetStatusCode(HttpStatusCode.Gone);
					}
				}
			}
			catch (Exception e)
			{
				// Built with a null sender, so RequestUrl becomes "<invalid>" and Headers is null.
				webResponse		= new PSWebResponse(null, null).SetError(e.Message).SetStatusCode(HttpStatusCode.Gone);
			}

			TaskRunner.QueueOnMainThread(()=>
			{
				// Unlike OnRequestComplete, there is no try/finally here, so an exception from
				// PostRequest skips onFinished.
				if (PostRequest != null) { PostRequest(webResponse); }
				onFinished(webResponse);
			});
		}

		/// <summary>
		/// Uploads files to server specified. Response can be handled in callback
		/// </summary>
		public void UploadFiles(string url, List<UploadFileDef> files, Dictionary<string, string> formData, Action<PSWebResponse> onFinished, Dictionary<string,string> headers = null)
		{
			jobQueue.Enqueue(() => UploadFilesWorker(url, files, formData, onFinished, headers));
		}

		private static bool MyRemoteCertificateValidationCallback(System.Object sender,
        X509Certificate certificate, 
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
	    {
        	// Accepts a server certificate only when the platform reports no SSL policy errors; a
        	// name mismatch or an untrusted chain is rejected.
        	return sslPolicyErrors == SslPolicyErrors.None;
    	}
	}
 }
