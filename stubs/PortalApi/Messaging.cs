// Stand-in for the portal API server, built for running the app here: notifications (list, by id,
// create, send an update, history), member and group search, categories and delivery methods.
using Newtonsoft.Json.Linq;

namespace PortalApi;

public sealed partial class PortalServer
{
    // A notification's history is its Updates list: the first holds the original message, the
    // last the current message, date and broadcast status.

    /// <summary>Every notification of the app id, newest update first.</summary>
    JObject Notifications(Call c)
    {
        var all = Str(c.D, "NotificationAppId") == Str(Data["NotificationAppId"]) ? List("Notifications") : [];
        var sorted = all.OrderByDescending(n => Str(Updates(n).LastOrDefault(), "UpdatedOn"), StringComparer.Ordinal)
            .ThenByDescending(n => Int(n, "Id"));
        return Ok(c, new JArray(sorted.Select(NotificationItem)));
    }

    JObject NotificationById(Call c)
    {
        var id = Str(c.D, "NotificationId");
        var n = Find("Notifications", "Id", id);
        if (n == null)
            return Fail(c, $"Notification {id} was not found");
        var item = NotificationItem(n);
        item.Merge(new JObject
        {
            ["NotificationId"] = n["Id"], ["IsHTML"] = false, ["HTMLMessage"] = null, ["NotificationRecurrence"] = null,
            ["SenderEmail"] = n["SenderEmail"], ["SenderId"] = n["SenderId"],
        });
        item["NotificationMembers"] = new JArray(Arr(n["MemberIds"]).Select(m => Find("Members", "Id", Str(m))).OfType<JObject>()
            .Select(m => new JObject
            {
                ["NotificationMemberId"] = $"{id}-{Str(m, "Id")}", ["PersonId"] = m["Id"],
                ["PersonFirstName"] = m["FirstName"], ["PersonLastName"] = m["LastName"],
            }));
        item["NotificationGroups"] = new JArray(Arr(n["GroupIds"]).Select(g => Find("Groups", "Id", Str(g))).OfType<JObject>()
            .Select(g => Pick(g, "Id", "GroupName")));
        item["NotificationDeliveryMethods"] = new JArray(Arr(n["DeliveryMethods"])
            .Select(p => Find("DeliveryMethods", "DeliveryMethodPromptId", Str(p))).OfType<JObject>()
            .Select((m, i) => new JObject
            {
                ["NotificationDeliveryMethodId"] = $"{id}-{Str(m, "DeliveryMethodPromptId")}",
                ["DeliveryMethodSequenceId"] = (i + 1).ToString(Inv),
                ["DeliveryMethodName"] = m["DeliveryMethodName"], ["DeliveryMethodPromptId"] = m["DeliveryMethodPromptId"],
            }));
        item["NoticicationFileAttachments"] = new JArray();
        return Ok(c, item);
    }

    JObject CreateNotificationUpdate(Call c)
    {
        var id = Str(c.D, "NotificationId");
        var n = Find("Notifications", "Id", id);
        if (n == null)
            return Fail(c, $"Notification {id} was not found", false);
        var message = Str(c.D, "Message");
        if (string.IsNullOrWhiteSpace(message))
            return Fail(c, "Please enter the message of the update", false);
        var updates = Updates(n);
        updates.Add(NewUpdate($"{id}-{updates.Count + 1}", message, FullName(c.User), 2));
        return Ok(c, true);
    }

    /// <summary>Groups whose name contains the text, ignoring case.</summary>
    JObject Groups(Call c)
    {
        var text = Str(c.D, "GroupName") ?? "";
        var groups = List("Groups").Where(g => (Str(g, "GroupName") ?? "").Contains(text, StringComparison.OrdinalIgnoreCase));
        return Ok(c, new JArray(groups.OrderBy(g => Str(g, "GroupName"), StringComparer.OrdinalIgnoreCase).Select(g => Pick(g, "Id", "GroupName"))));
    }

    /// <summary>Members whose first name starts with the text, ignoring case.</summary>
    JObject Members(Call c)
    {
        var text = Str(c.D, "FirstName") ?? "";
        var members = List("Members").Where(m => (Str(m, "FirstName") ?? "").StartsWith(text, StringComparison.OrdinalIgnoreCase))
            .Select(m => new JObject
            {
                ["Id"] = m["Id"], ["FirstName"] = m["FirstName"], ["LastName"] = m["LastName"], ["DisplayName"] = FullName(m),
            });
        return Ok(c, new JArray(members.OrderBy(m => Str(m, "DisplayName"), StringComparer.OrdinalIgnoreCase)));
    }

    JObject CreateNotification(Call c)
    {
        var d = c.D;
        string? title = Str(d, "Title"), message = Str(d, "Message"), eventId = Str(d, "EventId");
        if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(message))
            return Fail(c, "Please enter a title and a message", false);
        var members = Arr(Get(d, "MemberIds")).Select(Str).ToList();
        var groups = Arr(Get(d, "GroupIds")).Select(Str).ToList();
        var methods = Arr(Get(d, "DeliveryMethods")).Select(Str).ToList();
        var unknown = members.Where(m => Find("Members", "Id", m) == null).Select(m => $"member {m}")
            .Concat(groups.Where(g => Find("Groups", "Id", g) == null).Select(g => $"group {g}"))
            .Concat(methods.Where(p => Find("DeliveryMethods", "DeliveryMethodPromptId", p) == null).Select(p => $"delivery method {p}"))
            .FirstOrDefault();
        if (unknown != null)
            return Fail(c, $"Unknown {unknown}", false);
        if (members.Count + groups.Count == 0)
            return Fail(c, "Please pick at least one member or group", false);
        if (!string.IsNullOrEmpty(eventId) && Find("Events", "EventId", eventId) == null)
            return Fail(c, $"Event {eventId} was not found", false);

        var id = ((List("Notifications").Max(n => Int(n, "Id")) ?? 5000) + 1).ToString(Inv);
        var sendNow = Str(d, "SendNow")?.Trim().ToLowerInvariant() is "true" or "1" or "yes";
        var senderId = Str(d, "SenderId");
        var senderEmail = Str(d, "SenderEmail");
        ((JArray)Data["Notifications"]!).Add(new JObject
        {
            ["Id"] = id,
            ["Title"] = title.Trim(),
            ["EventId"] = string.IsNullOrEmpty(eventId) ? null : eventId,
            ["NotificationTypeId"] = 1,
            ["CategoryId"] = 0,
            ["SenderId"] = string.IsNullOrEmpty(senderId) ? Str(c.User, "UserId") : senderId,
            ["SenderEmail"] = string.IsNullOrEmpty(senderEmail) ? Str(c.User, "EmailId") : senderEmail,
            ["MemberIds"] = new JArray(members.Select(m => int.Parse(m!, Inv))),
            ["GroupIds"] = new JArray(groups),
            ["DeliveryMethods"] = new JArray(methods.Select(p => int.Parse(p!, Inv))),
            ["Updates"] = new JArray(NewUpdate($"{id}-1", message, FullName(c.User), sendNow ? 2 : 1)),
        });
        return Ok(c, true);
    }

    JObject Categories(Call c) => Ok(c, new JArray(List("Categories").Select(x => Pick(x, "CategoryId", "CategoryName"))));

    JObject DeliveryMethods(Call c) =>
        Ok(c, new JArray(List("DeliveryMethods").Select(x => Pick(x, "DeliveryMethodPromptId", "DeliveryMethodName"))));

    /// <summary>The updates of a notification, newest first.</summary>
    JObject NotificationHistory(Call c)
    {
        var id = Str(c.D, "NotificationId");
        var n = Find("Notifications", "Id", id);
        if (n == null)
            return Fail(c, $"Notification {id} was not found");
        var appId = Str(c.D, "NotificationAppId");
        if (!string.IsNullOrEmpty(appId) && appId != Str(Data["NotificationAppId"]))
            return Fail(c, $"Notification app {appId} was not found");
        return Ok(c, new JArray(Updates(n).OfType<JObject>().Reverse().Select(u => new JObject
        {
            ["NotificationMessageId"] = u["Id"], ["NotificationId"] = n["Id"], ["EventId"] = n["EventId"],
            ["Message"] = u["Message"], ["Title"] = n["Title"], ["CreatedByName"] = u["CreatedByName"],
            ["BroadcastStatusId"] = u["BroadcastStatusId"],
            ["BroadcastStatusName"] = Str(Find("BroadcastStatuses", "Id", Str(u, "BroadcastStatusId")), "Name"),
            ["UpdatedOn"] = u["UpdatedOn"],
            ["NotificationAppId"] = Data["NotificationAppId"],
        })));
    }

    /// <summary>The list item of GetNotifications, also the base of GetNotificationById.</summary>
    JObject NotificationItem(JObject n)
    {
        var updates = Updates(n);
        JToken? first = updates.FirstOrDefault(), last = updates.LastOrDefault();
        return new JObject
        {
            ["Id"] = n["Id"], ["EventId"] = n["EventId"],
            ["EventName"] = Str(Find("Events", "EventId", Str(n, "EventId")), "EventName"),
            ["NotificationTypeId"] = n["NotificationTypeId"],
            ["NotificationTypeName"] = Str(Find("NotificationTypes", "Id", Str(n, "NotificationTypeId")), "Name"),
            ["NotificationCategoryId"] = n["CategoryId"],
            ["NotificationCategoryName"] = Str(Find("Categories", "CategoryId", Str(n, "CategoryId")), "CategoryName"),
            ["BroadcastStatusId"] = Int(last, "BroadcastStatusId") ?? 0,
            ["BroadcastStatusName"] = Str(Find("BroadcastStatuses", "Id", Str(last, "BroadcastStatusId")), "Name"),
            ["NotificationLastUpdatedOn"] = Str(last, "UpdatedOn") ?? "2000-01-01T00:00:00",
            ["NotificationMessage"] = Str(first, "Message"),
            ["NotificationTitle"] = n["Title"],
            ["NotificationMessageMessage"] = Str(last, "Message"),
            ["NotificationMessageTitle"] = n["Title"],
            ["NotificationAppId"] = Data["NotificationAppId"],
            ["RecurrenceId"] = null, ["IsRecurrence"] = false, ["IsRecurrenceClosed"] = false,
        };
    }

    static JArray Updates(JObject n)
    {
        if (n["Updates"] is not JArray updates)
        {
            n["Updates"] = updates = new JArray();
        }
        return updates;
    }

    static JObject NewUpdate(string id, string message, string by, int broadcastStatusId) => new()
    {
        ["Id"] = id, ["Message"] = message, ["CreatedByName"] = by, ["BroadcastStatusId"] = broadcastStatusId, ["UpdatedOn"] = Now(),
    };
}
