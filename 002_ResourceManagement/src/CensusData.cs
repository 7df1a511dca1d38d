/*
 * Holds one bed type's census row for a facility and checks edits to it as they happen. Setting
 * Capacity, Census or AvailableBeds also sets its Modified copy, and setting either the capacity
 * or census copy re-runs validation. Validation fills Errors, which derives ErrorMessage. It then
 * sets HasError and both error colours, each raising PropertyChanged for bound views. When
 * capacity and census are both non-negative and capacity is at least census, AvailableBedsModified
 * becomes their difference.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System;

public class CensusData : INotifyPropertyChanged
{
	public int FacilityId { get; set; }

	public string BedTypeName { get; set; }

	public int BedTypeId { get; set; }

	public int Available24 { get; set; }

	public int Available72 { get; set; }

	public object ClientId { get; set; }

	public int AvailableCapacity { get; set; }

	public int AvailableCensus { get; set; }

	public int AvailableInFacility { get; set; }

	public int AvailableOutOfFacility { get; set; }

	public int AvailableHostingCensus { get; set; }

	public int BedTypeDisplayOrder { get; set; }

	public string Id { get; set; }

	public int CreatedBy { get; set; }

	public string CreatedOn { get; set; }

	public int UpdatedBy { get; set; }

	public string UpdatedOn { get; set; }

	public int Version { get; set; }

	public bool Deleted { get; set; }

	public object UpdatedByUserName { get; set; }

	public string UpdatedOnValue { get; set; }

	public string CreatedOnValue { get; set; }

	private int _Capacity;
	/// <summary>
	/// Assigning Capacity also overwrites CapacityModified, so the edited copy starts from the
	/// stored value and validation runs at once.
	/// </summary>
	public int Capacity 
	{ get { return _Capacity; } set
		{
			_Capacity = value;
			CapacityModified = value;	
		}
	}

	private int _Census;
	/// <summary>
	/// If Census is assigned before Capacity, validation briefly compares it with a capacity of 0
	/// and flags an error until Capacity is set.
	/// </summary>
	public int Census 
	{ get { return _Census; } set
		{
			_Census = value;
			CensusModified = value;	
		}
	}

	private int _AvailableBeds;
	/// <summary>
	/// Stored as given, not derived, and copied into AvailableBedsModified; later edits to capacity
	/// or census recompute only the copy.
	/// </summary>
	public int AvailableBeds 
	{ get { return _AvailableBeds; } set
		{
			_AvailableBeds = value;
			AvailableBedsModified = value;	
		}
	}

	private bool _HasError;
	public bool HasError 
	{ get { return _HasError; } set
		{
			_HasError = value;

			OnPropertyChanged("HasError");
		}
	}

	private IEnumerable<string> _Errors;
	/// <summary>
	/// Setting Errors also sets ErrorMessage: two messages become one string joined by ", ", while
	/// null or an empty list gives null.
	/// </summary>
	public IEnumerable<string> Errors 
	{ get { return _Errors; } set
		{
			_Errors = value;

			OnPropertyChanged("Errors");

			if (value != null && value.Any())
			{
				ErrorMessage = string.Join(", ", value.ToArray());
			}
			else
			{
				ErrorMessage = null;
			}
		}
	}

	private string _ErrorMessage;
	public string ErrorMessage 
	{ get { return _ErrorMessage; } set
		{
			_ErrorMessage = value;

			OnPropertyChanged("ErrorMessage");
		}
	}

	private int _CensusModified;
	/// <summary>
	/// Every change to the edited census or capacity re-runs validation and, when valid, the
	/// available-beds figure.
	/// </summary>
	public int CensusModified 
	{ get { return _CensusModified; } set
		{
			_CensusModified = value;
			OnPropertyChanged("CensusModified");
			RefreshAvailableBeds();
		}
	}

	private int _CapacityModified;
	public int CapacityModified 
	{ get { return _CapacityModified; } set
		{
			_CapacityModified = value;
			OnPropertyChanged("CapacityModified");
			RefreshAvailableBeds();
		}
	}

	private int _AvailableBedsModified;
	public int AvailableBedsModified 
	{ get { return _AvailableBedsModified; } set
		{
			_AvailableBedsModified = value;
			OnPropertyChanged("AvailableBedsModified");

		}
	}

	private Color _CensusErrorColor;
	public Color CensusErrorColor
	{
		get { return _CensusErrorColor; }
		set
		{
			_CensusErrorColor = value;

			OnPropertyChanged("CensusErrorColor");
		}
	}

	private Color _CapacityErrorColor;
	public Color CapacityErrorColor
	{
		get { return _CapacityErrorColor; }
		set
		{
			_CapacityErrorColor = value;

			OnPropertyChanged("CapacityErrorColor");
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

	private void RefreshAvailableBeds()
	{
		// OnValidate sets Errors, and so ErrorMessage, before HasError is raised. Listeners
		// reacting to HasError already see the new message, and the error colours follow it.
		HasError = OnValidate();
		SetErrorColors();

		if (!HasError)
		{
			// Capacity 10 and census 7 give 3. On an error the previous value is kept.
			AvailableBedsModified = CapacityModified - CensusModified;
		}
	}

	/// <summary>
	/// Returns true when any rule fails. A negative value skips the ordering check, so capacity -1
	/// with census 2 yields one message, not two.
	/// </summary>
	private bool OnValidate()
	{
		ICollection<string> errors = new List<string>();

		if (CapacityModified < 0)
		{
			errors.Add("Capacity value should be greater than or equal to 0");
		}

		if (CensusModified < 0)
		{
			errors.Add("Census value should be greater than or equal to 0");
		}

		if (CapacityModified >= 0 && CensusModified >= 0 && CapacityModified < CensusModified)
		{
			errors.Add("Capacity value should be greater than or equal to census value");
		}

		if (errors.Count > 0)
		{
			Errors = errors;
		}
		else
		{
			Errors = null;
		}

		return (errors.Count() > 0);
	}

	private void SetErrorColors()
	{
		// Any error marks both fields, because the ordering rule involves both values.
		if ((Errors != null && Errors.Any()) || HasError || !string.IsNullOrEmpty(ErrorMessage))
		{
			CapacityErrorColor = Color.FromHex("#ffb3b3");
			CensusErrorColor = Color.FromHex("#ffb3b3");
		}
		else
		{
			CapacityErrorColor = Color.Default;
			CensusErrorColor = Color.Default;
		}
	}
}
