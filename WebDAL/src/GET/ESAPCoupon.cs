/*
 * Wraps the generated coupon settlement SOAP client to adjust each HTTP exchange. Outgoing
 * requests get keep-alive switched off and a fixed user agent. When PreAuthenticate is on, a Basic
 * Authorization header is built from the configured credentials and attached to the first request.
 * The response Content-Type is overwritten with text/xml before the base class processes the
 * reply.
 */
using System;
using System.Text;
using System.Net;
using WebDAL.SAPCoupon;

namespace WebDAL.GET
{
    class ESAPCoupon : CouponSettlement_OService
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(uri);

            request.KeepAlive = false;
            request.UserAgent = AIT2CouponingData.Fixwerte.UserAgent;

            if (this.PreAuthenticate)
            {
                // Asks the credential source for the entry matching this URI and the Basic scheme;
                // a null result means nothing is configured for it.
                NetworkCredential credential = this.Credentials.GetCredential(uri, "Basic");

                if (credential != null)
                {
                    // The header value is Base64 of the UTF-8 text "user:password", for example
                    // user "a" with password "b" gives "a:b", sent as "Basic YTpi".
                    byte[] credentialBuffer = new UTF8Encoding().GetBytes(credential.UserName + ":" + credential.Password);
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(credentialBuffer);
                }
                else
                {
                    // With PreAuthenticate on, a missing credential stops the call here, before
                    // any request is sent.
                    throw new ApplicationException("No network credentials");
                }
            }
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            request.ContentType = "application/xml; charset=utf-8";
            WebResponse response = base.GetWebResponse(request);
            // Replaces whatever content type the server declared, so the base class reads the body
            // as UTF-8 XML.
            response.Headers["Content-Type"] = "text/xml; charset=utf-8";
            return response;
        }
    }
}
