// Web-reference proxy for the Exchange Web Services calls of ttMailboxes2007: FindFolder, FindItem,
// GetItem and GetAttachment, with the ExchangeImpersonation SOAP header.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ttMailboxes2007.EWS
{
    /// <summary>
    /// Target namespaces of the EWS schema: M for the message wrappers (requests, responses and
    /// their response messages) and T for the shared types. XmlSerializer matches elements by name
    /// and namespace together, so a type tagged with the wrong one writes elements the server
    /// rejects or reads nothing back.
    /// </summary>
    static class Xmlns
    {
        internal const string M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        internal const string T = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Xmlns.M)]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        /// <summary>
        /// Set this before a call to impersonate: the header goes out with each of the four calls
        /// below, and the server acts as the mailbox its ConnectingSID names.
        /// </summary>
        public ExchangeImpersonationType ExchangeImpersonation { get; set; }

        /// <summary>
        /// Document/literal with bare parameters: the request object itself becomes the SOAP body
        /// element m:FindFolder, and the m:FindFolderResponse element of the reply is read back as
        /// the return value; the SOAPAction is the messages namespace plus the operation name. The
        /// other three methods follow the same pattern.
        /// </summary>
        [SoapHeader("ExchangeImpersonation")]
        [SoapDocumentMethod(Xmlns.M + "/FindFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindFolderResponse", Namespace = Xmlns.M)]
        public FindFolderResponseType FindFolder([XmlElement("FindFolder", Namespace = Xmlns.M)] FindFolderType request)
        {
            // Invoke looks up this method's attributes by the name given, so the string has to
            // match the method name; it returns the out values with the return value first, and a
            // SOAP fault in the reply is thrown from here as a SoapException.
            return (FindFolderResponseType)Invoke("FindFolder", new object[] { request })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapDocumentMethod(Xmlns.M + "/FindItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindItemResponse", Namespace = Xmlns.M)]
        public FindItemResponseType FindItem([XmlElement("FindItem", Namespace = Xmlns.M)] FindItemType request)
        {
            return (FindItemResponseType)Invoke("FindItem", new object[] { request })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapDocumentMethod(Xmlns.M + "/GetItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetItemResponse", Namespace = Xmlns.M)]
        public GetItemResponseType GetItem([XmlElement("GetItem", Namespace = Xmlns.M)] GetItemType request)
        {
            return (GetItemResponseType)Invoke("GetItem", new object[] { request })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapDocumentMethod(Xmlns.M + "/GetAttachment", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetAttachmentResponse", Namespace = Xmlns.M)]
        public GetAttachmentResponseType GetAttachment([XmlElement("GetAttachment", Namespace = Xmlns.M)] GetAttachmentType request)
        {
            return (GetAttachmentResponseType)Invoke("GetAttachment", new object[] { request })[0];
        }
    }

    /// <summary>
    /// Written as the t:ExchangeImpersonation element of the SOAP header; deriving from SoapHeader
    /// is what lets ExchangeServiceBinding send it through its ExchangeImpersonation property.
    /// </summary>
    [XmlType(Namespace = Xmlns.T), XmlRoot("ExchangeImpersonation", Namespace = Xmlns.T, IsNullable = false)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ConnectingSIDType
    {
        public string PrimarySmtpAddress { get; set; }
    }

    // Requests

    [XmlType(Namespace = Xmlns.M)]
    public class FindFolderType
    {
        /// <summary>
        /// Members with no namespace of their own take their type's, so this goes out as
        /// m:FolderShape while the BaseShape inside it goes out as t:BaseShape, where the schema
        /// places them.
        /// </summary>
        public FolderResponseShapeType FolderShape { get; set; }
        /// <summary>
        /// The serializer picks each entry's element name from its runtime type: a FolderIdType is
        /// written as t:FolderId and a DistinguishedFolderIdType as t:DistinguishedFolderId, inside
        /// an m:ParentFolderIds wrapper.
        /// </summary>
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Xmlns.T)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Xmlns.T)]
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        /// <summary>
        /// Deep is the only named value and also the default, so even an unset Traversal is written
        /// as Traversal="Deep", which searches every folder below the parents.
        /// </summary>
        [XmlAttribute]
        public FolderQueryTraversalType Traversal { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class FindItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Xmlns.T)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Xmlns.T)]
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        [XmlAttribute]
        public ItemQueryTraversalType Traversal { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class GetItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }
        [XmlArrayItem("ItemId", Namespace = Xmlns.T)]
        public ItemIdType[] ItemIds { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class GetAttachmentType
    {
        public AttachmentResponseShapeType AttachmentShape { get; set; }
        [XmlArrayItem("AttachmentId", Namespace = Xmlns.T)]
        public RequestAttachmentIdType[] AttachmentIds { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class FolderResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class AttachmentResponseShapeType
    {
        public bool IncludeMimeContent { get; set; }
        /// <summary>
        /// XmlSerializer's Specified convention: IncludeMimeContent is written only while this is
        /// true, so setting IncludeMimeContent = true alone sends no element and the server uses
        /// its own default; XmlIgnore keeps the flag itself off the wire.
        /// </summary>
        [XmlIgnore]
        public bool IncludeMimeContentSpecified { get; set; }
    }

    /// <summary>
    /// Member names are written as they stand, so their spelling must match the schema; IdOnly is
    /// 0, so a shape whose BaseShape is never set asks for ids only.
    /// </summary>
    [XmlType(Namespace = Xmlns.T)]
    public enum DefaultShapeNamesType { IdOnly, AllProperties }

    [XmlType(Namespace = Xmlns.T)]
    public enum FolderQueryTraversalType { Deep }

    [XmlType(Namespace = Xmlns.T)]
    public enum ItemQueryTraversalType { Shallow }

    [XmlType(Namespace = Xmlns.T)]
    public enum DistinguishedFolderIdNameType { msgfolderroot }

    /// <summary>
    /// Exists only as the element type of the ParentFolderIds arrays; each entry must be one of the
    /// two subclasses their XmlArrayItem attributes list, or serialization fails.
    /// </summary>
    [XmlType(Namespace = Xmlns.T)]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Xmlns.T)]
    public class FolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class RequestAttachmentIdType
    {
        [XmlAttribute]
        public string Id { get; set; }
    }

    // Responses

    [XmlType(Namespace = Xmlns.M)]
    public class BaseResponseMessageType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class FindFolderResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Xmlns.M)]
    public class FindItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Xmlns.M)]
    public class GetItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Xmlns.M)]
    public class GetAttachmentResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Xmlns.M)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// No wrapper element: the messages are direct children of m:ResponseMessages, and each
        /// element's name picks the subclass to build, so a GetItemResponseMessage becomes an
        /// ItemInfoResponseMessageType. Callers cast each entry to the subclass of their call;
        /// message elements of any other name are not mapped and are skipped.
        /// </summary>
        [XmlElement("FindFolderResponseMessage", typeof(FindFolderResponseMessageType))]
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        [XmlElement("GetItemResponseMessage", typeof(ItemInfoResponseMessageType))]
        [XmlElement("GetAttachmentResponseMessage", typeof(AttachmentInfoResponseMessageType))]
        public ResponseMessageType[] Items { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class ResponseMessageType
    {
        /// <summary>
        /// Only the class is read; the ResponseCode and MessageText the server sends are not
        /// mapped. Text other than Success, Warning or Error makes the whole response fail to
        /// deserialize.
        /// </summary>
        [XmlAttribute]
        public ResponseClassType ResponseClass { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public enum ResponseClassType { Success, Warning, Error }

    [XmlType(Namespace = Xmlns.M)]
    public class FindFolderResponseMessageType : ResponseMessageType
    {
        public FindFolderParentType RootFolder { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class ItemInfoResponseMessageType : ResponseMessageType
    {
        public ArrayOfRealItemsType Items { get; set; }
    }

    [XmlType(Namespace = Xmlns.M)]
    public class AttachmentInfoResponseMessageType : ResponseMessageType
    {
        /// <summary>
        /// A t:FileAttachment entry becomes a FileAttachmentType and a t:ItemAttachment entry an
        /// ItemAttachmentType; the runtime type tells them apart.
        /// </summary>
        [XmlArrayItem("FileAttachment", typeof(FileAttachmentType), Namespace = Xmlns.T)]
        [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType), Namespace = Xmlns.T)]
        public AttachmentType[] Attachments { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class FindFolderParentType
    {
        /// <summary>
        /// Only t:Folder entries are mapped; folders reported under any other element name are left
        /// out of the array.
        /// </summary>
        [XmlArrayItem("Folder", typeof(BaseFolderType))]
        public BaseFolderType[] Folders { get; set; }
        [XmlAttribute]
        public int TotalItemsInView { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class BaseFolderType
    {
        public FolderIdType FolderId { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class FindItemParentType
    {
        /// <summary>
        /// The t:Items element is read into an ArrayOfRealItemsType but held as object, so callers
        /// must cast it; it stays null when the reply has no Items element.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// t:Message entries come back as MessageType and t:Item entries as ItemType; both are
        /// ItemType, so the shared members read the same either way.
        /// </summary>
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        public ItemType[] Items { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ItemType
    {
        /// <summary>
        /// Kept as the element's text without decoding; EWS sends MIME content base64-encoded. Null
        /// when the element is absent.
        /// </summary>
        public MimeContentType MimeContent { get; set; }
        public ItemIdType ItemId { get; set; }
        [XmlArrayItem("FileAttachment", typeof(FileAttachmentType))]
        [XmlArrayItem("ItemAttachment", typeof(ItemAttachmentType))]
        public AttachmentType[] Attachments { get; set; }
        /// <summary>
        /// Neither this nor HasAttachments has a Specified flag, so a reply that leaves them out
        /// reads as DateTime.MinValue and false, indistinguishable from those real values.
        /// </summary>
        public DateTime DateTimeCreated { get; set; }
        public bool HasAttachments { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class MessageType : ItemType
    {
    }

    [XmlType(Namespace = Xmlns.T)]
    public class MimeContentType
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class AttachmentType
    {
        public RequestAttachmentIdType AttachmentId { get; set; }
        public string Name { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class FileAttachmentType : AttachmentType
    {
        /// <summary>
        /// byte[] maps to base64Binary, so the serializer decodes the element's text into the raw
        /// file bytes.
        /// </summary>
        public byte[] Content { get; set; }
    }

    [XmlType(Namespace = Xmlns.T)]
    public class ItemAttachmentType : AttachmentType
    {
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        public ItemType Item { get; set; }
    }
}
