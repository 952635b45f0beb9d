// Stand-in for the company's SOAP order service (contract IService at http://tempuri.org/), served
// at http://localhost:62419/Service.svc on HttpListener. It answers the two operations that the
// site calls from the orders data file, and records each receipt in a file. DO_ID and Delivery_ID
// are integers in its contract; a call it cannot read gets a SOAP fault.
//   mono OrderService.exe orders.json   (receipts go to receipts.txt beside the program)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace OrderService
{
    /// <summary>
    /// Each request rereads the orders JSON file, so edits to it show up on the next call without a
    /// restart. The query operation matches DO_ID as text and returns the matching orders as one
    /// compact JSON string. The upload operation parses both ids as integers, checks that the pair
    /// exists, and appends a tab-separated line ending in "true" or "false". An unknown path or
    /// SOAPAction gets status 400.
    /// </summary>
    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/";

        static void Main(string[] args)
        {
            string ordersFile = args[0];
            string receiptsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receipts.txt");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:62419/");
            listener.Start();
            Console.WriteLine("Order service at http://localhost:62419/Service.svc");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    string answer = Answer(ctx.Request, JArray.Parse(File.ReadAllText(ordersFile)), receiptsFile);
                    Reply(ctx.Response, answer == null ? 400 : 200, answer ?? "unknown operation");
                }
                catch (Exception ex)
                {
                    // As the service does, a call it cannot read is answered with a SOAP fault.
                    Reply(ctx.Response, 500, Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message))));
                }
            }
        }

        static string Answer(HttpListenerRequest request, JArray orders, string receiptsFile)
        {
            if (!request.Url.AbsolutePath.Equals("/Service.svc", StringComparison.OrdinalIgnoreCase))
                return null;
            string action = (request.Headers["SOAPAction"] ?? "").Trim('"');
            XElement call = XDocument.Load(request.InputStream).Root.Element(Soap + "Body").Elements().First();
            Func<string, string> arg = name => (string)call.Element(Tempuri + name) ?? "";
            if (action == "http://tempuri.org/IService/Query_DPORDER_Info_By_Scan_DOID")
            {
                var found = new JArray(orders.Where(o => (string)o["DO_ID"] == arg("DO_ID")));
                return Envelope(new XElement(Tempuri + "Query_DPORDER_Info_By_Scan_DOIDResponse",
                    new XElement(Tempuri + "Query_DPORDER_Info_By_Scan_DOIDResult", found.ToString(Newtonsoft.Json.Formatting.None))));
            }
            if (action == "http://tempuri.org/IService/Upload_Delivery_Receipt_Files")
            {
                int doId = int.Parse(arg("DO_ID")), deliveryId = int.Parse(arg("Delivery_ID"));
                string result = orders.Any(o => (int)o["DO_ID"] == doId && (int)o["Delivery_ID"] == deliveryId) ? "true" : "false";
                File.AppendAllText(receiptsFile, string.Join("\t", arg("HR_ID"), arg("Bu_ID"), arg("DO_ID"), arg("FilePathName"), arg("Delivery_ID"), result) + "\n");
                return Envelope(new XElement(Tempuri + "Upload_Delivery_Receipt_FilesResponse",
                    new XElement(Tempuri + "Upload_Delivery_Receipt_FilesResult", new XAttribute(XNamespace.Xmlns + "a", Contract),
                        new XElement(Contract + "Result", result))));
            }
            return null;
        }

        static string Envelope(XElement response)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", response)).ToString(SaveOptions.DisableFormatting);
        }

        static void Reply(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
