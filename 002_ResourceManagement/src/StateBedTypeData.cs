/*
 * Groups census rows under one state bed type and derives totals from them. The computed
 * properties recalculate from CensusData on every read, while AvailableBedsSum and
 * AvailableBedRatio are stored values that raise PropertyChanged only when assigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

public class StateBedTypeData : INotifyPropertyChanged
{
	private int _AvailableBedsSum;
	public int AvailableBedsSum 
	{ get { return _AvailableBedsSum; } set
		{
			_AvailableBedsSum = value;
			OnPropertyChanged("AvailableBedsSum");
		}
	}

	private int _AvailableBedRatio;
	public int AvailableBedRatio 
	{ get { return _AvailableBedRatio; } set
		{
			_AvailableBedRatio = value;
			OnPropertyChanged("AvailableBedRatio");
		}
	}
	public int TotalCapacity { get; set; }
	public int TotalCensus { get; set; }
	public string StateBedTypeName { get; set; }
	public int BedTypeStateId { get; set; }
	public int StateBedTypeDisplayOrder { get; set; }
	public List<CensusData> CensusData { get; set; }
	public System.Guid ControlId { get; set; }
	public int ComputedAvailableBedRatio
	{ 
		get
		{
			var ratio = 0;

			// A null or empty list gives 0.
			if (CensusData != null && CensusData.Count > 0)
			{
				var totalCensus = CensusData.Sum(t => t.Census);
				var totalCapacity = CensusData.Sum(t => t.Capacity);

				// This is to avoid division by zero
				if (totalCapacity > 0)
				{
					// Uses the stored Census and Capacity, not the edited copies, and truncates:
					// census 7 over capacity 9 gives 700 / 9 = 77.
					ratio = totalCensus * 100 / totalCapacity;
				}
			}

			return ratio;
		}
	}

	public int ComputedAvailableBedsSum
	{ 
		get
		{
			var sum = 0;

			if (CensusData != null && CensusData.Count > 0)
			{
				// Sums the stored AvailableBeds, so unsaved edits held in AvailableBedsModified
				// are not counted.
				sum = CensusData.Sum(t => t.AvailableBeds);
			}

			return sum;
		}
	}

	protected virtual void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
		
	public event PropertyChangedEventHandler PropertyChanged;
}
