/*
 * Callers prepare the request with Create for a form POST or CreateGet, assign OnCompleted, then
 * call Begin. ResponseCallback receives the response on a pool thread and starts the read loop in
 * ReadCallBack. That loop re-arms itself after each chunk until a read returns zero bytes. The
 * outcome fields ResponseStatus, ErrorCode and ErrorMessage are written from those threads and
 * read by the caller once IsDone is true. The callbacks call OnCompleted directly, so it has to be
 * set before Begin.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Threading;

namespace iTextSimilarity
{
    /// <summary>
    /// State for one asynchronous web request. The response body is read in 1 KB chunks and
    /// decoded as UTF-8 into ResponseData. OnCompleted fires once on success or error, and IsDone
    /// is set after it. A 120-second timeout aborts the request.
    /// </summary>
    public class HttpWebRequestHolder
    {
        public const int BUFFER_SIZE = 1024;
        public const int TIMEOUT_MSECS = 120000;

        public delegate void OnCompletedCallback(object obj);

        public byte[] Buffer;
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream ResponseStream;
        public StringBuilder ResponseData;
        public OnCompletedCallback OnCompleted;
        public bool IsDone;
        /// <summary>
        /// Stays OK on success; failure paths overwrite it, using NotFound when no server status is
        /// available.
        /// </summary>
        public HttpStatusCode ResponseStatus = HttpStatusCode.OK;
        /// <summary>
        /// Keeps UnknownError unless a web exception records its own status or a timeout sets
        /// Timeout.
        /// </summary>
        public WebExceptionStatus ErrorCode = WebExceptionStatus.UnknownError;
        public string ErrorMessage = string.Empty;
        private Decoder m_decoder = Encoding.UTF8.GetDecoder();

        public HttpWebRequestHolder()
        {
            Buffer = new byte[BUFFER_SIZE];
            ResponseData = new StringBuilder();
        }

        /// <summary>
        /// Builds a form-encoded POST and writes the body straight away, so a connection error
        /// while writing returns false with ErrorMessage. The body is postParams.ToString(),
        /// which gives the encoded query form only when the collection came from
        /// HttpUtility.ParseQueryString.
        /// </summary>
        public bool Create( string url, NameValueCollection postParams )
        {
            if (string.IsNullOrEmpty(url))
            {
                ErrorMessage = "Empty URL!";
                return false;
            }

            try
            {
                Request = (HttpWebRequest)WebRequest.Create(url);
            }
            catch( Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }

            Request.Method = "POST";
            Request.ContentType = "application/x-www-form-urlencoded";

            // ContentLength counts UTF-8 bytes, not characters, so one three-byte character adds
            // three to it.
            byte[] data = Encoding.UTF8.GetBytes(postParams.ToString());

            Request.ContentLength = data.Length;
            try
            {
                // Writing the body here, before Begin, means Create itself opens the connection.
                using (System.IO.Stream requestStream = Request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }

            return true;
        }

        public bool CreateGet( string url )
        {
            if (string.IsNullOrEmpty(url))
            {
                ErrorMessage = "Empty URL!";
                return false;
            }

            try
            {
                Request = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
            // Unlike Create, nothing goes over the network until Begin.
            Request.Method = "GET";

            return true;
        }

        /// <summary>
        /// Starts the response wait and returns at once. The 120-second wait is on the handle from
        /// BeginGetResponse, so it limits the time to receive the response, not the later body
        /// reads. Only WebException is caught; other exceptions from BeginGetResponse reach the
        /// caller.
        /// </summary>
        public bool Begin()
        {
            try
            {
                ThreadPool.RegisterWaitForSingleObject(
                    Request.BeginGetResponse(new AsyncCallback(ResponseCallback), this).AsyncWaitHandle,
                    new WaitOrTimerCallback(TimeoutCallback), this, TIMEOUT_MSECS, true);
            }
            catch (WebException exWeb)
            {
                HttpWebResponse response = (HttpWebResponse)exWeb.Response;
                if (response != null)
                {
                    ResponseStatus = response.StatusCode;
                }
                ErrorCode = exWeb.Status;
                ErrorMessage = exWeb.Message;
                return false;
            }
            return true;
        }

        private static void ResponseCallback(IAsyncResult result)
        {
            HttpWebRequestHolder holder = (HttpWebRequestHolder)result.AsyncState;
            HttpWebRequest request = holder.Request;
            bool failed = false;
            try
            {
                // On success no completion is signalled here; OnCompleted runs later from
                // ReadCallBack once the body has been read.
                holder.Response = (HttpWebResponse)request.EndGetResponse(result);
                Stream responseStream = holder.Response.GetResponseStream();
                holder.ResponseStream = responseStream;
                responseStream.BeginRead(holder.Buffer, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), holder);
            }
            catch (WebException exWeb)
            {
                // An HTTP error status such as 404 or 500 arrives as a WebException carrying the
                // response; its status is kept before the response is closed.
                HttpWebResponse response = (HttpWebResponse)exWeb.Response;
                if (response != null)
                {
                    holder.ResponseStatus = response.StatusCode;
                    response.Close();
                }
                else
                {
                    // No response at all (refused, unreachable): the callers' OK test must fail.
                    holder.ResponseStatus = HttpStatusCode.NotFound;
                }
                holder.ErrorCode = exWeb.Status;
                holder.ErrorMessage = exWeb.Message;
                failed = true;
            }
            catch (Exception ex)
            {
                holder.ResponseStatus = HttpStatusCode.NotFound;
                holder.ErrorCode = WebExceptionStatus.UnknownError;
                holder.ErrorMessage = ex.Message;
                failed = true;
            }

            // On failure the read loop never starts, so this is the only place OnCompleted runs
            // for this request.
            if (failed)
            {
                holder.OnCompleted(holder);
                holder.IsDone = true;
            }
        }
        
        private static void ReadCallBack(IAsyncResult result)
        {
            HttpWebRequestHolder holder = (HttpWebRequestHolder)result.AsyncState;
            Stream responseStream = holder.ResponseStream;

            try
            {
                // One decoder serves all chunks, so a multi-byte UTF-8 character split across two
                // reads is kept whole.
                int read = responseStream.EndRead(result);
                // Returning right after BeginRead leaves completion to a later callback.
                // OnCompleted only fires below, after a zero-length read or an error.
                if (read > 0)
                {
                    char[] chars = new char[holder.m_decoder.GetCharCount(holder.Buffer, 0, read)];
                    holder.m_decoder.GetChars(holder.Buffer, 0, read, chars, 0);
                    holder.ResponseData.Append(chars);
                    responseStream.BeginRead(holder.Buffer, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), holder);
                    return;
                }

                responseStream.Close();
            }
            catch (WebException exWeb)
            {
                HttpWebResponse response = (HttpWebResponse)exWeb.Response;

                if (response != null)
                {
                    holder.ResponseStatus = response.StatusCode;
                }
                holder.ErrorCode = exWeb.Status;
                holder.ErrorMessage = exWeb.Message;
            }
            catch (Exception ex)
            {
                holder.ResponseStatus = HttpStatusCode.NotFound;
                holder.ErrorCode = WebExceptionStatus.UnknownError;
                holder.ErrorMessage = ex.Message;
            }
            // Reached both at end of stream and after a read error; the outcome fields tell the
            // two apart.
            holder.OnCompleted(holder);
            holder.IsDone = true;
        }

        /// <summary>
        /// With executeOnlyOnce set, this runs once. timedOut is false when the response arrived in
        /// time, and then nothing happens; on timeout the request is aborted and the error fields
        /// set.
        /// </summary>
        private static void TimeoutCallback(object state, bool timedOut)
        {
            if( timedOut )
            {
                HttpWebRequestHolder holder = (HttpWebRequestHolder)state;
                HttpWebRequest request = holder.Request;
                if (request != null)
                {
                    holder.Request.Abort();
                    holder.IsDone = true;
                }
                holder.ResponseStatus = HttpStatusCode.NotFound;
                holder.ErrorCode = WebExceptionStatus.Timeout;
                holder.ErrorMessage = "Connection time out!";
            }
        }
    }
}
