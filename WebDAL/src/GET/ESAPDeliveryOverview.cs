/*
 * Wraps the generated delivery overview SOAP client, which returns a list of deliveries. Outgoing
 * requests get keep-alive switched off and a fixed user agent. When PreAuthenticate is on, a Basic
 * Authorization header is built from the configured credentials and attached to the first request.
 * The response Content-Type is forced to text/xml before the base class deserializes the result.
 */
using System;
using System.Text;
using System.Net;
using WebDAL.SAPDeliveryOverview;

namespace WebDAL.GET
{
    public class ESAPDeliveryOverview : DeliveryOverview_OService
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);

            request.KeepAlive = false;
            request.UserAgent = AIT2CouponingData.Fixwerte.UserAgent;

            if (this.PreAuthenticate)
            {
                // Looks up the credential for this URI and the Basic scheme; null means none is
                // configured.
                NetworkCredential credential = this.Credentials.GetCredential(uri, "Basic");

                if (credential != null)
                {
                    // Builds Base64 of the UTF-8 text "user:password", for example "a" and "b"
                    // become "Basic YTpi".
                    byte[] credentialBuffer = new UTF8Encoding().GetBytes(credential.UserName + ":" + credential.Password);
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(credentialBuffer);
                }
                else
                {
                    // A missing credential with PreAuthenticate on stops the call before any
                    // request is sent.
                    throw new ApplicationException("No network credentials");
                }
            }

            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            request.ContentType = "application/xml; charset=utf-8";
            WebResponse response = base.GetWebResponse(request);
            // Overrides the server's declared type so the reply is read as UTF-8 XML.
            response.Headers["Content-Type"] = "text/xml; charset=utf-8";
            return response;
        }
    }
}
