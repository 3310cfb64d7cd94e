/*
 * Fetches calendar items in a date range from the Office 365 Exchange Web Services endpoint using
 * basic authentication. The public method builds the SOAP client and a calendar view, then passes
 * both to the private overload, which runs a shallow FindItem on the calendar folder and unwraps
 * the first response message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

            // Transport mode keeps the SOAP message on HTTPS while the basic credentials travel in
            // the HTTP header.
            var binding = new BasicHttpBinding
            {
                Security =
                {
                    Mode = BasicHttpSecurityMode.Transport,
                    Transport = { ClientCredentialType = HttpClientCredentialType.Basic }
                }
            };
            var address = new EndpointAddress(url);
            var client = new ExchangeServicePortTypeClient(binding, address);
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 5000,
                MaxEntriesReturnedSpecified = true,
            };

            return GetCalendarItems(client, calendarView);
        }

        private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType view)
        {
            var request = new FindItemType
            {
                Item = view,
                ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
                ParentFolderIds = new[] { new DistinguishedFolderIdType() },
                Traversal = ItemQueryTraversalType.Shallow,
            };
            ((DistinguishedFolderIdType)request.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;

            var response = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, request));
            // Any class other than Success, warnings included, throws with that message's code and
            // text.
            if (response.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception(string.Format("Failed to fetch events from Exchange365. Response code: {0}, Message: {1}", response.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, response.FindItemResponse1.ResponseMessages.Items[0].MessageText));
            }
            var findItemResponseMessageType = (FindItemResponseMessageType)response.FindItemResponse1.ResponseMessages.Items[0];
            var items = (ArrayOfRealItemsType)findItemResponseMessageType.RootFolder.Item;

            // Null Items means no events fell in the range; Cast is deferred, so a non-calendar
            // item throws only when enumerated.
            return items.Items != null ? items.Items.Cast<CalendarItemType>() : new CalendarItemType[0];
        }
    }
}
