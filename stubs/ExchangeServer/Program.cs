// Stand-in for the Exchange Web Services of an Exchange 2007 Client Access server, which can't be had here.
// Serves POST /EWS/Exchange.asmx over HTTPS on localhost and answers FindFolder, FindItem, GetItem and
// GetAttachment from organization.xml (copied beside it by the build), as the mailbox that the
// ExchangeImpersonation header names. Usage: ExchangeServer <port> <certificate.crt> <certificate.key>
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace t = "http://schemas.microsoft.com/exchange/services/2006/types";
XNamespace m = "http://schemas.microsoft.com/exchange/services/2006/messages";
XElement organization = XElement.Load(Path.Combine(AppContext.BaseDirectory, "organization.xml"));
var certificate = X509Certificate2.CreateFromPemFile(args[1], args[2]);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(int.Parse(args[0]), listen => listen.UseHttps(certificate)));
var app = builder.Build();
app.MapPost("/EWS/Exchange.asmx", async (HttpContext http) =>
{
    XDocument request = await XDocument.LoadAsync(http.Request.Body, LoadOptions.None, http.RequestAborted);
    string address = (string)request.Descendants(t + "PrimarySmtpAddress").FirstOrDefault();
    XElement mailbox = organization.Descendants("Mailbox").FirstOrDefault(
        box => string.Equals((string)box.Attribute("PrimarySmtpAddress"), address, StringComparison.OrdinalIgnoreCase));
    XElement operation = request.Root.Element(soap + "Body")?.Elements().FirstOrDefault();
    XElement answer = mailbox == null || operation == null ? null : Answer(operation, mailbox);
    XElement body = answer ?? new XElement(soap + "Fault",
        new XElement("faultcode", "soap:Client"),
        new XElement("faultstring", mailbox == null ? "The impersonated address '" + address + "' has no mailbox." : "The request is not supported."));
    http.Response.StatusCode = answer == null ? 500 : 200;
    http.Response.ContentType = "text/xml; charset=utf-8";
    var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
        new XAttribute(XNamespace.Xmlns + "m", m), new XAttribute(XNamespace.Xmlns + "t", t), new XElement(soap + "Body", body));
    await http.Response.WriteAsync(envelope.ToString(SaveOptions.DisableFormatting));
});
app.Run();

// The response to one operation, or null when the operation is not one of the four.
XElement Answer(XElement operation, XElement mailbox)
{
    string name = operation.Name.LocalName;
    IEnumerable<XElement> messages;
    switch (name)
    {
        case "FindFolder":
            var folders = mailbox.Descendants("Folder").ToList();
            messages = new[] { Success(name, new XElement(m + "RootFolder",
                new XAttribute("TotalItemsInView", folders.Count), new XAttribute("IncludesLastItemInRange", true),
                new XElement(t + "Folders", folders.Select(folder => new XElement(t + "Folder", Id("FolderId", folder)))))) };
            break;
        case "FindItem":
            messages = Each(operation, mailbox, "FolderId", ["Folder"], folder => new XElement(m + "RootFolder",
                new XAttribute("TotalItemsInView", folder.Elements("Item").Count()), new XAttribute("IncludesLastItemInRange", true),
                new XElement(t + "Items", folder.Elements("Item").Select(item => new XElement(t + "Message", Id("ItemId", item))))));
            break;
        case "GetItem":
            messages = Each(operation, mailbox, "ItemId", ["Item"], item => new XElement(m + "Items", new XElement(t + "Message",
                Id("ItemId", item),
                item.HasElements ? new XElement(t + "Attachments", item.Elements().Select(attachment => Attachment(attachment))) : null,
                new XElement(t + "DateTimeCreated", (string)item.Attribute("Created")),
                new XElement(t + "HasAttachments", item.HasElements))));
            break;
        case "GetAttachment":
            bool mime = (bool?)operation.Descendants(t + "IncludeMimeContent").FirstOrDefault() == true;
            messages = Each(operation, mailbox, "AttachmentId", ["FileAttachment", "ItemAttachment"], attachment => new XElement(m + "Attachments",
                Attachment(attachment,
                    attachment.Name == "FileAttachment"
                        ? new XElement(t + "Content", Base64(attachment.Value))
                        : new XElement(t + "Message", mime ? new XElement(t + "MimeContent", new XAttribute("CharacterSet", "UTF-8"), Base64(attachment.Value)) : null))));
            break;
        default:
            return null;
    }
    return new XElement(m + name + "Response", new XElement(m + "ResponseMessages", messages));
}

// One response message per id of the request, in its order: the element that the mailbox holds with
// that id (of one of the given kinds), or an error where it holds none or only a Deleted one.
IEnumerable<XElement> Each(XElement operation, XElement mailbox, string idName, string[] kinds, Func<XElement, XElement> content)
{
    string name = operation.Name.LocalName;
    foreach (XElement id in operation.Descendants(t + idName))
    {
        XElement found = mailbox.Descendants().FirstOrDefault(element => kinds.Contains(element.Name.LocalName)
            && (string)element.Attribute("Id") == (string)id.Attribute("Id") && element.Attribute("Deleted") == null);
        yield return found == null
            ? new XElement(m + name + "ResponseMessage", new XAttribute("ResponseClass", "Error"),
                new XElement(m + "MessageText", "The specified object was not found in the store."),
                new XElement(m + "ResponseCode", "ErrorItemNotFound"))
            : Success(name, content(found));
    }
}

XElement Success(string name, XElement content) =>
    new XElement(m + name + "ResponseMessage", new XAttribute("ResponseClass", "Success"), new XElement(m + "ResponseCode", "NoError"), content);

XElement Id(string idName, XElement element) => new XElement(t + idName, new XAttribute("Id", (string)element.Attribute("Id")));

// A FileAttachment or ItemAttachment element with the attachment's id and name, then what follows.
XElement Attachment(XElement attachment, params object[] more) =>
    new XElement(t + attachment.Name.LocalName, Id("AttachmentId", attachment), new XElement(t + "Name", (string)attachment.Attribute("Name")), more);

string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
