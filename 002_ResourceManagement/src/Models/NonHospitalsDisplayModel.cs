using Xamarin.Forms;

namespace ResourceManagement.Models
{
	/// <summary>
	/// One non-hospital row of the census dashboard: the facility's figures and, per colour, its
	/// in-facility, out-of-facility and hosting census with their total. IsTap and source track
	/// whether the colour details are open and the expand icon that says so.
	/// </summary>
	public class NonHospitalsDisplayModel : BindableObject
	{
		private bool _isTap;
		private string _source;

		public string Id { get; set; }
		public string FacilityName { get; set; }
		public bool CanEdit { get; set; }
		public int BedTypeDisplayOrder { get; set; }
		public int StaffCount { get; set; }
		public int WillingToHost { get; set; }
		public string LastUpdatedOn { get; set; }
		public int LicenseBeds { get; set; }
		public int Census { get; set; }
		public int AvailableBeds { get; set; }
		public int AvailableInFacility { get; set; }
		public int AvailableOutOfFacility { get; set; }
		public int AvailableHostingCensus { get; set; }
		public string Updateiconsource { get; set; }

		public int InFacilityForRed { get; set; }
		public int OutFacilityForRed { get; set; }
		public int HostingCensusForRed { get; set; }
		public int TotalForRed { get; set; }
		public int InFacilityForYellow { get; set; }
		public int OutFacilityForYellow { get; set; }
		public int HostingCensusForYellow { get; set; }
		public int TotalForYellow { get; set; }
		public int InFacilityForGreen { get; set; }
		public int OutFacilityForGreen { get; set; }
		public int HostingCensusForGreen { get; set; }
		public int TotalForGreen { get; set; }

		public bool IsTap
		{
			get { return _isTap; }
			set
			{
				_isTap = value;
				OnPropertyChanged();
			}
		}

		public string source
		{
			get { return _source; }
			set
			{
				_source = value;
				OnPropertyChanged();
			}
		}
	}
}
