// Stand-in for the portal API server, built for running the app here: user identity, sub-forms,
// views and the service statuses of their facilities (read and update).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace PortalApi;

public sealed partial class PortalServer
{
    // Ids the app gets are derived from the seed's: a status id is "<ServiceId>-<StatusId>" so that
    // it belongs to one service only. A service's
    // ServiceStatusId names its current status record, "SS-<ServiceId>-<Version>": each save makes
    // a new one, and a save sending an older one is refused, as the app sends no version.

    JObject UserIdentity(Call c)
    {
        var u = c.User;
        var apps = Arr(u["Applications"]).Select(id => new JObject
        {
            ["Id"] = id, ["Name"] = Str(Find("Applications", "Id", Str(id)), "Name"), ["Roles"] = new JArray(),
        });
        return Ok(c, new JObject
        {
            ["UserId"] = u["UserId"], ["FirstName"] = u["FirstName"], ["MiddleName"] = null, ["LastName"] = u["LastName"],
            ["FullName"] = FullName(u), ["EmailId"] = u["EmailId"], ["PhoneNumber"] = null,
            ["FetchFull"] = true, ["RightPermission"] = 1, ["DataView"] = 1, ["IsUserAuthenticated"] = true,
            ["Applications"] = new JArray(apps), ["UserFacilities"] = new JArray(), ["UserRegions"] = new JArray(),
        });
    }

    JObject SubForms(Call c) =>
        Ok(c, new JArray(List("SubForms").Select(s => Pick(s, "SubFormId", "SubFormName"))));

    JObject Views(Call c)
    {
        var id = Str(c.D, "SubFormId");
        var subForm = Find("SubForms", "SubFormId", id);
        if (subForm == null)
            return Fail(c, $"Sub-form {id} was not found");
        var views = Arr(subForm["ViewIds"]).Select(v => Find("Views", "ViewId", Str(v))).OfType<JObject>();
        return Ok(c, new JArray(views.OrderBy(v => Int(v, "SortOrder")).Select(v => Pick(v, "SortOrder", "ViewId", "ViewName"))));
    }

    JObject ViewDetails(Call c)
    {
        var id = Str(c.D, "ViewId");
        var view = Find("Views", "ViewId", id);
        if (view == null)
            return Fail(c, $"View {id} was not found");
        var facilities = Arr(view["FacilityIds"]).Select(f => Find("Facilities", "FacilityId", Str(f))).OfType<JObject>();
        return Ok(c, new JArray(facilities.Select(f => new JObject
        {
            ["FacilityId"] = f["FacilityId"], ["FacilityName"] = f["FacilityName"],
            ["Tier"] = Int(f, "Tier") ?? 0, ["TierDisplay"] = $"Tier {Int(f, "Tier") ?? 0}",
            ["Comments"] = Str(f, "Comments") ?? "", ["RegionId"] = f["RegionId"], ["CanEdit"] = true,
            ["LastUpdatedDate"] = f["LastUpdatedDate"],
            ["VwDBReadServiceStatusLites"] = new JArray(Services(f).Select((s, i) => new JObject
            {
                ["ServiceId"] = s["ServiceId"], ["ServiceName"] = s["ServiceName"], ["ServiceSortOrder"] = i + 1,
                ["CurrentStatusId"] = StatusId(s, Str(s, "StatusId")),
                ["CurrentStatusValue"] = Str(s, "Value") ?? "",
                ["CurrentStatusColor"] = StatusColor(s),
                ["CurrentStatusComment"] = Str(s, "Comment") ?? "",
                ["StatusLastUpdatedOn"] = s["UpdatedOn"],
                ["CurrentReason"] = Str(Find("Reasons", "ReasonId", Str(s, "ReasonId")), "ReasonName"),
            })),
        })));
    }

    JObject ServiceStatus(Call c)
    {
        var error = FindViewFacility(c.D, out var view, out var f);
        if (error != null)
            return Fail(c, error);
        var viewId = Str(view, "ViewId");
        var services = Services(f!).Select((s, i) =>
        {
            var serviceId = Str(s, "ServiceId");
            var statuses = Bool(s, "IsMultiType")
                ? Arr(s["StatusIds"]).Select(x => Find("Statuses", "StatusId", Str(x))).OfType<JObject>().ToList()
                : [];
            return new JObject
            {
                ["ServiceId"] = serviceId, ["ServiceName"] = s["ServiceName"], ["ServiceSortOrder"] = i + 1,
                ["IsMultiType"] = Bool(s, "IsMultiType"), ["HoldNumericOnly"] = Bool(s, "HoldNumericOnly"),
                ["HasStatusesConfigured"] = statuses.Count > 0, ["ServiceStatusVersion"] = Int(s, "Version") ?? 0,
                ["ViewServiceId"] = $"{viewId}-{serviceId}", ["ServiceStatusId"] = ServiceStatusId(s),
                ["ReasonId"] = Str(s, "ReasonId"), ["CurrentStatusValue"] = Str(s, "Value") ?? "",
                ["CurrentServiceComment"] = Str(s, "Comment") ?? "", ["StatusColor"] = StatusColor(s),
                ["VwDBViewServiceStatusLites"] = new JArray(statuses.Select(st =>
                {
                    var statusId = StatusId(s, Str(st, "StatusId"));
                    var isChecked = Str(st, "StatusId") == Str(s, "StatusId");
                    var reasons = Arr(st["ReasonIds"]).Select(r => Find("Reasons", "ReasonId", Str(r))).OfType<JObject>().ToList();
                    return new JObject
                    {
                        ["StatusId"] = statusId, ["StatusName"] = st["StatusName"], ["StatusColor"] = st["StatusColor"],
                        ["ServiceId"] = serviceId, ["ViewServiceStatusId"] = $"{viewId}-{statusId}",
                        ["IsStatusChecked"] = isChecked, ["HasReasonsConfigured"] = reasons.Count > 0,
                        ["ReasonId"] = isChecked ? Str(s, "ReasonId") : null,
                        ["VwDBViewServiceStatusReasonLites"] = new JArray(reasons.Select(r => new JObject
                        {
                            ["ReasonId"] = r["ReasonId"], ["ReasonName"] = r["ReasonName"],
                            ["ViewServiceStatusReasonId"] = $"{statusId}-{Str(r, "ReasonId")}",
                        })),
                    };
                })),
            };
        });
        return Ok(c, new JObject
        {
            ["ViewId"] = viewId, ["ViewName"] = view!["ViewName"], ["ViewFixed"] = false,
            ["FacilityId"] = f!["FacilityId"], ["FacilityName"] = f["FacilityName"],
            ["FacilityComments"] = Str(f, "Comments") ?? "",
            ["ViewFacilityId"] = $"{viewId}-{Str(f, "FacilityId")}",
            ["VwDBServiceStatusLites"] = new JArray(services),
        });
    }

    /// <summary>
    /// Checks every entry first and then stores them all, or none. The request carries no
    /// ServiceStatusVersion, so an entry whose ServiceStatusId is not the service's current one
    /// (someone saved the service since it was loaded) refuses the save; storing bumps the version.
    /// </summary>
    JObject UpdateServiceStatus(Call c)
    {
        var d = c.D;
        var error = FindViewFacility(d, out var view, out var f);
        if (error != null)
            return Fail(c, error, false);
        var viewFacilityId = Str(d, "ViewFacilityId");
        if (!string.IsNullOrEmpty(viewFacilityId) && viewFacilityId != $"{Str(view, "ViewId")}-{Str(f, "FacilityId")}")
            return Fail(c, $"ViewFacilityId {viewFacilityId} does not match the view and facility", false);

        var changes = new List<(JObject Service, string? StatusId, string Value, string? ReasonId, string Comment)>();
        foreach (var e in Arr(Get(d, "EditServiceRequests")))
        {
            var serviceId = Str(e, "ServiceId");
            var s = Services(f!).FirstOrDefault(x => Str(x, "ServiceId") == serviceId);
            if (s == null)
                return Fail(c, $"Service {serviceId} is not a service of {Str(f, "FacilityName")}", false);
            var name = Str(s, "ServiceName");
            if (Str(e, "ServiceStatusId") != ServiceStatusId(s))
                return Fail(c, $"{name} was changed by someone else since it was loaded; reload and try again", false);
            var comment = Str(e, "Comment") ?? "";
            if (Bool(s, "IsMultiType"))
            {
                var sent = Str(e, "StatusId") ?? "";
                var prefix = serviceId + "-";
                var statusId = sent.StartsWith(prefix, StringComparison.Ordinal) ? sent.Substring(prefix.Length) : null;
                var status = Arr(s["StatusIds"]).Any(x => Str(x) == statusId) ? Find("Statuses", "StatusId", statusId) : null;
                if (status == null)
                    return Fail(c, $"Status {sent} is not a status of {name}", false);
                var reasonId = Str(e, "ReasonId");
                reasonId = string.IsNullOrEmpty(reasonId) ? null : reasonId;
                if (reasonId != null && !Arr(status["ReasonIds"]).Any(x => Str(x) == reasonId))
                    return Fail(c, $"Reason {reasonId} does not apply to status {Str(status, "StatusName")}", false);
                changes.Add((s, statusId, Str(status, "StatusName")!, reasonId, comment));
            }
            else if (Bool(s, "HoldNumericOnly"))
            {
                var value = Str(e, "StatusValue")?.Trim() ?? "";
                if (!decimal.TryParse(value, NumberStyles.AllowDecimalPoint, Inv, out _))
                    return Fail(c, $"{name} takes a number of 0 or more, not '{value}'", false);
                changes.Add((s, null, value, null, comment));
            }
            else
            {
                return Fail(c, $"{name} has no status to set", false);
            }
        }

        var now = Now();
        foreach (var (s, statusId, value, reasonId, comment) in changes)
        {
            s["StatusId"] = statusId;
            s["Value"] = value;
            s["ReasonId"] = reasonId;
            s["Comment"] = comment;
            s["UpdatedOn"] = now;
            s["UpdatedBy"] = c.User["UserId"];
            Bump(s, "Version");
        }
        if (changes.Count > 0)
        {
            f!["LastUpdatedDate"] = now;
        }
        var comments = Str(d, "FacilityComments");
        if (comments != null)
        {
            f!["Comments"] = comments;
        }
        return Ok(c, true);
    }

    string? FindViewFacility(JToken? d, out JObject? view, out JObject? facility)
    {
        var viewId = Str(d, "ViewId");
        var facilityId = Str(d, "FacilityId");
        view = Find("Views", "ViewId", viewId);
        facility = Find("Facilities", "FacilityId", facilityId);
        if (view == null)
            return $"View {viewId} was not found";
        if (facility == null || !Arr(view["FacilityIds"]).Any(x => Str(x) == facilityId))
            return $"Facility {facilityId} is not in view {Str(view, "ViewName")}";
        return null;
    }

    static IEnumerable<JObject> Services(JObject facility) => Arr(facility["Services"]).OfType<JObject>();

    static string ServiceStatusId(JObject service) => $"SS-{Str(service, "ServiceId")}-{Int(service, "Version") ?? 0}";

    static string? StatusId(JObject service, string? statusId) => statusId == null ? null : $"{Str(service, "ServiceId")}-{statusId}";

    string? StatusColor(JObject service) =>
        Str(Find("Statuses", "StatusId", Str(service, "StatusId")), "StatusColor") ?? Str(Data["NumericColor"]);

    static JObject Pick(JObject o, params string[] names) => new(names.Select(n => new JProperty(n, o[n])));
}
