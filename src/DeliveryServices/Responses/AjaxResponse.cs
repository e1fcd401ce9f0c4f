/*
 * Turns a web response into strings handed to a browser window: the body as text or, for image
 * content, the result of saving it to a file, plus the numeric status, the token and a filtered
 * header list. The base constructor first classifies the response and calls ProcessFailureResponse
 * on failure. ProcessAjaxResponse then runs from this constructor and overwrites Status with its
 * own mapping, so the base classification does not survive.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using System.IO;
    using System.Net;
    using System.Text;

    using BaseClassLibrary.IO;

    using Model;

    using Logger;

    /// <summary>
    /// This handles requests requiring an AJAX form.  The response is just serialized as a string
    /// (or saved to a file for image content) and passed directly to the browser window, together
    /// with the relevant response headers.
    /// </summary>
    public class AjaxResponse : AbstractProcessedResponse
    {
        public string ResponseHeaders { get; set; }
        public string ResponseBody { get; set; }
        public bool Success { get; set; }

        /// <summary>
        /// This string property hides the ResponseStatus enum inside the class, which is why the
        /// enum is written as Responses.ResponseStatus below.
        /// </summary>
        public string ResponseStatus { get; set; }
        public string ResponseToken { get; set; }

        /// <summary>
        /// ProcessAjaxResponse runs inside the constructor, so the save always uses this default;
        /// assigning FileSystem afterwards does not change how the response was handled.
        /// </summary>
        public IFileSystem FileSystem { get; set; } = new FileSystem(new LiveFile(), new LiveDirectory());
        public AjaxResponse(DSWebResponse response, string saveAsFile)
            : base(response)
        {
            ProcessAjaxResponse(saveAsFile);
        }

        private void ProcessAjaxResponse(string saveAsFile)
        {
            // The numeric code as text; for example, a 404 becomes "404".
            ResponseStatus = ((int)Response.Status).ToString();
            var content = Response.Content;
            ResponseToken = Response.Token;
            try
            {
                var fileType = ContentType.GetImageFileType(Response.ContentType);
                // The content is saved as a file only when a file name was given, the status is
                // 200 and the content type maps to an image file type; every other case reads it
                // as text.
                if (!string.IsNullOrEmpty(saveAsFile) && (Response.Status == HttpStatusCode.OK) && !string.IsNullOrEmpty(fileType))
                {
                    Tracer.Web.Trace("Contenttype = {0}, Filetype = {1}", Response.ContentType, fileType);
                    // ResponseBody then holds what SaveAjaxResponseAsFile returns rather than the
                    // content itself.
                    ResponseBody = FileSystem.SaveAjaxResponseAsFile(saveAsFile, fileType, new MemoryStream(content), Config.WebStoreDirectory, Config.PwaSupport == PwaSupportCapability.None);
                }
                else
                {
                    using var streamReader = new StreamReader(new MemoryStream(content));
                    ResponseBody = streamReader.ReadToEnd();
                    Tracer.Web.Trace("Response len= {0}", ResponseBody.Length);
                }

                StringBuilder responseHeaderBuilder = null;
                // Only headers whose names start with X-Obrotro-Application or
                // ObrotroWebReceiver-Authenticate are passed on, joined with "\n" as
                // "name:value".
                foreach (var key in Response.Headers.AllKeys)
                {   if (key.StartsWith("X-Obrotro-Application", System.StringComparison.OrdinalIgnoreCase) || key.StartsWith("ObrotroWebReceiver-Authenticate", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.Web.Trace("Add response header: {0}", key);
                        // The first matching header starts the builder and each later one is
                        // appended after "\n", for example
                        // "X-Obrotro-Application-A:1\nObrotroWebReceiver-Authenticate:x"; with no
                        // match, ResponseHeaders stays null.
                        if (responseHeaderBuilder == null)
                        {
                            responseHeaderBuilder = new StringBuilder(key + ":" + Response.Headers[key]);
                        }
                        else
                        {
                            responseHeaderBuilder.Append("\n" + key + ":" + Response.Headers[key]);
                        }
                    }

                }
                ResponseHeaders = ((responseHeaderBuilder != null) ? responseHeaderBuilder.ToString() : null);
                // Any status from 200 to 399 counts as success here, redirects included, which is
                // wider than the base check of 200 or 204.
                if ((int)Response.Status >= 200 && (int)Response.Status < 400)
                {
                    Success = true;
                    Status = Responses.ResponseStatus.Success;
                }
                else if (Response.Status == HttpStatusCode.Unauthorized)
                {
                    Success = false;
                    Status = Responses.ResponseStatus.CredentialsError;
                    Tracer.DServices.Error("ProcessAjaxResponse returned unauthorized credentials error with Status = {0}", Response.Status);
                }
                else if (Response.Status == HttpStatusCode.ServiceUnavailable)
                {
                    Success = false;
                    Status = Responses.ResponseStatus.ServiceUnavailable;
                    Tracer.DServices.Error("ProcessAjaxResponse returned serviceUnavailable error with Status = {0}", Response.Status);
                }
                else if (Response.Status.ToString() == DSWebResponse.GenericFetchError.ToString())
                {
                    Success = false;
                    Status = Responses.ResponseStatus.RequestTimeout;
                    Tracer.DServices.Error("ProcessAjaxResponse returned Request timed out upon no response with Status = {0}", Response.Status);
                }
                else
                {
                    Success = false;
                    Status = Responses.ResponseStatus.GeneralError;
                    Tracer.DServices.Error("ProcessAjaxResponse returned error with Status = {0}", Response.Status);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, such as a null Content making the MemoryStream constructor throw,
                // only clears Success; Status keeps whatever was set before the throw.
                Tracer.DServices.Error(ex, "Exception whilst handing ajax response");
                Success = false;
            }
        }

        /// <summary>
        /// Nothing to do here, since all success handling happens in ProcessAjaxResponse.
        /// </summary>
        protected override void ProcessSuccessResponse()
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Ajax request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
