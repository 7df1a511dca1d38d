/*
 * Models bed availability for a bed type across a state and, per facility and bed type, the
 * editable census figures behind it. StateBedTypesAndAvailableBedSum carries display values and
 * derives an occupancy percentage and an available-bed total from its CensusData list. CensusData
 * keeps the loaded Capacity, Census and AvailableBeds alongside editable Modified copies. Changing
 * a Modified capacity or census revalidates the pair and, when it is valid, recomputes available
 * beds as capacity minus census, publishing errors and results through PropertyChanged for
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ResourceManagement.Models
{
    public class StateBedTypesAndAvailableBedSum
    {
        public string StateBedTypeName { get; set; }

        public string AvailableBedsSum { get; set; }

        public string Color { get; set; }

        public ObservableCollection<CensusData> Censusdata { get; set; }

        private double _availableBedRatio;

        public double AvailableBedRatio { get { return _availableBedRatio; } 
            set 
                        {
                if (_availableBedRatio != value)
                {
                    _availableBedRatio = value;
                    OnPropertyChanged("AvailableBedRatio");
                }
            }
        }

        public int TotalCapacity { get; set; }
        public int TotalCensus { get; set; }
        public int BedTypeStateId { get; set; }
        public int StateBedTypeDisplayOrder { get; set; }

        /// <summary>
        /// global:: makes this list use a CensusData type from the global namespace, not the
        /// CensusData class declared below, which the Censusdata collection above refers to.
        /// </summary>
        public List<global::CensusData> CensusData { get; set; }
        public Guid ControlId { get; set; }

        /// <summary>
        /// Returns census as a whole-number percentage of capacity, summed over all entries, with
        /// integer division truncating: census 45 of capacity 60 gives 4500 / 60 = 75. A null or
        /// empty list, or a total capacity of zero, yields 0, which also avoids dividing by zero.
        /// </summary>
        public int ComputedAvailableBedRatio
        {
            get
            {
                int availableBedRatio = 0;
                if (CensusData != null)
                {
                    if (CensusData.Count > 0)
                    {
                        var censusSum = CensusData.Sum(t => t.Census);
                        var capacitySum = CensusData.Sum(t => t.Capacity);
                        if (capacitySum > 0)
                        {
                            availableBedRatio = (censusSum * 100) / (capacitySum);
                        }
                    }
                }
                return availableBedRatio;
            }
        }

        /// <summary>
        /// Totals AvailableBeds over the list, or returns 0 when the list is null or empty.
        /// </summary>
        public int ComputedAvailableBedsSum
        {
            get
            {
                int availableBedSum = 0;
                if (CensusData != null && CensusData.Count > 0)
                {
                    availableBedSum = CensusData.Sum(t => t.AvailableBeds);
                }
                return availableBedSum;
            }
        }

        /// <summary>
        /// The class does not declare INotifyPropertyChanged; only AvailableBedRatio's setter
        /// raises this event, and only when the value actually changes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class CensusData : INotifyPropertyChanged
    {
        #region "PROPERTIES"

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

        /// <summary>
        /// Setting Capacity also copies it into CapacityModified, which revalidates and recomputes
        /// AvailableBedsModified from the current CensusModified. Census has no such copy, so
        /// CensusModified must be set separately. AvailableBeds copies straight into
        /// AvailableBedsModified without validation, so whichever of Capacity and AvailableBeds is
        /// assigned last decides AvailableBedsModified.
        /// </summary>
        public int Capacity { get { return _Capacity; } set { _Capacity = value; CapacityModified = value; } }

        public int Census { get { return _Census; } set { _Census = value; OnPropertyChanged("Census"); } }

        public int AvailableBeds { get { return _AvailableBeds; } set { _AvailableBeds = value; AvailableBedsModified = value; } }

        int _Capacity;

        int _Census;

        int _AvailableBeds;

        bool _HasError { get; set; }

        public bool HasError
        {
            get
            {
                return _HasError;
            }
            set
            {
                _HasError = value;
                OnPropertyChanged("HasError");
            }
        }

        IEnumerable<string> _Errors;

        public IEnumerable<string> Errors
        {
            get
            {
                return _Errors;
            }
            set
            {
                // The change for Errors is raised before ErrorMessage is rebuilt, so a handler
                // reacting to Errors still reads the previous message. A non-empty list becomes
                // one comma-separated string, and null or empty clears the message to null.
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

        string _ErrorMessage;

        public string ErrorMessage { get { return _ErrorMessage; } set { _ErrorMessage = value; OnPropertyChanged("ErrorMessage"); } }

        int _CensusModified;

        public int CensusModified { get { return _CensusModified; } set { _CensusModified = value; OnPropertyChanged("CensusModified"); RefreshAvailableBeds(); } }

        int _CapacityModified;
        public int CapacityModified { get { return _CapacityModified; } set { _CapacityModified = value; OnPropertyChanged("CapacityModified"); RefreshAvailableBeds(); } }

        int _AvailableBedsModified;
        public int AvailableBedsModified { get { return _AvailableBedsModified; } set { _AvailableBedsModified = value; OnPropertyChanged("AvailableBedsModified"); } }
         
        #endregion

        #region INotifyPropertyChanged Implementation

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
               
        #region Methods

        /// <summary>
        /// Called from both Modified setters. Validation runs first; on failure
        /// AvailableBedsModified keeps its previous value, otherwise capacity 20 and census 15 give
        /// 5.
        /// </summary>
        void RefreshAvailableBeds()
        {
            HasError = OnValidate();
            if (!HasError)
            {
                AvailableBedsModified = CapacityModified - CensusModified;
            }
        }

        private bool OnValidate()
        {
            ICollection<string> errors = new System.Collections.Generic.List<string>();
            if (CapacityModified < 0)
            {
                errors.Add("Capacity value should be greater than or equal to 0");
            }
            if (CensusModified < 0)
            {
                errors.Add("Census value should be greater than or equal to 0");
            }
            // The comparison is made only when both values are non-negative, so a negative entry
            // reports just its own sign error and not a capacity-below-census error as well.
            // Census 25 with capacity 20 adds this message.
            if (CapacityModified >= 0 && CensusModified >= 0 && CapacityModified < CensusModified)
            {
                errors.Add("Capacity value should be greater than or equal to census value");
            }

            if (errors.Count > 0)
            {
                Errors = errors;
            }
            else {
                Errors = null;
            }

            // True means at least one rule failed. Errors is set either way, so old messages are
            // cleared on success.
            return errors.Count > 0;
        }

        #endregion
    }
}
