// Stand-in for the portal API server, built for running the app here: facility types, regions,
// the hospital census dashboard and the census of hospitals and other facilities (read and save).
using Newtonsoft.Json.Linq;

namespace PortalApi;

public sealed partial class PortalServer
{
    const string HospitalType = "2";

    JObject FacilityTypes(Call c) => Ok(c, new JArray(List("FacilityTypes").Select(t => Pick(t, "Key", "Value"))));

    /// <summary>The regions that hold at least one facility of the type.</summary>
    JObject Regions(Call c)
    {
        var typeId = Str(Get(c.D, "InputParams"), "FacilityTypeId");
        if (Find("FacilityTypes", "Key", typeId) == null)
            return Fail(c, $"Facility type {typeId} was not found");
        var facilities = List("Facilities").Where(f => Str(f, "FacilityTypeId") == typeId).ToList();
        var regions = List("Regions").Where(r => facilities.Any(f => Str(f, "RegionId") == Str(r, "Key")));
        return Ok(c, new JArray(regions.OrderBy(r => Int(r, "Key")).Select(r => Pick(r, "Key", "Value"))));
    }

    /// <summary>
    /// Hospitals of the region with, per state bed type of the resource type (all when none is
    /// sent), the summed capacity and census; hospitals with no such bed type are left out.
    /// </summary>
    JObject CensusDashboard(Call c)
    {
        var error = CensusScope(c.D, out var facilities);
        if (error != null)
            return Fail(c, error);
        if (Str(c.D, "FacilityTypeId") != HospitalType)
            return Fail(c, "The census dashboard lists hospitals only");
        var resourceType = Str(c.D, "ResourceTypeId");
        if (!string.IsNullOrEmpty(resourceType) && Find("SubForms", "SubFormId", resourceType) == null)
            return Fail(c, $"Resource type {resourceType} was not found");

        var list = new JArray();
        foreach (var f in facilities)
        {
            var census = CensusGroups(f)
                .Where(g => string.IsNullOrEmpty(resourceType) || Arr(g.State["ResourceTypeIds"]).Any(x => Str(x) == resourceType))
                .Select(g =>
                {
                    int capacity = Sum(g.Rows, "Capacity"), inUse = Sum(g.Rows, "Census");
                    return new JObject
                    {
                        ["BedTypeHHSId"] = g.State["BedTypeStateId"], ["BedTypeHHSName"] = g.State["StateBedTypeName"],
                        ["IsCensusDataExists"] = g.Rows.Count > 0,
                        ["AvailableBedsDisplay"] = (capacity - inUse).ToString(Inv), ["Color"] = AvailabilityColor(capacity, inUse),
                        ["Census"] = inUse, ["Capacity"] = capacity,
                        ["CensusToCapacityRatio"] = capacity > 0 ? Math.Round((double)inUse / capacity, 2) : 0.0,
                    };
                }).ToList();
            if (census.Count > 0)
            {
                var row = FacilityFields(f);
                row["BedPollFacilityCensus"] = new JArray(census);
                list.Add(row);
            }
        }
        return Ok(c, new JObject { ["BedPollFacilities"] = list });
    }

    /// <summary>Facilities of the region and type, or the one FacilityId names, with all their rows.</summary>
    JObject Census(Call c)
    {
        var error = CensusScope(c.D, out var facilities);
        return error != null ? Fail(c, error) : Ok(c, new JArray(facilities.Select(CensusFacility)));
    }

    /// <summary>Hospital save: Data is a list of BedPollData, one per state bed type, each with the facility's metadata version.</summary>
    JObject SaveFacilityCensus(Call c)
    {
        if (c.D is not JArray items || items.Count == 0)
            return Fail(c, "No census data was sent", false);
        var changes = new List<(JObject Facility, JObject Row, JObject Values)>();
        foreach (var item in items)
        {
            var facilityId = Str(item, "FacilityId");
            var f = Find("Facilities", "FacilityId", facilityId);
            if (f == null || Str(f, "FacilityTypeId") != HospitalType)
                return Fail(c, $"Hospital {facilityId} was not found", false);
            var facilityError = CheckFacility(f, item);
            if (facilityError != null)
                return Fail(c, facilityError, false);
            foreach (var sent in Arr(Get(item, "CensusData")))
            {
                var error = FindRow(f, sent, out var row);
                if (error != null)
                    return Fail(c, error, false);
                int? capacity = Int(sent, "Capacity"), census = Int(sent, "Census");
                if (capacity is null or < 0 || census is null or < 0 || census > capacity)
                    return Fail(c, $"{BedTypeName(row!)}: capacity and census must be 0 or more, census not above capacity", false);
                changes.Add((f, row!, new JObject { ["Capacity"] = capacity, ["Census"] = census }));
            }
        }
        Apply(c, changes);
        foreach (var item in items.GroupBy(i => Str(i, "FacilityId")).Select(g => g.First()))
            SetFacility(Find("Facilities", "FacilityId", Str(item, "FacilityId"))!, item);
        return Ok(c, true, "Census data saved");
    }

    /// <summary>Non-hospital save: RED/YELLOW/GREEN in, out and hosting figures, staff, willing to host.</summary>
    JObject SaveCensus(Call c)
    {
        var d = c.D;
        var facilityId = Str(d, "FacilityId");
        var f = Find("Facilities", "FacilityId", facilityId);
        if (f == null || Str(f, "FacilityTypeId") == HospitalType)
            return Fail(c, $"Facility {facilityId} was not found among the non-hospital facilities", false);
        var facilityError = CheckFacility(f, d);
        if (facilityError != null)
            return Fail(c, facilityError, false);
        var changes = new List<(JObject Facility, JObject Row, JObject Values)>();
        foreach (var sent in Arr(Get(d, "CensusData")))
        {
            var error = FindRow(f, sent, out var row);
            if (error != null)
                return Fail(c, error, false);
            int? inside = Int(sent, "InFacility"), outside = Int(sent, "OutOfFacility"), hosting = Int(sent, "HostingCensus");
            if (inside is null or < 0 || outside is null or < 0 || hosting is null or < 0)
                return Fail(c, $"{BedTypeName(row!)}: the figures must be whole numbers of 0 or more", false);
            changes.Add((f, row!, new JObject
            {
                ["AvailableInFacility"] = inside, ["AvailableOutOfFacility"] = outside, ["AvailableHostingCensus"] = hosting,
            }));
        }
        Apply(c, changes);
        f["LastUpdatedOn"] = Now();
        SetFacility(f, d!);
        return Ok(c, true, "Census data saved");
    }

    /// <summary>Checks a sent BedPollData's metadata version and its staff count and willing to host.</summary>
    static string? CheckFacility(JObject f, JToken? sent)
    {
        if (Int(sent, "FacilityMetadataVersion") != (Int(f, "FacilityMetadataVersion") ?? 0))
            return $"Version conflict: the details of {Str(f, "FacilityName")} were changed by someone else";
        int? staff = Int(sent, "StaffCount"), host = Int(sent, "WillingToHost");
        return staff is null or < 0 || host is null or < 0
            ? "Staff count and willing to host must be whole numbers of 0 or more"
            : null;
    }

    /// <summary>Stores a checked BedPollData's staff count, willing to host and comment; the metadata gets a new version.</summary>
    static void SetFacility(JObject f, JToken sent)
    {
        f["StaffCount"] = Int(sent, "StaffCount");
        f["WillingToHost"] = Int(sent, "WillingToHost");
        Bump(f, "FacilityMetadataVersion");
        SetComment(f, Str(sent, "FacilityComment"));
    }

    string? CensusScope(JToken? d, out List<JObject> facilities)
    {
        string? regionId = Str(d, "RegionId"), typeId = Str(d, "FacilityTypeId"), facilityId = Str(d, "FacilityId");
        facilities = [];
        if (Find("Regions", "Key", regionId) == null)
            return $"Region {regionId} was not found";
        if (Find("FacilityTypes", "Key", typeId) == null)
            return $"Facility type {typeId} was not found";
        facilities = List("Facilities")
            .Where(f => Str(f, "RegionId") == regionId && Str(f, "FacilityTypeId") == typeId)
            .Where(f => string.IsNullOrEmpty(facilityId) || Str(f, "FacilityId") == facilityId)
            .OrderBy(f => Str(f, "FacilityName"), StringComparer.Ordinal).ToList();
        return !string.IsNullOrEmpty(facilityId) && facilities.Count == 0
            ? $"Facility {facilityId} was not found in region {Str(Find("Regions", "Key", regionId), "Value")}"
            : null;
    }

    /// <summary>A facility's census rows grouped by state bed type, both in display order.</summary>
    List<(JObject State, List<(JObject Row, JObject Bed)> Rows)> CensusGroups(JObject f) =>
        Arr(f["Census"]).OfType<JObject>()
            .Select(r => (Row: r, Bed: Find("BedTypes", "BedTypeId", Str(r, "BedTypeId"))))
            .Where(x => x.Bed != null)
            .Select(x => (x.Row, Bed: x.Bed!))
            .GroupBy(x => Str(x.Bed, "BedTypeStateId"))
            .Select(g => (State: Find("StateBedTypes", "BedTypeStateId", g.Key), Rows: g.OrderBy(x => Int(x.Bed, "DisplayOrder")).ToList()))
            .Where(g => g.State != null)
            .Select(g => (g.State!, g.Rows))
            .OrderBy(g => Int(g.Item1, "DisplayOrder")).ToList();

    /// <summary>A facility's own fields and metadata, as both census reads send them.</summary>
    JObject FacilityFields(JObject f)
    {
        var comment = Str(f, "FacilityComment") ?? "";
        return new JObject
        {
            ["FacilityId"] = f["FacilityId"], ["FacilityName"] = f["FacilityName"], ["FacilityTypeId"] = f["FacilityTypeId"],
            ["LastUpdatedOn"] = f["LastUpdatedOn"], ["RegionName"] = RegionName(f), ["CanEdit"] = true, ["IsNewRow"] = false,
            ["LicenseBeds"] = Int(f, "LicenseBeds") ?? 0,
            ["WillingToHost"] = Int(f, "WillingToHost") ?? 0,
            ["StaffCount"] = Int(f, "StaffCount") ?? 0,
            ["FacilityMetadataId"] = f["FacilityId"],
            ["FacilityMetadataVersion"] = Int(f, "FacilityMetadataVersion") ?? 0,
            ["FacilityCommentId"] = comment.Length > 0 ? $"fc-{Str(f, "FacilityId")}" : null,
            ["FacilityComment"] = comment,
            ["FacilityCommentVersion"] = Int(f, "FacilityCommentVersion") ?? 0,
        };
    }

    JObject CensusFacility(JObject f)
    {
        var facility = FacilityFields(f);
        facility["StateBedTypeData"] = new JArray(CensusGroups(f).Select(g =>
        {
            int capacity = Sum(g.Rows, "Capacity"), inUse = Sum(g.Rows, "Census");
            return new JObject
            {
                ["StateBedTypeName"] = g.State["StateBedTypeName"], ["BedTypeStateId"] = g.State["BedTypeStateId"],
                ["StateBedTypeDisplayOrder"] = g.State["DisplayOrder"],
                ["AvailableBedsSum"] = capacity - inUse, ["AvailableBedRatio"] = capacity > 0 ? inUse * 100 / capacity : 0,
                ["TotalCapacity"] = capacity, ["TotalCensus"] = inUse,
                ["CensusData"] = new JArray(g.Rows.Select(x => CensusRow(f, x.Row, x.Bed))),
            };
        }));
        return facility;
    }

    JObject CensusRow(JObject f, JObject r, JObject bed)
    {
        int capacity = Int(r, "Capacity") ?? 0, inUse = Int(r, "Census") ?? 0;
        var updated = Str(r, "UpdatedOn") ?? Str(f, "LastUpdatedOn");
        var created = Str(r, "CreatedOn") ?? updated;
        var by = Find("Users", "UserId", Str(r, "UpdatedBy"));
        return new JObject
        {
            ["Id"] = r["Id"], ["FacilityId"] = f["FacilityId"],
            ["BedTypeId"] = bed["BedTypeId"], ["BedTypeName"] = bed["BedTypeName"], ["BedTypeDisplayOrder"] = bed["DisplayOrder"],
            ["Capacity"] = capacity, ["Census"] = inUse, ["AvailableBeds"] = capacity - inUse,
            ["Available24"] = 0, ["Available72"] = 0, ["AvailableCapacity"] = 0, ["AvailableCensus"] = 0,
            ["AvailableInFacility"] = Int(r, "AvailableInFacility") ?? 0,
            ["AvailableOutOfFacility"] = Int(r, "AvailableOutOfFacility") ?? 0,
            ["AvailableHostingCensus"] = Int(r, "AvailableHostingCensus") ?? 0,
            ["ClientId"] = null, ["Deleted"] = false, ["Version"] = Int(r, "Version") ?? 0,
            ["CreatedBy"] = Int(r, "CreatedBy") ?? 0, ["CreatedOn"] = created, ["CreatedOnValue"] = Display(created),
            ["UpdatedBy"] = Int(r, "UpdatedBy") ?? 0, ["UpdatedOn"] = updated, ["UpdatedOnValue"] = Display(updated),
            ["UpdatedByUserName"] = by == null ? null : FullName(by),
        };
    }

    /// <summary>Finds the stored row a sent row means (by Id, else BedTypeId) and checks its Version.</summary>
    string? FindRow(JObject f, JToken sent, out JObject? row)
    {
        string? id = Str(sent, "Id"), bedTypeId = Str(sent, "BedTypeId");
        row = Arr(f["Census"]).OfType<JObject>().FirstOrDefault(r =>
            string.IsNullOrEmpty(id) ? Str(r, "BedTypeId") == bedTypeId : Str(r, "Id") == id);
        if (row == null)
            return $"Census row {(string.IsNullOrEmpty(id) ? bedTypeId : id)} was not found at {Str(f, "FacilityName")}";
        int? sentVersion = Int(sent, "Version"), stored = Int(row, "Version") ?? 0;
        return sentVersion == stored
            ? null
            : $"Version conflict: {BedTypeName(row)} at {Str(f, "FacilityName")} was changed by someone else (version {stored}, sent {sentVersion})";
    }

    /// <summary>Stores checked figures; each row changed gets one version bump, its facility a new date.</summary>
    void Apply(Call c, List<(JObject Facility, JObject Row, JObject Values)> changes)
    {
        var now = Now();
        foreach (var f in changes.Select(x => x.Facility).Distinct())
        {
            // Rows without dates of their own show the facility's, which is about to change.
            foreach (var r in Arr(f["Census"]).OfType<JObject>())
            {
                r["UpdatedOn"] ??= f["LastUpdatedOn"];
                r["CreatedOn"] ??= r["UpdatedOn"];
            }
        }
        var touched = new HashSet<JObject>();
        foreach (var (f, row, values) in changes)
        {
            if (touched.Add(row))
            {
                row["UpdatedOn"] = now;
                row["UpdatedBy"] = c.User["UserId"];
                Bump(row, "Version");
            }
            foreach (var p in values.Properties())
            {
                row[p.Name] = p.Value;
            }
            f["LastUpdatedOn"] = now;
        }
    }

    static void SetComment(JObject f, string? comment)
    {
        if (!string.IsNullOrEmpty(comment) && comment != Str(f, "FacilityComment"))
        {
            f["FacilityComment"] = comment;
            Bump(f, "FacilityCommentVersion");
        }
    }

    string? BedTypeName(JObject row) => Str(Find("BedTypes", "BedTypeId", Str(row, "BedTypeId")), "BedTypeName");

    string? RegionName(JObject f) => Str(Find("Regions", "Key", Str(f, "RegionId")), "Value");

    static int Sum(List<(JObject Row, JObject Bed)> rows, string name) => rows.Sum(x => Int(x.Row, name) ?? 0);

    /// <summary>Green with 20% or more of the beds free, yellow with 10% or more, red below; grey with no beds.</summary>
    static string AvailabilityColor(int capacity, int census) =>
        capacity <= 0 ? "#999999" : (capacity - census) * 100 / capacity >= 20 ? "#00AA00" : (capacity - census) * 100 / capacity >= 10 ? "#E6B800" : "#CC0000";
}
