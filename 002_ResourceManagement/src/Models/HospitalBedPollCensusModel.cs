using System.Collections.Generic;

namespace ResourceManagement.Models
{
	/// <summary>
	/// Hospital census dashboard: each facility with the available beds of its bed types.
	/// </summary>
	public class HospitalBedPollCensusModel
	{
		public List<BedPollFacility> BedPollFacilities { get; set; }
	}

	public class BedPollFacility : ResponseObjectDatum
	{
		public List<BedPollFacilityCensus> BedPollFacilityCensus { get; set; }
	}

	/// <summary>
	/// One bed type of a facility; BedTypeHHSId is the state bed type id the census page edits.
	/// </summary>
	public class BedPollFacilityCensus
	{
		public int BedTypeHHSId { get; set; }
		public string BedTypeHHSName { get; set; }
		public bool IsCensusDataExists { get; set; }
		public string AvailableBedsDisplay { get; set; }
		public string Color { get; set; }
		public int Census { get; set; }
		public int Capacity { get; set; }
		public double CensusToCapacityRatio { get; set; }
	}
}
