// Stand-in for the generated Exchange web-services proxy (Exchange365WS) that the Exchange part's legacy user/password
// path uses; the server is not reached. FindItem answers from exchange.json in the stand-ins' data folder:
// {"items": [{"id", "subject", "location", "categories": [...], "isAllDayEvent", "start", "end"}]} gives the items
// that overlap the requested calendar view; {"error": {"code", "message"}} gives an error response instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text.Json;
using Stubs.Outside;

namespace Exchange365WS
{
    public class ExchangeServicePortTypeClient
    {
        /// <summary>
        /// The binding and address are dropped, so nothing is sent, whereas the generated WCF
        /// client builds its channel from them.
        /// </summary>
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
        {
        }

        /// <summary>
        /// Credentials set here are never checked, while the real service refuses a call it can't
        /// authenticate.
        /// </summary>
        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public FindItemResponse FindItem(FindItemRequest request)
        {
            // Folder ids, item shape and traversal are not read. Every item in the file is a
            // candidate whatever folder is asked for, and all fields come back even for an IdOnly
            // shape.
            var data = JsonSerializer.Deserialize<ExchangeData>(File.ReadAllText(StubData.PathOf("exchange.json")),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // A request with any view other than a calendar view throws InvalidCastException here,
            // where the real service also accepts other paging views.
            var view = (CalendarViewType)request.FindItem.Item;
            ResponseMessageType message = data.Error != null
                ? new ResponseMessageType { ResponseClass = ResponseClassType.Error, ResponseCode = data.Error.Code, MessageText = data.Error.Message }
                : new FindItemResponseMessageType
                {
                    ResponseClass = ResponseClassType.Success,
                    ResponseCode = "NoError",
                    RootFolder = new FindItemParentType
                    {
                        Item = new ArrayOfRealItemsType
                        {
                            Items = data.Items.Where(i => i.Start < view.EndDate && i.End > view.StartDate)
                                .Take(view.MaxEntriesReturnedSpecified ? view.MaxEntriesReturned : int.MaxValue)
                                .Select(i => new CalendarItemType
                                {
                                    ItemId = new ItemIdType { Id = i.Id }, Subject = i.Subject, Location = i.Location,
                                    Categories = i.Categories, IsAllDayEvent = i.IsAllDayEvent, Start = i.Start, End = i.End
                                }).ToArray<ItemType>()
                        }
                    }
                };
            return new FindItemResponse
            {
                FindItemResponse1 = new FindItemResponseType { ResponseMessages = new ArrayOfResponseMessagesType { Items = new[] { message } } }
            };
        }

        private class ExchangeData
        {
            public List<ExchangeItem> Items { get; set; } = new();
            public ExchangeError Error { get; set; }
        }

        private class ExchangeItem
        {
            public string Id { get; set; }
            public string Subject { get; set; }
            public string Location { get; set; }
            public string[] Categories { get; set; }
            public bool IsAllDayEvent { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }

        private class ExchangeError
        {
            public string Code { get; set; }
            public string Message { get; set; }
        }
    }

    public class FindItemRequest
    {
        public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture,
            object requestServerVersion, DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
        {
            // Only findItem is kept, whereas the generated message contract keeps each header
            // argument for the call.
            FindItem = findItem;
        }

        public FindItemType FindItem { get; }
    }

    public class FindItemResponse
    {
        public FindItemResponseType FindItemResponse1 { get; set; }
    }

    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public class ResponseMessageType
    {
        public ResponseClassType ResponseClass { get; set; }
        public string ResponseCode { get; set; }
        public string MessageText { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class FindItemParentType
    {
        public object Item { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public ItemType[] Items { get; set; }
    }

    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string[] Categories { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType : ItemType
    {
        public string Location { get; set; }
        public bool IsAllDayEvent { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class FindItemType
    {
        public object Item { get; set; }
        public ItemResponseShapeType ItemShape { get; set; }
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
    }

    public class BaseFolderIdType
    {
    }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
    }

    public enum DistinguishedFolderIdNameType { calendar }

    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

    public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

    public enum DateTimePrecisionType { Seconds, Milliseconds }

    public enum ResponseClassType { Success, Warning, Error }
}
